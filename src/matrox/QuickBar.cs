/*
 * Keeps a QuickBarForm open for each display that has at least one attached output window not on
 * top, as long as the Matrox.QuickBar.Show setting is true when a form would open. It closes that
 * form once all of the display's output windows are on top. Start subscribes to desktop
 * configuration changes, runs DisplayChanged, then SyncTrayIcons. SyncTrayIcons hooks
 * DesktopChanged on each attached output of each adapter, and every such event reruns
 * DisplayChanged. The two lists are the shared state: hooked output windows, and open forms that
 * drop themselves from the list when closed.
 */
using System;
using System.Collections;

internal class QuickBarFeature : MarshalByRefObject
  , IFeature
{
  /// <summary>
  /// Output windows whose DesktopChanged event is currently hooked; SyncTrayIcons unhooks and
  /// rebuilds this list, and Stop unhooks it.
  /// </summary>
  ArrayList attachedOutputWindows = new ArrayList();

  /// <summary>
  /// Open QuickBarForm instances; DisplayChanged adds entries and trayIcon_Closed removes them.
  /// </summary>
  ArrayList trayIconList = new ArrayList();

  bool IFeature.Initialize()
  {
    return true;
  }

  bool IFeature.Start()
  {
    // listen to desktop changes
    DesktopEvents.DesktopConfigurationChanged += new System.EventHandler( desktopEvents_DesktopConfigurationChanged );

    // sync the displays
    DisplayChanged();

    // sync the trayicons
    SyncTrayIcons();

    return true;
  }

  void IFeature.Stop()
  {
    // don't listen to desktop changes anymore
    DesktopEvents.DesktopConfigurationChanged -= new System.EventHandler( desktopEvents_DesktopConfigurationChanged );
    foreach( OutputWindow attachedOutputWindow in attachedOutputWindows )
    {
      attachedOutputWindow.DesktopChanged -= new DesktopChangedHandler( outputWindow_DesktopChanged );
    }

    // close the trayicons
    foreach( QuickBarForm trayIcon in (QuickBarForm[])trayIconList.ToArray( typeof( QuickBarForm ) ) )
    {
      trayIcon.Close();
    }
  }

  private void desktopEvents_DesktopConfigurationChanged(object sender, System.EventArgs e)
  {
  	// Only FeatureException is caught and logged so a failing resync stays inside the event; other
  	// exceptions still propagate.
  	try
  	{
  		// update
  		SyncTrayIcons();
  	}
  	catch( FeatureException ex )
  	{
  		ErrorLog.Write( ex );
  	}
  }

  private void outputWindow_DesktopChanged(object sender, Matrox.PowerDesk.Features.FeatureChanges e)
  {
    // update
    DisplayChanged();
  }

  private void SyncTrayIcons()
  {
    // listen to any available attached adapter's desktop changes
    OutputWindow outputWindow;

    // on attached adapters
    foreach( OutputWindow attachedOutputWindow in attachedOutputWindows )
    {
      attachedOutputWindow.DesktopChanged -= new DesktopChangedHandler( outputWindow_DesktopChanged );
    }

    // initialize
    attachedOutputWindows.Clear();

    foreach( Adapter adapter in AdapterList.GetAll() )
    {
      foreach( Output o in adapter.AttachedOutputs )
      {
        // listen to all attached outputs
        outputWindow = WindowFactory.FromOutput( adapter, o );
        outputWindow.DesktopChanged += new DesktopChangedHandler( outputWindow_DesktopChanged );

        // keep track
        attachedOutputWindows.Add( outputWindow );
      }
    }
  }

  private void DisplayChanged()
  {
    // any attached outputs that are not on top?
    bool hasOutputNotOnTop;
    OutputWindow outputWindow;
    // For a display whose outputs are A (on top) and B (not on top), hasOutputNotOnTop becomes
    // true, and a form is created if none for that display is in trayIconList. If both are on top
    // and a form is open, it is closed. Any other combination leaves things unchanged.
    foreach( Display display in DisplayList.GetAll() )
    {
      hasOutputNotOnTop = false;
      foreach( Output o in display.AttachedOutputs )
      {
        outputWindow = WindowFactory.FromOutput( display.PowerDeskCompatibleAdapter, o );
        if( !outputWindow.OnTop )
        {
          hasOutputNotOnTop = true;
          break;
        }
      }

      bool isTrayIconOpen = false;

      // see if the display has a trayicon open
      foreach( QuickBarForm trayIcon in trayIconList )
      {
        if( trayIcon.GetDisplay().Equals( display ) )
        {
          isTrayIconOpen = true;
          break;
        }
      }

      // open a new instance if needed
      if( hasOutputNotOnTop && !isTrayIconOpen )
      {
        // Settings are read only when a new form is needed, so the Show value controls opening
        // only and never closes a form that is already open.
        SettingsStore settings = (SettingsStore)ServiceLocator.GetService();

        bool showFeature = (bool)settings.GetSetting( "Matrox.QuickBar.Show", true );

        if( showFeature )
        {
          // The form is built and shown by CreateTrayIcon with the display as its only argument.
          // Closed is hooked so the list entry is removed however the form ends up closing.
          QuickBarForm trayIcon = (QuickBarForm)DelegateInvoker.Invoke( new FormFactory( this.CreateTrayIcon ), new object[]{ display } );
          trayIcon.Closed += new EventHandler( trayIcon_Closed );

          // keep track so we can close it later
          trayIconList.Add( trayIcon );
        }
      }
      else if( !hasOutputNotOnTop )
      {
        if( isTrayIconOpen )
        {
          // find the instance and close it
          foreach( QuickBarForm trayIcon in (QuickBarForm[])trayIconList.ToArray( typeof( QuickBarForm ) ) )
          {
            if( trayIcon.GetDisplay().Equals( display ) )
            {
              trayIcon.Close();
            }
          }
        }
      }
    }
  }

  private object CreateTrayIcon( Display display )
  {
    QuickBarForm trayIcon = new QuickBarForm( display );
    trayIcon.Show();
    return trayIcon;
  }

  private void trayIcon_Closed( object sender, EventArgs e )
  {
    // ArrayList.Remove matches with Equals, which QuickBarForm compares by display, so this
    // removes the first entry belonging to the same display as sender.
    trayIconList.Remove( sender );
  }

  private delegate object FormFactory( Display display );
}
