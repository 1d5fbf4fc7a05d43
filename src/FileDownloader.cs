/*
 * Downloads one file asynchronously through a supplied WebClient to the user's Desktop, named
 * after the last segment of DownloadTarget, and raises Complete with a success flag when it ends.
 * The first progress event checks the response Content-Type and cancels the transfer if it does
 * not match. A ManualResetEvent is reset by Download and set on completion, so WaitForCompletion
 * can block on the transfer. A failed transfer deletes whatever partial file was written.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.IO;

namespace BradaNex {
    public class FileDownloaderComplete : EventArgs {
        public FileDownloaderComplete(bool wasOK) {
            DownloadOK = wasOK;
        }

        public bool DownloadOK { get; private set; }

    }

    public class FileDownloader : IFileDownloader {

        const string CONTENT_TYPE_REQUIRED = "application/octet-stream";

        private WebClient _webClientDep = null;
        private bool _contentTypeChecked = false;
        /// <summary>
        /// Starts signalled, so WaitForCompletion returns at once when no download has begun;
        /// Download resets it and the completion handler sets it again.
        /// </summary>
        private ManualResetEvent _downloadMResetEvent = null;

        public FileDownloader(WebClient webClientDep) {
            _webClientDep = webClientDep;
            _webClientDep.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(_webClientDep_DownloadFileCompleted);
            _webClientDep.DownloadProgressChanged +=new DownloadProgressChangedEventHandler(_webClientDep_DownloadProgressChanged);
            _downloadMResetEvent = new ManualResetEvent(true);
        }


        public void WaitForCompletion(int millisec) {
            // WaitOne with a timeout returns once the timeout passes even if the download is still
            // running, so the caller cannot tell which case occurred.
            _downloadMResetEvent.WaitOne(millisec);
        }

        void _webClientDep_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // if we haven't been canceled or already had the event fire with the wrong type.
            if (!_contentTypeChecked) {
                // The comparison is an exact string match, so a header such as
                // "application/octet-stream; charset=x" also cancels the download.
                if (_webClientDep.ResponseHeaders[HttpResponseHeader.ContentType] != CONTENT_TYPE_REQUIRED) {
                    _webClientDep.CancelAsync();
                }
                // Set after the first event either way, so the header is examined once per
                // download and later progress events skip the check.
                _contentTypeChecked = true;
            }
        }

        private void _webClientDep_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            Boolean downloadOK = false;

            // Any non-null Error deletes the partially written local file before success is
            // reported as false.
            if (e.Error != null) {
                // something bad happened...
                RemoveDownload();
            } else {
                downloadOK = true;
            }

            // Signalled before Complete is raised, so a waiter is released even if a Complete
            // handler throws or blocks.
            _downloadMResetEvent.Set();

            if (Complete != null) {
                Complete(this, new FileDownloaderComplete(downloadOK));
            }
        }

        #region IFileDownloader Members

        public Uri DownloadTarget { get; set; }

        public event EventHandler<FileDownloaderComplete> Complete;

        public void RemoveDownload() {
            if (File.Exists(LocalFile)) File.Delete(LocalFile);
        }

        public void Download() {
            // Clears the per-download header flag and unsignals the wait handle before starting,
            // so both reflect this transfer only.
            _contentTypeChecked = false;
            _downloadMResetEvent.Reset();
            // The call returns immediately; the result arrives later through the
            // DownloadFileCompleted handler registered in the constructor.
            _webClientDep.DownloadFileAsync(DownloadTarget, LocalFile, this);
        }

        // requres DownloadTarget to be set
        public string LocalFile {
            get {
                // The path is recomputed from DownloadTarget on every read, so changing
                // DownloadTarget also changes which file RemoveDownload deletes.
                return getLocalFileName(DownloadTarget);
            }
            set {
                throw new NotSupportedException();
            }
        }
        #endregion

        private string getLocalFileName(Uri downloadTarget) {
            string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            string[] segments = downloadTarget.Segments;

            return Path.Combine(baseDir, segments[segments.Length - 1]);
        }
    }
}
