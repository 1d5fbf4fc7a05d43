/*
 * Runs the Python update server stub on a free loopback port, serving copies of the test setups.
 * The app is started with that port as its http_proxy. Offer writes the instructions document that
 * names one setup and clears earlier results from the Desktop. Each test then follows the app's
 * status windows and checks what is left on the Desktop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BradaNex.Properties;
using Xunit;

namespace BradaNex.Tests {
    /// <summary>The update-server stand-in of stubs/update-server, serving the test setups.</summary>
    public sealed class UpdateServer : IDisposable {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bradanex-server-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        readonly Process _process;

        public UpdateServer() {
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(App.Setups, "*.exe"))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            // Big.txt holds 4 << 20 = 4,194,304 zero bytes. The test expects it to end in
            // MsgDownloadFailure.
            File.WriteAllBytes(Path.Combine(Folder, "Big.txt"), new byte[4 << 20]);
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // the Python server can bind the same port, which leaves a short window in which
            // another process could take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _process = Process.Start("python3", "\"" + Path.Combine(App.Root, "stubs", "update-server", "server.py") + "\" " + Port + " \"" + Folder + "\"");
            // Polls up to 100 times, 100 ms apart, which is about 10 seconds, until a TCP
            // connection succeeds. The constructor returns after that even if the server never
            // answered.
            for (int i = 0; i < 100 && !Answers(); i++) System.Threading.Thread.Sleep(100);
        }

        bool Answers() {
            try { using (new TcpClient("127.0.0.1", Port)) return true; } catch (SocketException) { return false; }
        }

        /// <summary>Points the instructions document at setupName and clears the Desktop of it.</summary>
        public string Offer(string setupName) {
            // The file name is the last path segment of UrlDownloadInstructions, so the server
            // answers the app's instructions request with this document. Its href uses the
            // setup-updates.example host, which the app reaches through the proxy.
            File.WriteAllText(Path.Combine(Folder, Path.GetFileName(new Uri(Resources.UrlDownloadInstructions).AbsolutePath)),
                "<instructions><download><item href='http://setup-updates.example/setup/" + setupName + "'/></download></instructions>");
            var downloaded = Path.Combine(App.Desktop, setupName);
            // File.Delete does not throw for a missing file. This removes the setup and its .ran
            // marker left by an earlier test, because the fixture and the Desktop are shared.
            File.Delete(downloaded);
            File.Delete(downloaded + ".ran");
            return downloaded;
        }

        public void Dispose() {
            _process.Kill();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// IClassFixture gives every test in this class one shared UpdateServer, so each test must call
    /// Offer before starting the app.
    /// </summary>
    public class OnlineUpdateTests : IClassFixture<UpdateServer> {
        readonly UpdateServer _server;

        public OnlineUpdateTests(UpdateServer server) {
            _server = server;
        }

        [Fact]
        public void DownloadsScreensAndStartsTheSignedSetup() {
            var downloaded = _server.Offer("SignedSetup.exe");
            using (var app = new App("", proxyPort: _server.Port)) {
                app.WaitFor(Resources.MsgLaunchedSetup);
                app.AssertExits();
            }
            // The .ran file appears only if the downloaded setup was actually run.
            Assert.True(File.Exists(downloaded + ".ran"));
        }

        /// <summary>
        /// Each case looks up its expected status message by resource name. After that status, the
        /// fallback prompt must appear with the download deleted and not run.
        /// </summary>
        [Theory]
        [InlineData("Big.txt", "MsgDownloadFailure")]
        [InlineData("Missing.exe", "MsgDownloadFailure")]
        [InlineData("OtherNameSetup.exe", "MsgIdentityFailure")]
        public void RefusedSetupIsRemovedNotStartedAndFallsBack(string setupName, string status) {
            var downloaded = _server.Offer(setupName);
            using (var app = new App("", proxyPort: _server.Port)) {
                app.WaitFor(Resources.ResourceManager.GetString(status));
                app.WaitFor(Resources.MsgCaptionFallback2);
                Assert.False(File.Exists(downloaded));
                Assert.False(File.Exists(downloaded + ".ran"));
            }
        }

        [Fact]
        public void ClosingRemovesADownloadThatDidNotPassTheScreens() {
            var downloaded = _server.Offer("Setup.exe");
            using (var app = new App("", proxyPort: _server.Port)) {
                app.WaitFor(Resources.MsgExceptionEncountered);
                app.WaitFor(Resources.MsgCaptionFallback2);
                Assert.True(File.Exists(downloaded));
                app.Answer(Resources.MsgCaptionFallback2, "Return");
                app.AssertExits();
            }
            Assert.False(File.Exists(downloaded));
            Assert.False(File.Exists(downloaded + ".ran"));
        }
    }
}
