/*
 * Draws a startup splash screen, and provides a small window that waits for a local core on a
 * given port and then opens its workspace page in the default browser. SplashPanel keeps a status
 * line, a detail line, a retry flag and a progress value. Changing any of them invalidates the
 * panel, so OnPaint redraws everything from those fields. BrowserFallbackForm polls
 * Program.PingCore from a background task on a 900 ms timer and passes each result back to the UI
 * thread. It opens the browser on the first successful ping, and closing it stops the timer and
 * calls Program.StopCore.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DorneTor.Launcher
{
    internal sealed class SplashPanel : Panel
    {
        internal SplashPanel()
        {
            // OnPaint repaints the whole surface, background included, so double buffering with
            // AllPaintingInWmPaint avoids flicker. ResizeRedraw makes a resize repaint, so the
            // centred layout follows the new size.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.FromArgb(244, 247, 251);
        }

        private int _progress;
        /// <summary>
        /// The setter stores the raw value and repaints. Clamping to 0–100 happens only when the
        /// bar is drawn, so 150 draws a full bar and -5 an empty one.
        /// </summary>
        internal int Progress { get { return _progress; } set { _progress = value; Invalidate(); } }
        private string _status = "正在启动本地内核";
        private string _detail = "首次启动需要几秒，请稍候";
        private bool _retry;

        /// <summary>
        /// Sets all three fields together and triggers a single repaint. Setting retry to true
        /// switches the status text to the alternate colour chosen in OnPaint.
        /// </summary>
        internal void SetStatus(string status, string detail, bool retry)
        {
            _status = status; _detail = detail; _retry = retry; Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            int w = Width, h = Height;
            // Math.Max(1, ...) keeps the gradient rectangle non-empty, because LinearGradientBrush
            // throws for a zero width or height, for example while the panel has no size.
            using (var bg = new LinearGradientBrush(new Rectangle(0, 0, Math.Max(1, w), Math.Max(1, h)), Color.FromArgb(244, 247, 251), Color.FromArgb(255, 255, 255), 55f))
                g.FillRectangle(bg, 0, 0, w, h);
            using (var glow = new SolidBrush(Color.FromArgb(18, 15, 159, 134)))
            {
                // Two translucent circles sit partly outside the panel, one overhanging the
                // top-right corner and one the bottom-left.
                g.FillEllipse(glow, w - 330, -220, 520, 520);
                g.FillEllipse(glow, -260, h - 300, 520, 520);
            }

            int cx = w / 2;
            // The content block starts 158 px above mid-height but never above y=46. For example,
            // h=400 gives 42, which is clamped to 46.
            int top = Math.Max(46, h / 2 - 158);
            var logo = new Rectangle(cx - 32, top, 64, 64);
            using (GraphicsPath logoPath = Rounded(logo, 17))
            using (LinearGradientBrush logoBg = new LinearGradientBrush(logo, Color.FromArgb(54, 214, 176), Color.FromArgb(20, 137, 118), 45f))
            {
                g.FillPath(logoBg, logoPath);
                using (var f = new Font("Segoe UI", 17, FontStyle.Bold))
                using (var w2 = new SolidBrush(Color.White))
                {
                    // Measuring the text centres it inside the 64 px logo square, since top + 32
                    // is the square's vertical middle.
                    SizeF m = g.MeasureString("VR", f);
                    g.DrawString("VR", f, w2, cx - m.Width / 2, top + 32 - m.Height / 2);
                }
            }
            using (var f = new Font("Microsoft YaHei UI", 24, FontStyle.Bold))
            using (var brush = new SolidBrush(Color.FromArgb(20, 32, 51)))
            {
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString("VRDownload", f, brush, new Rectangle(0, top + 82, w, 40), center);
            }
            using (var f = new Font("Microsoft YaHei UI", 8.5f))
            using (var brush = new SolidBrush(Color.FromArgb(148, 163, 184)))
            {
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString("LOCAL PANORAMA WORKSPACE", f, brush, new Rectangle(0, top + 122, w, 24), center);
            }
            using (var f = new Font("Microsoft YaHei UI", 10, FontStyle.Bold))
            using (var brush = new SolidBrush(_retry ? Color.FromArgb(194, 65, 90) : Color.FromArgb(54, 214, 176)))
            {
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString(_status, f, brush, new Rectangle(0, top + 165, w, 26), center);
            }
            using (var f = new Font("Microsoft YaHei UI", 8))
            using (var brush = new SolidBrush(Color.FromArgb(100, 116, 139)))
            {
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString(_detail, f, brush, new Rectangle(cx - 300, top + 194, 600, 50), center);
            }
            // 进度条
            var bar = new Rectangle(cx - 118, top + 238, 236, 3);
            using (var track = new SolidBrush(Color.FromArgb(226, 232, 240)))
                g.FillRectangle(track, bar);
            // The fill width in pixels is 236 times the clamped progress divided by 100,
            // truncated. For example, progress 45 gives 106.2, which becomes 106.
            int fill = (int)(bar.Width * Math.Max(0, Math.Min(100, _progress)) / 100.0);
            // Keeping the width at least 1 keeps the brush valid at 0 %, so a 1 px sliver is drawn
            // even before any progress.
            using (LinearGradientBrush fillBrush = new LinearGradientBrush(new Rectangle(bar.X, bar.Y, Math.Max(1, fill), 3), Color.FromArgb(54, 214, 176), Color.FromArgb(90, 168, 255), 0f))
                g.FillRectangle(fillBrush, new Rectangle(bar.X, bar.Y, Math.Max(1, fill), 3));
            using (var f = new Font("Microsoft YaHei UI", 7.5f))
            using (var brush = new SolidBrush(Color.FromArgb(148, 163, 184)))
            {
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString("作品不上传云端 · 本地下载与合成", f, brush, new Rectangle(0, h - 46, w, 20), center);
            }
        }

        private static GraphicsPath Rounded(Rectangle rect, int radius)
        {
            var path = new GraphicsPath();
            // Each corner arc spans a square of twice the radius. With radius 17 on the 64 px
            // logo, that is 34 px per corner.
            int d = radius * 2;
            path.AddArc(rect.X, rect.Y, d, d, 180f, 90f);
            path.AddArc(rect.Right - d, rect.Y, d, d, 270f, 90f);
            path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f);
            path.AddArc(rect.X, rect.Bottom - d, d, d, 90f, 90f);
            // CloseFigure adds the edge from the last arc back to the first, completing the
            // outline.
            path.CloseFigure();
            return path;
        }
    }

    internal sealed class BrowserFallbackForm : Form
    {
        private readonly SavedLicense _license;
        private readonly int _port;
        private readonly Label _status;
        private readonly Timer _timer;
        private bool _opened;

        internal BrowserFallbackForm(SavedLicense license, int port)
        {
            _license = license;
            _port = port;
            Text = "VRDownload"; StartPosition = FormStartPosition.CenterScreen; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false;
            ClientSize = new Size(500, 280);
            BackColor = Color.FromArgb(244, 247, 251); ForeColor = Color.FromArgb(20, 32, 51); Font = new Font("Microsoft YaHei UI", 9f);
            // Falls back to the stock application icon if the .ico file cannot be loaded.
            try { Icon = new Icon(Path.Combine(Program.BaseDir, "vrDownload.ico")); } catch { Icon = SystemIcons.Application; }

            var mark = new Label { Text = "VR", TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.FromArgb(15, 159, 134), ForeColor = Color.White, Font = new Font("Segoe UI", 11f, FontStyle.Bold), Location = new Point(28, 26), Size = new Size(38, 38) };
            var title = new Label { Text = "VRDownload", Font = new Font("Microsoft YaHei UI", 17f, FontStyle.Bold), ForeColor = Color.FromArgb(20, 32, 51), AutoSize = true, Location = new Point(78, 24) };
            var desc = new Label { Text = "当前系统使用浏览器版工作台", ForeColor = Color.FromArgb(100, 116, 139), AutoSize = true, Location = new Point(80, 54) };
            _status = new Label { Text = "正在启动本地内核…", ForeColor = Color.FromArgb(100, 116, 139), AutoSize = false, Location = new Point(30, 100), Size = new Size(440, 48) };
            var open = new Button { Text = "打开工作台", Location = new Point(30, 166), Size = new Size(210, 36), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(15, 159, 134), ForeColor = Color.White, Font = new Font("Microsoft YaHei UI", 9f, FontStyle.Bold) };
            open.FlatAppearance.BorderSize = 0;
            open.Click += delegate { OpenBrowser(); };
            var exit = new Button { Text = "退出", Location = new Point(250, 166), Size = new Size(100, 36), FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = Color.FromArgb(71, 85, 105) };
            exit.FlatAppearance.BorderColor = Color.FromArgb(223, 230, 239);
            exit.Click += delegate { Close(); };
            var hint = new Label { Text = "关闭此窗口会停止本地任务。下载完成后可关闭。", ForeColor = Color.FromArgb(148, 163, 184), AutoSize = true, Location = new Point(30, 220) };
            Controls.AddRange(new Control[] { mark, title, desc, _status, open, exit, hint });
            _timer = new Timer { Interval = 900 }; _timer.Tick += CheckTick;
            // The timer starts only once the form is shown. CheckTick also runs right away, so the
            // first check does not wait 900 ms.
            Shown += delegate { _timer.Start(); CheckTick(null, null); };
            // Closing the form by any route, including the exit button, ends polling and calls
            // Program.StopCore, as the hint label tells the user.
            FormClosed += delegate { _timer.Stop(); Program.StopCore(); };
        }
        private void CheckTick(object sender, EventArgs e)
        {
            // The ping runs off the UI thread. The form may close before the result arrives, so
            // the continuation checks IsDisposed and wraps BeginInvoke in try/catch. Only a true
            // result stops the timer and opens the browser. A false result just resets the status
            // text and waits for the next tick.
            Task.Run(() => Program.PingCore(_port)).ContinueWith(t => { if (IsDisposed) return; try { BeginInvoke((Action)(() => { if (t.Result) { _status.Text = "本地内核运行中，正在打开浏览器…"; _status.ForeColor = Color.FromArgb(15, 159, 134); _timer.Stop(); OpenBrowser(); } else _status.Text = "正在启动本地内核…"; })); } catch { } });
        }
        private void OpenBrowser()
        {
            // _opened allows a single launch, whether it comes from the button or from the first
            // successful ping. It is set before Process.Start, so a failed launch is not retried.
            if (_opened) return; _opened = true;
            // UseShellExecute hands the URL to the shell so it opens in the default browser. The
            // page is requested on the loopback address at the given port.
            try { Process.Start(new ProcessStartInfo("http://127.0.0.1:" + _port + "/customer-v2.html") { UseShellExecute = true }); _status.Text = "已在浏览器打开工作台。关闭此窗口会停止本地任务。"; }
            catch (Exception ex) { _status.Text = "打开浏览器失败：" + ex.Message; }
        }
    }
}
