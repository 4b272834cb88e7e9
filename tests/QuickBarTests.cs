/*
 * Drives QuickBarFeature as Program does, through Initialize and Start, then checks the
 * QuickBarForm windows left in Application.OpenForms against the stub displays and output windows.
 * QuickBarTests share one display and its OutputWindow across tests, so parallel runs are off and
 * Dispose stops the feature and clears OnTop before the next test. RuleTests run the feature or
 * SettingsStore in a separate AppDomain whose configuration file sets Show to false, pass results
 * back as domain data, and check the distance rule directly.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

// each test starts a feature as the program does, and stops it
public class QuickBarTests : IDisposable
{
  /// <summary>
  /// Index 1 needs at least two screens, since the stub builds one display for each screen; with
  /// one screen the static initializer throws.
  /// </summary>
  private static Display second = (Display)DisplayList.GetAll()[1];
  /// <summary>
  /// WindowFactory caches a window per output, so this is the same OutputWindow any other caller
  /// gets for that output.
  /// </summary>
  private static OutputWindow secondWindow = WindowFactory.FromOutput( second.PowerDeskCompatibleAdapter, (Output)second.AttachedOutputs[0] );

  private IFeature feature = new QuickBarFeature();

  public QuickBarTests()
  {
    Assert.True( feature.Initialize() );
    Assert.True( feature.Start() );
  }

  public void Dispose()
  {
    // put the output back
    feature.Stop();
    // OnTop raises DesktopChanged only when the value changes, so this does nothing where the test
    // left it false.
    secondWindow.OnTop = false;
  }

  internal static ArrayList QuickBars()
  {
    ArrayList bars = new ArrayList();
    foreach( Form form in Application.OpenForms )
    {
      if( form is QuickBarForm )
      {
        bars.Add( form );
      }
    }
    return bars;
  }

  [Fact]
  public void StartOpensOneQuickBarForTheSecondDisplay()
  {
    Assert.Same( second, ((QuickBarForm)Assert.Single( QuickBars() )).GetDisplay() );
  }

  [Fact]
  public void ClickBringsOutputOnTopAndCloses()
  {
    // OnClick is protected, so reflection raises Click as a user click would, reaching the handler
    // the designer wires to Click.
    MethodInfo onClick = typeof( Control ).GetMethod( "OnClick", BindingFlags.NonPublic | BindingFlags.Instance );
    onClick.Invoke( QuickBars()[0], new object[]{ EventArgs.Empty } );
    Assert.True( secondWindow.OnTop );
    Assert.Empty( QuickBars() );
  }

  [Fact]
  public void SnapsToNearestCornerOfPrimaryWorkArea()
  {
    Form bar = (Form)QuickBars()[0];
    Rectangle area = Screen.PrimaryScreen.WorkingArea;
    // The bar sits 30 and 20 pixels short of the work area's bottom-right corner and must end
    // flush against it after a tick.
    bar.Location = new Point( area.Right - bar.Width - 30, area.Bottom - bar.Height - 20 );
    Pump();
    Assert.Equal( new Point( area.Right - bar.Width, area.Bottom - bar.Height ), bar.Location );
    bar.Location = new Point( area.X + 30, area.Y + 20 );
    Pump();
    Assert.Equal( area.Location, bar.Location );
  }

  [Fact]
  public void OutputChangeClosesAndOpensQuickBar()
  {
    secondWindow.OnTop = true;
    Assert.Empty( QuickBars() );
    secondWindow.OnTop = false;
    Assert.Single( QuickBars() );
  }

  [Fact]
  public void ConfigurationChangeKeepsFollowingOutputs()
  {
    DesktopEvents.RaiseDesktopConfigurationChanged();
    // Repeats the on-top checks after the event, so bars must still follow the output.
    OutputChangeClosesAndOpensQuickBar();
  }

  [Fact]
  public void StopClosesQuickBarsAndStopsFollowing()
  {
    feature.Stop();
    Assert.Empty( QuickBars() );
    secondWindow.OnTop = true;
    secondWindow.OnTop = false;
    Assert.Empty( QuickBars() );
  }

  private static void Pump()
  {
    // let the timer tick
    DateTime end = DateTime.Now.AddMilliseconds( 1500 );
    // 1500 ms covers at least one tick of the 1000 ms timer; DoEvents dispatches the timer
    // messages that a plain wait would leave queued.
    while( DateTime.Now < end )
    {
      Application.DoEvents();
    }
  }
}

public class RuleTests
{
  // runs the callback in a domain whose configuration sets Matrox.QuickBar.Show to false
  private static AppDomain RunWithShowOff( CrossAppDomainDelegate callback )
  {
    string file = Path.GetTempFileName();
    // The file must exist before the domain is created, because the domain reads appSettings from
    // the configuration file named in its setup.
    File.WriteAllText( file, "<configuration><appSettings><add key=\"Matrox.QuickBar.Show\" value=\"false\" /></appSettings></configuration>" );
    AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
    setup.ConfigurationFile = file;
    AppDomain domain = AppDomain.CreateDomain( "ShowOff", null, setup );
    domain.DoCallBack( callback );
    File.Delete( file );
    // The domain is returned still loaded so the caller can read the data its callback stored.
    return domain;
  }

  private static void StartFeature()
  {
    IFeature feature = new QuickBarFeature();
    feature.Initialize();
    feature.Start();
    // The callback returns nothing, so the count crosses domains as domain data.
    AppDomain.CurrentDomain.SetData( "bars", QuickBarTests.QuickBars().Count );
    feature.Stop();
  }

  private static void ReadSettings()
  {
    SettingsStore store = (SettingsStore)ServiceLocator.GetService();
    AppDomain.CurrentDomain.SetData( "show", store.GetSetting( "Matrox.QuickBar.Show", true ) );
    // A missing key returns the default 5 as is, while Show's text "false" is converted to bool
    // from its default's type.
    AppDomain.CurrentDomain.SetData( "absent", store.GetSetting( "Matrox.QuickBar.Absent", 5 ) );
  }

  [Fact]
  public void ShowSetToFalseOpensNoQuickBar()
  {
    Assert.Equal( 0, RunWithShowOff( new CrossAppDomainDelegate( StartFeature ) ).GetData( "bars" ) );
  }

  [Fact]
  public void GetSettingConvertsToTheDefaultsType()
  {
    AppDomain domain = RunWithShowOff( new CrossAppDomainDelegate( ReadSettings ) );
    Assert.Equal( false, domain.GetData( "show" ) );
    Assert.Equal( 5, domain.GetData( "absent" ) );
  }

  [Fact]
  public void GetDistanceMeasuresTheGap()
  {
    Rectangle r = new Rectangle( 0, 0, 10, 10 );
    Assert.Equal( 0, DistanceCalculator.GetDistance( r, new Rectangle( 5, 5, 10, 10 ) ) );
    Assert.Equal( 5, DistanceCalculator.GetDistance( r, new Rectangle( 13, 14, 10, 10 ) ) );
    Assert.Equal( 0, DistanceCalculator.GetDistance( r, new Point( 5, 5 ) ) );
    // The point lies 3 left of and 4 above the rectangle, so the gap is again 5.
    Assert.Equal( 5, DistanceCalculator.GetDistance( r, new Point( -3, -4 ) ) );
  }
}
