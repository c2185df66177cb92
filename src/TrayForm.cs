/*
 * Runs the launcher as a hidden tray window that renews the saved license by heartbeat at
 * construction and every six hours. Success persists the new token and expiry. Failures end the
 * session either at once or after 72 hours without success. Closing hides the icon and kills the
 * launched process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorneTor.Launcher;

internal sealed class TrayForm : Form
{
    private readonly SavedLicense _license;
    private readonly NotifyIcon _icon;
    private readonly System.Windows.Forms.Timer _timer;
    public TrayForm(SavedLicense license)
    {
        _license = license;
        ShowInTaskbar = false;
        WindowState = FormWindowState.Minimized;
        // Hidden this way, the form still runs the message loop that drives the icon and timer.
        Opacity = 0;
        _icon = new NotifyIcon { Icon = SystemIcons.Application, Visible = true, Text = "VRDownload 全景工作台" };
        _icon.DoubleClick += (s, e) => Program.OpenWorkbench();
        var menu = new ContextMenuStrip();
        menu.Items.Add("打开工作台", null, (s, e) => Program.OpenWorkbench());
        menu.Items.Add("退出", null, (s, e) => Close());
        _icon.ContextMenuStrip = menu;
        // 6 × 60 × 60 × 1000 = 21,600,000 ms, or six hours.
        _timer = new System.Windows.Forms.Timer { Interval = 6 * 60 * 60 * 1000 };
        _timer.Tick += (s, e) => Heartbeat();
        _timer.Start();
        Heartbeat();
    }
    private void Heartbeat()
    {
        try
        {
            var h = LicenseApi.Heartbeat(_license.Token, Program.DeviceId);
            _license.Token = h.Token;
            _license.ExpiresAt = h.ExpiresAt;
            // LastSeen is the grace-period clock and moves only on success.
            _license.LastSeen = DateTime.UtcNow;
            LicenseStore.Save(_license.Token, _license.ExpiresAt, Program.DeviceId);
        }
        catch (Exception ex)
        {
            var msg = ex.Message ?? "";
            // These server messages are matched by substring and treated as final, with no grace
            // period.
            if (msg.Contains("撤销") || msg.Contains("到期") || msg.Contains("授权不可用") || msg.Contains("设备"))
            {
                MessageBox.Show("授权不可用：" + msg + "\n请联系客服微信 example_support。", "VRDownload", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                StopApp();
                Close();
                return;
            }
            // Other failures, such as no network, are tolerated until 72 hours after the last
            // success.
            if (DateTime.UtcNow - _license.LastSeen > TimeSpan.FromHours(72))
            {
                MessageBox.Show("授权已超过 72 小时无法验证，请联网后重新打开软件。\n" + msg, "VRDownload", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                StopApp();
                Close();
            }
        }
    }
    private static void StopApp()
    {
        // A failed kill, such as a process exiting meanwhile, is ignored so closing continues.
        try { if (Program.AppProcess != null && !Program.AppProcess.HasExited) Program.AppProcess.Kill(); } catch { }
    }
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _timer.Stop();
        _icon.Visible = false;
        StopApp();
        base.OnFormClosed(e);
    }
}
