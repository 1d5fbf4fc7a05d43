/*
 * Wraps WebClient.DownloadString behind IStringDownloader, so callers get the response body
 * synchronously on the calling thread.
 */
using System.Net;

namespace BradaNex {
    public class StringDownloader : IStringDownloader {

        WebClient _webClientDep = null;

        public StringDownloader(WebClient webClientDep) {
            _webClientDep = webClientDep;
        }

        #region IStringDownloader Members

        public string DownloadString(string url) {
            return _webClientDep.DownloadString(url);
        }

        #endregion
    }
}
