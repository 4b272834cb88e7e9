/*
 * A form bound to one display that keeps itself at a corner of a work area. When the user finishes
 * a move, and on each trayIconTimer_Tick, it snaps to the nearest corner of the nearest on-top
 * output's work area. It prefers its own display's outputs and falls back to every display on the
 * same adapter. EnsureOnTop puts each attached output of its display on top and logs any failure.
 * Equals and GetHashCode follow the display, so collections treat two forms for one display as the
 * same.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public partial class QuickBarForm : Form
{
  private const int WM_EXITSIZEMOVE = 0x0232;

  /// <summary>
  /// Never null after construction, because the constructor rejects null.
  /// </summary>
  private Display display;

  // container for utility controls
  private ToolTip trayIconToolTip;
  private IContainer components;

  public QuickBarForm( Display display )
  {
    if( display == null )
    {
      throw new ArgumentNullException("display");
    }

    this.display = display;

    this.InitializeComponent();

    // Double buffering, with all painting done in WM_PAINT, avoids flicker when the form paints
    // itself.
    this.SetStyle( ControlStyles.DoubleBuffer | ControlStyles.UserPaint | 
      ControlStyles.AllPaintingInWmPaint, true );
  }

  protected override void Dispose( bool disposing )
  {
    // Components are disposed only on an explicit Dispose, not on the finalizer path where
    // disposing is false.
    if( disposing )
    {
      if( this.components != null )
      {
        this.components.Dispose();
      }
    }
    base.Dispose ( disposing );
  }

  public Display GetDisplay()
  {
    return display;
  }

  protected override void WndProc(ref Message m)
  {
    // once the user has finished moving the form, snap it to the nearest work area
    if(m.Msg == WM_EXITSIZEMOVE)
    {
      this.SnapToNearestWorkArea();
    }
    base.WndProc (ref m);
  }

  public override bool Equals(object src)
  {
    // same types?
    if( src == null || !( src is QuickBarForm ) )
      return false;

    // same display?
    QuickBarForm trayIcon = (QuickBarForm)src;
    // Two forms are equal whenever their displays are equal, whatever their position or identity;
    // GetHashCode is kept consistent with this.
    return display.Equals( trayIcon.display );
  }

  public override int GetHashCode()
  {
    return display.GetHashCode();
  }

  private void trayIconTimer_Tick(object sender, System.EventArgs e)
  {
    // snap to the nearest work area
    this.SnapToNearestWorkArea();
  }

  private void EnsureOnTop(object sender, System.EventArgs e)
  {
    // Any exception is logged rather than thrown, so a failing output does not escape the event
    // handler.
    try
    {
      OutputWindow outputWindow;

      // the trayicon is attached to a display attached to this set
      foreach( Output o in display.AttachedOutputs )
      {
        // ensure attached outputs are on top
        outputWindow = WindowFactory.FromOutput( display.PowerDeskCompatibleAdapter, o );
        // Only outputs not yet on top are written to.
        if( !outputWindow.OnTop )
        {
          outputWindow.OnTop = true;
        }
      }
    }
    catch( Exception ex )
    {
      ErrorLog.Write( ex );
    }
  }

  private void SnapToNearestWorkArea()
  {
    // Starting at int.MaxValue ensures the first on-top output with any distance is taken.
    int nearestDistance = int.MaxValue;
    Output nearestOutput = null;

    // nearest attached primary output
    OutputWindow outputWindow;
    foreach( Output o in display.AttachedOutputs )
    {
      outputWindow = WindowFactory.FromOutput( display.PowerDeskCompatibleAdapter, o );
      if( outputWindow.OnTop )
      {
        int distance = DistanceCalculator.GetDistance( o.WorkArea, this.Bounds );
        if( distance < nearestDistance )
        {
          nearestDistance = distance;
          nearestOutput = o;
        }
      }
    }

    // look in secondaries
    if( nearestOutput == null )
    {
      foreach( Display adapterDisplay in display.PowerDeskCompatibleAdapter.PowerDeskCompatibleDisplays )
      {
        foreach( Output o in adapterDisplay.AttachedOutputs )
        {
          outputWindow = WindowFactory.FromOutput( ((AttachedOutput)o).PowerDeskCompatibleAdapter, o );
          if( outputWindow.OnTop )
          {
            int distance = DistanceCalculator.GetDistance( o.WorkArea, this.Bounds );
            if( distance < nearestDistance )
            {
              nearestDistance = distance;
              nearestOutput = o;
            }
          }
        }
      }
    }

    // If no on-top output exists anywhere, the form stays where it is.
    if( nearestOutput != null )
    {
      nearestDistance = int.MaxValue;
      Point location = Point.Empty;

      // top-left corner
      Point p = nearestOutput.WorkArea.Location;
      int topLeft = DistanceCalculator.GetDistance( this.Bounds, p );

      // top-right corner
      p = nearestOutput.WorkArea.Location;
      p.Offset( nearestOutput.WorkArea.Width, 0 );
      int topRight = DistanceCalculator.GetDistance( this.Bounds, p );

      // bottom-left corner
      p = nearestOutput.WorkArea.Location;
      p.Offset( 0, nearestOutput.WorkArea.Height );
      int bottomLeft = DistanceCalculator.GetDistance( this.Bounds, p );

      // bottom-right corner
      p = nearestOutput.WorkArea.Location;
      p.Offset( nearestOutput.WorkArea.Width, nearestOutput.WorkArea.Height );
      int bottomRight = DistanceCalculator.GetDistance( this.Bounds, p );

      // select nearest
      if( topLeft < nearestDistance )
      {
        nearestDistance = topLeft;
        location = nearestOutput.WorkArea.Location;
      }
      if( topRight < nearestDistance )
      {
        nearestDistance = topRight;
        p = nearestOutput.WorkArea.Location; 
        p.Offset( nearestOutput.WorkArea.Width, 0 );
        location = p;
      }
      if( bottomLeft < nearestDistance )
      {
        nearestDistance = bottomLeft;
        p = nearestOutput.WorkArea.Location; 
        p.Offset( 0, nearestOutput.WorkArea.Height );
        location = p;
      }
      if( bottomRight < nearestDistance )
      {
        nearestDistance = bottomRight;
        p = nearestOutput.WorkArea.Location; 
        p.Offset( nearestOutput.WorkArea.Width, nearestOutput.WorkArea.Height );
        location = p;
      }

      // keep the form inside the work area
      if( nearestDistance != topLeft )
      {
        if( nearestDistance == topRight )
        {
          location.Offset( -this.Width, 0 );
        }
        else if( nearestDistance == bottomLeft )
        {
          location.Offset( 0, -this.Height );
        }
        else
        {
          // bottomRight
          location.Offset( -this.Width, -this.Height );
        }
      }

      // Location is assigned only when it differs, so a form already at its corner is not moved
      // again.
      if( !this.Location.Equals( location ) )
      {
        this.Location = location;
      }
    }
  }
}
