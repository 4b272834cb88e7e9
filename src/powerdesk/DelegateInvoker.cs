using System;

public class DelegateInvoker
{
  /// <summary>
  /// Exceptions thrown by the method arrive wrapped in TargetInvocationException.
  /// </summary>
  public static object Invoke( Delegate method, object[] args )
  {
    // callers are on the UI thread already
    return method.DynamicInvoke( args );
  }
}
