/*
 * Gives the rounded straight-line gap between two rectangles, or a rectangle and a point;
 * overlapping or touching shapes give 0.
 */
using System;
using System.Drawing;

public class DistanceCalculator
{
  public static int GetDistance( Rectangle a, Rectangle b )
  {
    // gaps between the edges, 0 where they overlap or touch
    int dx = Math.Max( 0, Math.Max( a.Left - b.Right, b.Left - a.Right ) );
    int dy = Math.Max( 0, Math.Max( a.Top - b.Bottom, b.Top - a.Bottom ) );
    // For (0,0,10,10) and (13,14,10,10), dx is 3 and dy is 4, giving 5.
    return (int)Math.Round( Math.Sqrt( dx * dx + dy * dy ) );
  }

  public static int GetDistance( Rectangle r, Point p )
  {
    return GetDistance( r, new Rectangle( p, Size.Empty ) );
  }
}
