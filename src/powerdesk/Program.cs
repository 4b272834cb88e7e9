using System;
using System.Threading;
using System.Windows.Forms;

public class Program
{
  /// <summary>
  /// Windows Forms needs the main thread to be single-threaded apartment.
  /// </summary>
  [STAThread]
  public static void Main()
  {
    IFeature feature = new QuickBarFeature();
    if( !feature.Initialize() || !feature.Start() )
    {
      return;
    }

    // on Ctrl+C stop the feature on the UI thread and end the message loop
    SynchronizationContext ui = new WindowsFormsSynchronizationContext();
    Console.CancelKeyPress += delegate( object sender, ConsoleCancelEventArgs e )
    {
      // Setting Cancel keeps the process from ending before Stop runs.
      e.Cancel = true;
      ui.Post( delegate( object state )
      {
        feature.Stop();
        Application.ExitThread();
      }, null );
    };

    // With no main form, the loop runs until ExitThread is called.
    Application.Run();
  }
}
