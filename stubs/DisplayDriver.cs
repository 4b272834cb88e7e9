// Stand-in for the Matrox display driver, built on the screens that Windows Forms reports (Screen.AllScreens).
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Matrox.PowerDesk.Features
{
  public class FeatureChanges : EventArgs
  {
  }
}

public delegate void DesktopChangedHandler( object sender, Matrox.PowerDesk.Features.FeatureChanges e );

public class DesktopEvents
{
  public static event EventHandler DesktopConfigurationChanged;

  // the driver reports a new desktop configuration
  public static void RaiseDesktopConfigurationChanged()
  {
    if( DesktopConfigurationChanged != null )
    {
      DesktopConfigurationChanged( null, EventArgs.Empty );
    }
  }
}

public class Output
{
  internal Screen screen;

  public Rectangle WorkArea
  {
    get { return screen.WorkingArea; }
  }
}

public class AttachedOutput : Output
{
  public Adapter PowerDeskCompatibleAdapter;
}

public class Display
{
  public ArrayList AttachedOutputs = new ArrayList();
  public Adapter PowerDeskCompatibleAdapter;
}

public class Adapter
{
  public ArrayList AttachedOutputs = new ArrayList();
  public ArrayList PowerDeskCompatibleDisplays = new ArrayList();

  public Adapter()
  {
    // one display with one output for each screen
    foreach( Screen screen in Screen.AllScreens )
    {
      AttachedOutput o = new AttachedOutput();
      o.screen = screen;
      o.PowerDeskCompatibleAdapter = this;
      Display d = new Display();
      d.AttachedOutputs.Add( o );
      d.PowerDeskCompatibleAdapter = this;
      this.AttachedOutputs.Add( o );
      this.PowerDeskCompatibleDisplays.Add( d );
    }
  }
}

public class AdapterList
{
  private static Adapter[] adapters = new Adapter[]{ new Adapter() };

  public static Adapter[] GetAll()
  {
    return adapters;
  }
}

public class DisplayList
{
  public static ArrayList GetAll()
  {
    return AdapterList.GetAll()[0].PowerDeskCompatibleDisplays;
  }
}

public class OutputWindow
{
  private bool onTop;

  public event DesktopChangedHandler DesktopChanged;

  public OutputWindow( bool onTop )
  {
    this.onTop = onTop;
  }

  public bool OnTop
  {
    get { return onTop; }
    set
    {
      if( value != onTop )
      {
        onTop = value;
        if( DesktopChanged != null )
        {
          DesktopChanged( this, new Matrox.PowerDesk.Features.FeatureChanges() );
        }
      }
    }
  }
}

public class WindowFactory
{
  private static Hashtable windows = new Hashtable();

  public static OutputWindow FromOutput( Adapter adapter, Output output )
  {
    // one window for each output, on top where its screen is the primary
    if( !windows.Contains( output ) )
    {
      windows[output] = new OutputWindow( output.screen.Primary );
    }
    return (OutputWindow)windows[output];
  }
}
