/*
 * Tests GetInstructions against an in-memory downloader, so no network is involved. Each case sets
 * the instructions URL and the document text, runs Download, and checks both DownloadedOK and the
 * setup URL that was read.
 */
using System;
using System.Net;
using Xunit;

namespace BradaNex.Tests {
    public class GetInstructionsTests {
        /// <summary>
        /// Returns the given text for any URL, and throws WebException when the text is null,
        /// standing in for an unreachable server.
        /// </summary>
        class Document : IStringDownloader {
            readonly string _text;
            public Document(string text) { _text = text; }
            public string DownloadString(string url) {
                if (_text == null) throw new WebException("unreachable");
                return _text;
            }
        }

        /// <summary>
        /// Only a quoted, absolute href on a download item yields a URL. An unquoted attribute (not
        /// well-formed XML), a missing item, a relative href, an unreachable document and a null
        /// instructions URL all leave DownloadedOK false.
        /// </summary>
        [Theory]
        [InlineData("http://x/i.xml", "<setup><download><item href='http://x/Setup.exe'/></download></setup>", "http://x/Setup.exe")]
        [InlineData("http://x/i.xml", "<setup><download><item href=http://x/Setup.exe/></download></setup>", null)]
        [InlineData("http://x/i.xml", "<setup><download></download></setup>", null)]
        [InlineData("http://x/i.xml", "<setup><download><item href='Setup.exe'/></download></setup>", null)]
        [InlineData("http://x/i.xml", null, null)]
        [InlineData(null, "<setup><download><item href='http://x/Setup.exe'/></download></setup>", null)]
        public void ReadsTheSetupUrlFromDownloadItemHref(string url, string document, string expected) {
            var instructions = new GetInstructions(new Document(document), new GetInstructionsParser()) {
                InstructionsDownloadUrl = url
            };
            instructions.Download();
            Assert.Equal(expected != null, instructions.DownloadedOK);
            Assert.Equal(expected, instructions.DownloadPath?.ToString());
        }
    }
}
