using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public partial class QuickBarForm
{
  private Timer trayIconTimer;

  private void InitializeComponent()
  {
    this.components = new Container();
    this.trayIconToolTip = new ToolTip( this.components );
    this.trayIconTimer = new Timer( this.components );

    // snap to the nearest work area every second
    this.trayIconTimer.Interval = 1000;
    this.trayIconTimer.Enabled = true;
    this.trayIconTimer.Tick += new System.EventHandler( this.trayIconTimer_Tick );

    // a small fixed tool window on top of the others
    this.ClientSize = new Size( 120, 24 );
    this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
    this.ShowInTaskbar = false;
    this.TopMost = true;
    this.Text = "QuickBar";
    this.trayIconToolTip.SetToolTip( this, "Click to bring this display's outputs on top" );
    this.Click += new System.EventHandler( this.EnsureOnTop );
  }
}
