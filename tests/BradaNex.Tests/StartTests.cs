/*
 * Checks the start path with update checking switched off by the argument, both with and without a
 * bundled fallback setup.
 */
using System.IO;
using BradaNex.Properties;
using Xunit;

namespace BradaNex.Tests {
    public class StartTests {
        [Fact]
        public void NoUpdateWithoutBundledSetupEndsInTheQuitPrompt() {
            // With no bundled setup, the app shows its main window and the retrieval failure, then
            // quits once the fallback prompt is confirmed.
            using (var app = new App("NOUPDATE")) {
                app.WaitFor(Resources.UITitle);
                app.WaitFor(Resources.MsgInfoRetrievalFailure);
                app.Answer(Resources.MsgCaptionFallback2, "Return");
                app.AssertExits();
            }
        }

        [Theory]
        [InlineData("Return", true)]
        [InlineData("Escape", false)]
        public void FallbackPromptStartsTheBundledSetupOnlyOnOk(string key, bool started) {
            using (var app = new App("noupdate", "Setup.exe")) {
                app.Answer(Resources.MsgCaptionFallback1, key);
                app.AssertExits();
                // The bundled setup is copied into the app folder, so a .ran file there means it
                // was started. Only Return at the prompt should start it.
                Assert.Equal(started, File.Exists(Path.Combine(app.Folder, Resources.FallbackExeFile + ".ran")));
            }
        }
    }
}
