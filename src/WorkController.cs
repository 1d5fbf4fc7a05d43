/*
 * Runs the setup bootstrap as a numbered step machine: fetch download instructions, download the
 * file, screen and launch it, or run a fallback launcher. DoWork queues the current step on a
 * thread-pool thread. The _waiting flag blocks a second step until the current one calls
 * advanceStep or endStepError. Each step reports through Progress, and the subscriber calls DoWork
 * again while ShouldContinue is true. Errors clear ShouldContinue and leave the switch to the
 * fallback step to the caller. The download step ends asynchronously in _downloader_Complete, and
 * _workLockTracker keeps that completion ordered with progress events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.IO;

namespace BradaNex {
    class DownloadProgressEventArgs : EventArgs {
        public int Progress { get; set; }
        public State_Message ProgressMessage { get; set; }
    }

    class WorkController {
        private int _workStep = WORK_STEP_GETINFO;
        private Exception _error = null;
        private object _workLockTracker = new object();
        private Boolean _hasExecutable = false;

        // these seem like object states. :(
        private Boolean _downloadInitiated = false;
        /// <summary>
        /// Set only when the downloaded file passes every screener, so ShutDown deletes the file
        /// only if it was not launched.
        /// </summary>
        private Boolean _fileValid = false;

        // guards against "doWork" being called before the async work request is done.
        private volatile Boolean _waiting = false;

        // the URI of the file to fetch...
        private Uri _downloadPath = null;

        WebClient _webClient = null;
        IFileDownloader _downloader = null;

        /// <summary>
        /// A public delegate field rather than an event, raised synchronously on whichever thread
        /// reports progress.
        /// </summary>
        public System.EventHandler<DownloadProgressEventArgs> Progress;
        GetInstructions _getInstructionsDep = null;

        private IEnumerable<IFileScreener> _fileScreeners = null;
        FallbackProvider _fallbackDep = null;

        private const int WORK_STEP_GETINFO = 0;
        private const int WORK_STEP_DOWNLOAD = 1;
        private const int WORK_STEP_INTEGRITY = 2;
        private const int WORK_STEP_LAUNCH = 3;
        private const int WORK_STEP_LAUNCHFALLBACK = 4;

        /// <summary>
        /// Kept in a field so the same delegate instance added in doGetDownload can be removed
        /// again in _downloader_Complete.
        /// </summary>
        DownloadProgressChangedEventHandler _webClientProgressChanged;

        internal WorkController(GetInstructions getInstructionsDep, IFileDownloader fileDownloaderDep,
                WebClient webClientDep, IEnumerable<IFileScreener> fileScreeners, FallbackProvider fallbackDep) {
            _getInstructionsDep = getInstructionsDep;
            _downloader = fileDownloaderDep;
            _downloader.Complete += new EventHandler<FileDownloaderComplete>(_downloader_Complete);
            _webClient = webClientDep;
            _fileScreeners = fileScreeners;
            _fallbackDep = fallbackDep;

            _webClientProgressChanged = new DownloadProgressChangedEventHandler(_webClient_DownloadProgressChanged);

            // ShouldContinue defaults to false, so without this reset the first DoWork call would
            // do nothing.
            InitializeWorkState();
        }

        void _downloader_Complete(object sender, FileDownloaderComplete e) {
            lock (_workLockTracker) {
                // Unsubscribes first so the WebClient stops feeding progress for this download
                // once its result is known.
                _webClient.DownloadProgressChanged -= _webClientProgressChanged;
                if (e.DownloadOK) {
                    // On success the step moves from DOWNLOAD to INTEGRITY and _waiting clears, so
                    // the DoWork call made by the Progress handler for DownloadSuccess runs
                    // screening.
                    advanceStep();
                    OnProgress(State_Message.DownloadSuccess);
                } else {
                    endStepError();
                    OnProgress(State_Message.DownloadFailure);
                }
            }
        }

        void _webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // progress events run on pool threads: one that comes after the download has
            // completed must not overwrite its result.
            lock (_workLockTracker) {
                // After completion, advanceStep or endStepError has cleared _waiting, and success
                // also moves the step past DOWNLOAD, so a late progress event is dropped here.
                if(e.ProgressPercentage < 100 && _waiting && _workStep == WORK_STEP_DOWNLOAD)
                OnProgress(State_Message.DownloadProgress, e.ProgressPercentage);
            }
        }

        public void DoWork() {
            // A call made while a step is outstanding is ignored. The flag is cleared only by
            // advanceStep or endStepError.
            if (!_waiting) {
                _waiting = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(_doWork));
            }
        }

        public Boolean ShouldContinue { get; private set; }

        public String Message { get; private set; }
        public Boolean ShouldExit { get; private set; }

        private void _doWork(object param) {
            try {
                // Returns without clearing _waiting; ShouldContinue is false here after ShutDown,
                // after an error before SetFallback, or once the launch step is reached.
                if (!ShouldContinue) {
                    return;
                }

                switch (_workStep) {
                    case WORK_STEP_GETINFO:
                        doGetInfo();
                        break;
                    case WORK_STEP_DOWNLOAD:
                        doGetDownload();
                        break;
                    case WORK_STEP_INTEGRITY:
                        screenFile();
                        break;

                    case WORK_STEP_LAUNCHFALLBACK:
                        runFallback();
                        break;

                    default:
                        // WORK_STEP_LAUNCH has no case, so any step value without a case ends as
                        // an exception error.
                        unknownWorkstepException();
                        break;
                }
            } catch (Exception ex) {
                // Any exception from a step ends the run with ExceptionEncountered, which lets the
                // form move to the fallback step.
                _error = ex;
                caughtWorkStepException();
            }
        }


        private void doGetInfo() {
            OnProgress(State_Message.InfoRetrieval);
            // this method merely does the two steps of getting the response 
            // string and then parsing it.
            _getInstructionsDep.Download();
            // Each step calls advanceStep or endStepError before raising Progress, so the
            // handler's DoWork call sees _waiting already cleared and the new step value.
            if (_getInstructionsDep.DownloadedOK) {
                _downloadPath = _getInstructionsDep.DownloadPath;
                advanceStep();
                OnProgress(State_Message.InfoRetrieved);
            } else {
                endStepError();
                OnProgress(State_Message.InfoRetrievalFailure);
            }
        }




        private void screenFile() {
            string theFile = _downloader.LocalFile;
            bool passedScreens = true;

            // Once one screener fails, the remaining screeners are skipped. Example: with two
            // screeners, if the first returns false, the second is never called.
            foreach (IFileScreener screen in _fileScreeners) {
                if (passedScreens) {
                    passedScreens = screen.IsValid(theFile);
                }
            }

            if (passedScreens) {
                // Marked valid before launching so that ShutDown will not delete the file the
                // launched process is using.
                _fileValid = true;
                Process.Start(_downloader.LocalFile);
                // From INTEGRITY this reaches LAUNCH, which clears ShouldContinue and ends the
                // run.
                advanceStep();
                OnProgress(State_Message.LaunchedSetup);
            } else {
                // A rejected file is deleted before the error is reported; the form then switches
                // to the fallback step.
                File.Delete(_downloader.LocalFile);
                endStepError();
                OnProgress(State_Message.IdentityFailure);
            }
        }

        private void doGetDownload() {
            // Subscribes before starting so the first progress event of the transfer is not
            // missed.
            _webClient.DownloadProgressChanged += _webClientProgressChanged;

            _downloader.DownloadTarget = _downloadPath;
            _downloadInitiated = true;
            // Returns with _waiting still true; the step finishes only when the downloader raises
            // Complete.
            _downloader.Download();
        }

        void OnProgress(State_Message message, int progress) {
            if (Progress != null) {
                Progress(this, new DownloadProgressEventArgs { Progress = progress, ProgressMessage = message});
            }
        }

        void OnProgress(State_Message message) {
            OnProgress(message, 0);
        }


        private void unknownWorkstepException() {
            caughtWorkStepException();
        }

        private void caughtWorkStepException() {
            endStepError();
            OnProgress(State_Message.ExceptionEncountered);
            
        }

        private void advanceStep() {
            _workStep++;

            // Example: advancing from INTEGRITY (2) to 3, or from LAUNCHFALLBACK (4) to 5, stops
            // further steps.
            if (_workStep >= WORK_STEP_LAUNCH) { // we've launched setup, yup.
                ShouldContinue = false;
            }

            _waiting = false;
        }

        private void endStepError() {
            _waiting = false;
            ShouldContinue = false;
        }

        public void InitializeWorkState() {
            // Resets only when no step is outstanding, so a queued step never sees its step value
            // change underneath it.
            if (!_waiting) {
                _workStep = WORK_STEP_GETINFO;
                ShouldContinue = true;
            }
        }

        public void SetFallback() {
            // Jumps straight to the fallback step and re-enables work; the caller must call DoWork
            // to run it.
            _workStep = WORK_STEP_LAUNCHFALLBACK;
            ShouldContinue = true;
        }

        public Boolean HasExecutable {
            get {
                return _hasExecutable;
            }
        }

        private void runFallback() {
            _fallbackDep.RunFallback();
            State_Message theMessage;
            // Success advances past the last step; failure sets ShouldExit as well, so the form
            // does not start the fallback again.
            if (_fallbackDep.LaunchedSetup) {
                theMessage = State_Message.LaunchedSetup;
                advanceStep();
            } else {
                theMessage = State_Message.FallbackFailure;
                endStepError();
                ShouldExit = true;
            }
            OnProgress(theMessage);
        }


        public void ShutDown() {
            // Cleared first so that any step queued afterwards returns without doing work.
            ShouldContinue = false;
            if (_downloadInitiated) {
                if (_webClient.IsBusy) {
                    _webClient.CancelAsync();
                    // Waits at most half a second for the cancelled transfer to signal completion.
                    _downloader.WaitForCompletion(500);
                }
            }
            // give a running work step time to finish.
            if (_waiting) {
                Thread.Sleep(1000); // one second.
            }
            // WebClient didn't stop right away, leaving the target file hanging about, so if
            // we're not done with the target (i.e. the setup hasn't launched), 
            // delete it
            if (_downloadInitiated) {
                if (!_fileValid) {
                    _downloader.RemoveDownload();
                }
            }
        }
    }
}
