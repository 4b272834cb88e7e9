using System;
using System.Collections;

internal class QuickBarFeature : MarshalByRefObject
  , IFeature
{
  ArrayList attachedAdapterModeSetter = new ArrayList();

  ArrayList trayIconList = new ArrayList();

  bool IFeature.Initialize()
  {
    return true;
  }

  bool IFeature.Start()
  {
    // listen to desktop changes
    DesktopEvents.DesktopConfigurationChanged += new System.EventHandler( desktopManager_DesktopConfigurationChanged );

    // sync the displays
    DisplayChanged();

    // sync the trayicons
    SyncTrayIcons();

    return true;
  }

  void IFeature.Stop()
  {
    // don't listen to desktop changes anymore
    DesktopEvents.DesktopConfigurationChanged -= new System.EventHandler( desktopManager_DesktopConfigurationChanged );
    foreach( OutputWindow pda in attachedAdapterModeSetter )
    {
      pda.DesktopChanged -= new DesktopChangedHandler( pda_DesktopChanged );
    }

    // close the trayicons
    foreach( QuickBarForm trayIcon in (QuickBarForm[])trayIconList.ToArray( typeof( QuickBarForm ) ) )
    {
      trayIcon.Close();
    }
  }

  private void desktopManager_DesktopConfigurationChanged(object sender, System.EventArgs e)
  {
  	try
  	{
  		// update
  		SyncTrayIcons();
  	}
  	catch( FeatureException pde )
  	{
  		ErrorLog.Write( pde );
  	}
  }

  private void pda_DesktopChanged(object sender, Matrox.PowerDesk.Features.FeatureChanges e)
  {
    // update
    DisplayChanged();
  }

  private void SyncTrayIcons()
  {
    // listen to any available attached adapter's desktop changes
    OutputWindow no;

    // on attached adapters
    foreach( OutputWindow pda in attachedAdapterModeSetter )
    {
      pda.DesktopChanged -= new DesktopChangedHandler( pda_DesktopChanged );
    }

    // initialize
    attachedAdapterModeSetter.Clear();

    foreach( Adapter set in AdapterList.GetAll() )
    {
      foreach( Output o in set.AttachedOutputs )
      {
        // listen to all attached outputs
        no = WindowFactory.FromOutput( set, o );
        no.DesktopChanged += new DesktopChangedHandler( pda_DesktopChanged );

        // keep track
        attachedAdapterModeSetter.Add( no );
      }
    }
  }

  private void DisplayChanged()
  {
    // any attached outputs that are not on top?
    bool enableForPrimary;
    OutputWindow no;
    foreach( Display s in DisplayList.GetAll() )
    {
      enableForPrimary = false;
      foreach( Output o in s.AttachedOutputs )
      {
        no = WindowFactory.FromOutput( s.PowerDeskCompatibleAdapter, o );
        if( !no.OnTop )
        {
          enableForPrimary = true;
          break;
        }
      }

      bool isTrayIconOpen = false;

      // see if the display has a trayicon open
      foreach( QuickBarForm trayIcon in trayIconList )
      {
        if( trayIcon.GetDisplay().Equals( s ) )
        {
          isTrayIconOpen = true;
          break;
        }
      }

      // open a new instance if needed
      if( enableForPrimary && !isTrayIconOpen )
      {
        SettingsStore convert = (SettingsStore)ServiceLocator.GetService();

        bool showFeature = (bool)convert.GetSetting( "Matrox.QuickBar.Show", true );

        if( showFeature )
        {
          QuickBarForm trayIcon;

          object o;
          o = DelegateInvoker.Invoke( new FormFactory( this.CreateTrayIcon ), new object[]{ s } );
          trayIcon = (QuickBarForm)o;
          trayIcon.Closed += new EventHandler( trayIcon_Closed );

          // keep track so we can close it later
          trayIconList.Add( trayIcon );
        }
      }
      else if( !enableForPrimary )
      {
        if( isTrayIconOpen )
        {
          // find the instance and close it
          foreach( QuickBarForm trayIcon in (QuickBarForm[])trayIconList.ToArray( typeof( QuickBarForm ) ) )
          {
            if( trayIcon.GetDisplay().Equals( s ) )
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
    trayIconList.Remove( sender );
  }

  private delegate object FormFactory( Display display );
}
