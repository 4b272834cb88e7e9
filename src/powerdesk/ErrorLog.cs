using System;

public class ErrorLog
{
  /// <summary>
  /// Writes the full ToString, with stack trace and inner exceptions.
  /// </summary>
  public static void Write( Exception ex )
  {
    // report to standard error
    Console.Error.WriteLine( ex.ToString() );
  }
}
