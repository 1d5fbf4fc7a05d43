/*
 * Starts BradaNex.exe under Mono in a fresh temporary folder and drives its windows with xdotool.
 * The static constructor builds the test setups with make-setup.sh and makes sure the Desktop
 * folder exists, and this happens before any App is created. Each instance starts one process and
 * answers the first dialog. Tests then call WaitFor or Answer to follow the app's windows. They
 * call AssertExits to check that it closed, and Dispose kills the process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradaNex.Tests {
    /// <summary>
    /// BradaNex.exe run by Mono as a process under the display of DISPLAY (Xvfb), from a folder
    /// of its own; its windows are found and answered with xdotool.
    /// </summary>
    sealed class App : IDisposable {
        public static readonly string Root = FindRoot();
        public static readonly string Setups = Path.Combine(AppContext.BaseDirectory, "setups");
        public static readonly string Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// A new GUID per instance gives every test its own folder, so files copied in or written
        /// by one run are not seen by another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bradanex-" + Guid.NewGuid().ToString("N"));
        readonly Process _process;

        static App() {
            Run("bash", "\"" + Path.Combine(Root, "tests", "make-setup.sh") + "\" \"" + Setups + "\"");
            Directory.CreateDirectory(Desktop);
        }

        /// <summary>Starts BradaNex.exe; bundledSetup names a setup of Setups copied beside it as FallbackExeFile.</summary>
        public App(string args, string bundledSetup = null, int proxyPort = 0) {
            Directory.CreateDirectory(Folder);
            foreach (var file in new[] { "BradaNex.exe", "BradaNex.exe.config", "libwintrust.so" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(Folder, file));
            if (bundledSetup != null)
                File.Copy(Path.Combine(Setups, bundledSetup), Path.Combine(Folder, Properties.Resources.FallbackExeFile));
            // The working directory is the copied folder, so the exe's relative paths and the
            // fallback setup resolve there. Stderr is redirected so WaitFor can report it if the
            // process dies.
            var start = new ProcessStartInfo("mono", "BradaNex.exe " + args) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardError = true };
            if (proxyPort != 0) start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + proxyPort;
            _process = Process.Start(start);
            // Every start waits for and confirms the initial dialog before the constructor
            // returns.
            Answer(Properties.Resources.MsgInitialDialogTitle, "Return");
        }

        /// <summary>Waits for a window (a dialog, or the status line) named text.</summary>
        public string WaitFor(string text) {
            for (int i = 0; i < 120; i++) {
                // Regex metacharacters in the title are backslash-escaped and the pattern is
                // anchored, so only a window whose whole name equals text matches. For example
                // "Retry?" becomes ^Retry\?$.
                var id = Run("xdotool", "search --name '^" + Regex.Replace(text, @"[.?*+()\[\]{}|^$\\]", @"\$0") + "$'").Trim();
                // When several windows match, the first id in xdotool's newline-separated output
                // is used.
                if (id.Length > 0) return id.Split('\n')[0];
                // This fails fast, with the app's stderr, instead of waiting out the full 120 ×
                // 250 ms, about 30 seconds.
                if (_process.HasExited) throw new Exception("BradaNex exited before showing " + text + ": " + _process.StandardError.ReadToEnd());
                Thread.Sleep(250);
            }
            throw new TimeoutException("no window: " + text);
        }

        public void Answer(string dialogTitle, string key) {
            var id = WaitFor(dialogTitle);
            // Pauses half a second after the window is found before the key is sent to it.
            Thread.Sleep(500);
            Run("xdotool", "key --window " + id + " " + key);
        }

        public void AssertExits() {
            Assert.True(_process.WaitForExit(30000), "BradaNex did not close");
        }

        public void Dispose() {
            if (!_process.HasExited) _process.Kill();
            Directory.Delete(Folder, true);
        }

        public static string Run(string file, string args) {
            var start = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(start)) {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The exit code of xdotool is not asserted, because WaitFor's searches are
                // expected to find nothing while it polls. Every other tool must exit with 0.
                if (file != "xdotool") Assert.True(p.ExitCode == 0, file + " " + args + " failed");
                return output;
            }
        }

        static string FindRoot() {
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }
}
