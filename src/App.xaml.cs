using System.Windows;
using WinForms = System.Windows.Forms;

namespace Rando;

public partial class App : Application
{
    private WinForms.NotifyIcon? _notifyIcon;

    /// <summary>
    /// Called by MainWindow after it hides itself on close; a double-click on the tray icon
    /// brings the window back.
    /// </summary>
    public void ShowNotifyIcon()
    {
        if (_notifyIcon == null)
        {
            _notifyIcon = new WinForms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = "Rando"
            };
            _notifyIcon.DoubleClick += (s, e) =>
            {
                MainWindow.Show();
                MainWindow.ShowInTaskbar = true;
                MainWindow.Activate();
                _notifyIcon.Visible = false;
            };
        }

        _notifyIcon.Visible = true;
        _notifyIcon.ShowBalloonTip(3000, "Rando", "Rando is still running. Double-click the tray icon to open it.", WinForms.ToolTipIcon.Info);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _notifyIcon?.Dispose();
        base.OnExit(e);
    }
}
