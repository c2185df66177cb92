using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The tests share Program's static state (BaseDir, LicenseFile, AppProcess) and DORNETOR_API.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorneTor.Launcher.Tests
{
    internal static class TestHelpers
    {
        internal static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs Launcher.exe under mono as a user does, with its own XDG_DATA_HOME.</summary>
        internal static (int Code, string Output) RunLauncher(string dataHome, string api, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Launcher.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            if (api != null) psi.EnvironmentVariables["DORNETOR_API"] = api;
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return (p.ExitCode, output.Trim());
            }
        }

        /// <summary>Runs the form's message loop until done() holds or the seconds are up, then closes it; tells whether done() held.</summary>
        internal static bool RunUntil(Form form, Func<bool> done, int seconds)
        {
            var watch = Stopwatch.StartNew();
            bool held = false;
            using (var poll = new Timer { Interval = 100 })
            {
                poll.Tick += delegate { held = done(); if (held || watch.Elapsed.TotalSeconds > seconds) { poll.Stop(); form.Close(); } };
                form.Shown += delegate { poll.Start(); };
                Application.Run(form);
            }
            return held;
        }
    }
}
