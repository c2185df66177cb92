using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DorneTor.Launcher.Tests
{
    public class ShellFormTests
    {
        private static SavedLicense TrialLicense()
        {
            return new SavedLicense { Token = "", ExpiresAt = DateTime.UtcNow.AddDays(1), LastSeen = DateTime.UtcNow };
        }

        [Fact]
        public void TrialCoreAnswersAndTheShellOpensTheWorkbench()
        {
            var license = TrialLicense();
            int port = Program.FindFreePort();
            Program.StartCore(license, port, trial: true);
            try
            {
                var shell = new ShellForm(license, port);
                Assert.Same(shell, Program.CurrentShell);
                Assert.True(TestHelpers.RunUntil(shell, () => shell.Controls[0] is WebBrowser, 30));
                string page = new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString("http://127.0.0.1:" + port + "/customer.html");
                Assert.Contains("DORNETOR_TRIAL=1", page);
                Assert.Contains("DORNETOR_LICENSE_TOKEN empty", page);
            }
            finally { Program.StopCore(); }
        }

        [Fact]
        public void CoreThatNeverAnswersEndsInTheRetryState()
        {
            Program.AppProcess = null;
            var shell = new ShellForm(TrialLicense(), Program.FindFreePort()) { StartLimit = TimeSpan.FromSeconds(2) };
            Assert.True(TestHelpers.RunUntil(shell, () => shell.CoreFailed && shell.Controls[0] is SplashPanel, 20));
        }

        [Fact]
        public void ExitedCoreOffersARetryThatRestartsIt()
        {
            var exited = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            exited.WaitForExit();
            Program.AppProcess = exited;
            Program.CurrentPort = Program.FindFreePort();
            var shell = new ShellForm(TrialLicense(), Program.CurrentPort);
            bool clicked = false;
            try
            {
                // The default minute-long limit stays: only the exited process can end the wait this soon.
                bool opened = TestHelpers.RunUntil(shell, () =>
                {
                    if (shell.CoreFailed && !clicked)
                    {
                        clicked = true;
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shell.Controls[0], new object[] { EventArgs.Empty });
                    }
                    return shell.Controls[0] is WebBrowser;
                }, 30);
                Assert.True(clicked);
                Assert.True(opened);
            }
            finally { Program.StopCore(); }
        }
    }
}
