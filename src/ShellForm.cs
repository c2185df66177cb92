using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DorneTor.Launcher
{
    internal sealed class ShellForm : Form
    {
        private readonly SavedLicense _license;
        private readonly int _port;
        private readonly SplashPanel _splash;
        private readonly Timer _timer;
        private DateTime _waitStarted;
        // How long the core may take to answer /api/health before the splash offers a retry.
        internal TimeSpan StartLimit = TimeSpan.FromMinutes(1);
        internal bool CoreFailed { get; private set; }

        internal ShellForm(SavedLicense license, int port)
        {
            _license = license;
            _port = port;
            Program.CurrentShell = this;
            Text = "VRDownload"; StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1280, 800); MinimumSize = new Size(960, 640);
            // If the icon file is missing or unreadable, the default application icon is used.
            try { Icon = new Icon(Path.Combine(Program.BaseDir, "vrDownload.ico")); } catch { Icon = SystemIcons.Application; }

            _splash = new SplashPanel { Dock = DockStyle.Fill };
            _splash.Click += delegate { Retry(); };
            Controls.Add(_splash);
            _timer = new Timer { Interval = 900 }; _timer.Tick += CheckTick;
            Shown += delegate { StartWaiting(); };
            FormClosed += delegate { _timer.Stop(); };
        }
        private void StartWaiting()
        {
            _waitStarted = DateTime.UtcNow;
            _splash.Progress = 0;
            _timer.Start();
            CheckTick(null, null);
        }
        private void CheckTick(object sender, EventArgs e)
        {
            // As in BrowserFallbackForm: the ping runs on the thread pool and touches the form only
            // through BeginInvoke, which a closed form refuses.
            Task.Run(() => Program.PingCore(_port)).ContinueWith(t => { if (IsDisposed) return; try { BeginInvoke((Action)(() => OnPing(t.Result))); } catch { } });
        }
        private void OnPing(bool answered)
        {
            // A ping still pending when the workbench opened or the wait failed changes nothing.
            if (!_timer.Enabled) return;
            if (answered) { _timer.Stop(); ShowWorkbench(); return; }
            _splash.Progress = Math.Min(95, _splash.Progress + 2);
            var core = Program.AppProcess;
            bool exited = core != null && core.HasExited;
            if (!exited && DateTime.UtcNow - _waitStarted < StartLimit) return;
            _timer.Stop();
            CoreFailed = true;
            _splash.SetStatus(exited ? "本地内核已退出" : "本地内核启动超时", "点击此处重新启动本地内核", true);
        }
        private void Retry()
        {
            if (!CoreFailed) return;
            try { Program.RestartCore(_license); }
            catch (Exception ex) { _splash.SetStatus("重新启动本地内核失败", ex.Message + "\n点击此处再试一次", true); return; }
            CoreFailed = false;
            _splash.SetStatus("正在启动本地内核", "首次启动需要几秒，请稍候", false);
            StartWaiting();
        }
        private void ShowWorkbench()
        {
            // WinForms' own WebBrowser: under Mono it has no engine and stays blank.
            var browser = new WebBrowser { Dock = DockStyle.Fill };
            Controls.Remove(_splash);
            _splash.Dispose();
            Controls.Add(browser);
            browser.Navigate("http://127.0.0.1:" + _port + "/customer.html");
        }
    }
}
