/*
 * Checks the two setup screeners directly against the setups built by make-setup.sh.
 */
using System.IO;
using Xunit;

namespace BradaNex.Tests {
    public class ScreeningTests {
        static string Setup(string name) {
            return Path.Combine(App.Setups, name);
        }

        [Fact]
        public void WinVerifyTrustPassesOnlyATrustedUnchangedSignature() {
            var changed = Path.Combine(Path.GetTempPath(), "ChangedSetup.exe");
            var bytes = File.ReadAllBytes(Setup("SignedSetup.exe"));
            // Inverts every bit of one byte in a copy of the signed setup, so the file no longer
            // matches its signature.
            bytes[0x210] ^= 0xFF;
            File.WriteAllBytes(changed, bytes);
            var screener = new WinVerifyTrustScreener();

            Assert.True(screener.IsValid(Setup("SignedSetup.exe")));
            Assert.False(screener.IsValid(Setup("Setup.exe")));
            Assert.False(screener.IsValid(changed));
            Assert.False(screener.IsValid(Setup("UntrustedSetup.exe")));
        }

        [Fact]
        public void X500NamePassesOnlyTheVerifiedSignerWithTheCommonName() {
            var screener = new X500NameScreener(Properties.Resources.X500CommonNameScreen, new X500SubjectProvider());

            Assert.True(screener.IsValid(Setup("SignedSetup.exe")));
            Assert.False(screener.IsValid(Setup("OtherNameSetup.exe")));
            Assert.False(screener.IsValid(Setup("UntrustedSetup.exe")));
        }
    }
}
