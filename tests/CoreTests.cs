using System;
using System.IO;
using Xunit;

namespace DorneTor.Launcher.Tests
{
    public class CoreTests
    {
        private static readonly SavedLicense License = new SavedLicense { Token = "token-1", ExpiresAt = DateTime.UtcNow.AddDays(1), LastSeen = DateTime.UtcNow };

        [Fact]
        public void StartedCoreAnswersUntilItIsStopped()
        {
            int port = Program.FindFreePort();
            Program.StartCore(License, port);
            try
            {
                bool up = false;
                for (int i = 0; i < 40 && !up; i++) { up = Program.PingCore(port); if (!up) System.Threading.Thread.Sleep(250); }
                Assert.True(up);
            }
            finally { Program.StopCore(); }
            Assert.Null(Program.AppProcess);
            Assert.False(Program.PingCore(port));
        }

        [Fact]
        public void StartCoreWithoutTheJarThrows()
        {
            string baseDir = Program.BaseDir;
            Program.BaseDir = TestHelpers.NewDir();
            try { Assert.Throws<FileNotFoundException>(() => Program.StartCore(License, Program.FindFreePort())); }
            finally { Program.BaseDir = baseDir; }
        }

        [Fact]
        public void TrayKeepsRunningWhenTheServerIsUnreachableAndItsExitStopsTheCore()
        {
            Environment.SetEnvironmentVariable("DORNETOR_API", "http://127.0.0.1:" + Program.FindFreePort());
            Program.StartCore(License, Program.FindFreePort());
            var core = Program.AppProcess;
            try
            {
                var tray = new TrayForm(License);
                Assert.False(tray.IsDisposed);
                // Its message loop runs until 退出 closes it, as the menu item does.
                Assert.True(TestHelpers.RunUntil(tray, () => !core.HasExited, 10));
                Assert.True(core.WaitForExit(5000));
            }
            finally { Environment.SetEnvironmentVariable("DORNETOR_API", null); Program.StopCore(); }
        }
    }
}
