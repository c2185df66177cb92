using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DorneTor.Launcher.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void CheckSaysNoWithoutALicenceAndOkAfterOneIsSaved()
        {
            string dataHome = TestHelpers.NewDir();
            Assert.Equal((2, "NO"), TestHelpers.RunLauncher(dataHome, null, "--check"));

            Program.LicenseFile = Path.Combine(dataHome, "garveTo", "license.dat");
            LicenseStore.Save("token-1", DateTime.UtcNow.AddDays(30), Program.DeviceId);
            var (code, output) = TestHelpers.RunLauncher(dataHome, null, "--check");
            Assert.Equal(0, code);
            Assert.StartsWith("OK ", output);
        }

        [Fact]
        public async Task ActivateSendsASignedRequestAndPrintsTheServersRefusal()
        {
            int port = Program.FindFreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                var served = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string request = context.Request.Url.AbsolutePath + " " + context.Request.Headers["X-Timestamp"] + " " + context.Request.Headers["X-Nonce"] + " " + context.Request.Headers["X-Signature"];
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] refusal = Encoding.UTF8.GetBytes("{\"error\":\"激活码无效\"}");
                    context.Response.StatusCode = 403;
                    context.Response.OutputStream.Write(refusal, 0, refusal.Length);
                    context.Response.Close();
                    return request + " " + body;
                });
                Assert.Equal((2, "ERR 激活码无效"), TestHelpers.RunLauncher(TestHelpers.NewDir(), "http://127.0.0.1:" + port, "--activate", "ABCD1234"));
                string seen = await served;
                Assert.Matches(@"^/api/license/activate \d+ [0-9a-f]{32} [\w-]{43} ", seen);
                Assert.Contains("\"code\":\"ABCD1234\"", seen);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void LoadRefusesATamperedLicenceAnotherDeviceAndAPastExpiry()
        {
            Program.LicenseFile = Path.Combine(TestHelpers.NewDir(), "license.dat");
            LicenseStore.Save("token-1", DateTime.UtcNow.AddDays(30), Program.DeviceId);
            Assert.NotNull(LicenseStore.Load());

            File.WriteAllText(Program.LicenseFile, File.ReadAllText(Program.LicenseFile).Replace("token-1", "token-2"));
            Assert.Null(LicenseStore.Load());

            LicenseStore.Save("token-1", DateTime.UtcNow.AddDays(30), "another-device");
            Assert.Null(LicenseStore.Load());

            LicenseStore.Save("token-1", DateTime.UtcNow.AddMinutes(-1), Program.DeviceId);
            Assert.Null(LicenseStore.Load());
        }
    }
}
