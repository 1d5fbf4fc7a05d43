/*
 * Shows the bootstrap progress window and forwards the WorkController's Progress events to it.
 * Loading the form subscribes to Progress and starts the first step; each Progress event, raised
 * on a worker thread, queues the next step when the controller says to continue, then marshals to
 * the UI thread to update the label and progress bar. After an error step, the UI handler switches
 * the controller to its fallback step. After a launch or a fallback failure, the form closes
 * itself about a second later, and closing calls ShutDown.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using BradaNex.Properties;

namespace BradaNex {
    public partial class MainForm : Form {
        private WorkController _workController;
        
        internal MainForm(WorkController workControllerDep) {
            _workController = workControllerDep;
            InitializeComponent();

            Load += new EventHandler(MainForm_Load);
            FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            
            // Runs after InitializeComponent so the resource values override the designer's
            // colours, size and title.
            ConfigureUI();
        }

        private Color GetKnownColorFromString(String inputColor) {
            // Enum.Parse throws ArgumentException if a colour resource does not name a KnownColor
            // member.
            return Color.FromKnownColor((KnownColor)Enum.Parse(typeof(KnownColor), inputColor));
        }

        void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            // ShutDown can block the UI thread for up to about one and a half seconds while a
            // download is cancelled and a running step finishes.
            _workController.ShutDown();
        }

        private void ConfigureUI() {
            this.BackColor = GetKnownColorFromString(Properties.Resources.UIWindowBackgroundColor);
            lblStatus.ForeColor = GetKnownColorFromString(Properties.Resources.UIWindowTextColor);
            progressBar1.ForeColor = GetKnownColorFromString(Properties.Resources.UIStatusBarColor);
            
            // A blank height or width resource keeps the designer's size; a non-numeric value
            // makes Convert.ToInt32 throw.
            if(! string.IsNullOrEmpty(Properties.Resources.UIWindowHeight)) this.Height = Convert.ToInt32(Properties.Resources.UIWindowHeight);
            if(! string.IsNullOrEmpty(Properties.Resources.UIWindowWidth)) this.Width = Convert.ToInt32(Properties.Resources.UIWindowWidth);

            this.Text = Properties.Resources.UITitle;
        }

        private void MainForm_Load(object sender, EventArgs e) {
            _workController.Progress += new EventHandler<DownloadProgressEventArgs>(_workController_Progress);
            // Starts the first work step; every later step is queued from the Progress handler.
            _workController.DoWork();

        }

        private void _workController_Progress(object sender, DownloadProgressEventArgs e) {
            // This runs on the thread that raised the event. During a download, ShouldContinue is
            // still true, but DoWork is ignored until the step completes, so repeated progress
            // events do not start extra steps.
            if (_workController.ShouldContinue) _workController.DoWork();

            if(! (this.Disposing || this.IsDisposed )) {
                try {
                    // Invoke blocks this worker thread until the UI thread has handled the event,
                    // so UI updates keep the order in which events were raised.
                    this.Invoke(new EventHandler<DownloadProgressEventArgs>(_workController_Progress_UiThread),
                        new Object[] { this, e });
                } catch (ObjectDisposedException) {
                    // do nothing...
                }
            }
        }

        private void _workController_Progress_UiThread(object sender, DownloadProgressEventArgs e) {
            lblStatus.Text = ReadResourceMessage(e.ProgressMessage);
            if ((e.ProgressMessage == State_Message.LaunchedSetup) ||
                    (e.ProgressMessage == State_Message.FallbackFailure)) {
                // Closing is deferred through a pool thread, which sleeps first so the final
                // message stays readable.
                ThreadPool.QueueUserWorkItem(new WaitCallback(PrepClose));
            }

            // The bar is shown only while a download is in progress; every other message,
            // including 100 percent, hides it.
            if ((e.ProgressMessage == State_Message.DownloadProgress) && (e.Progress < 100)) {
                progressBar1.Visible = true;
                progressBar1.Value = e.Progress;
            } else {
                progressBar1.Visible = false; 
            }
            // Example: after InfoRetrievalFailure, ShouldContinue and ShouldExit are both false,
            // so the fallback step runs. If the fallback then fails, ShouldExit is true and this
            // branch is not entered again.
            if (!(_workController.ShouldContinue || _workController.ShouldExit) && 
                    (e.ProgressMessage != State_Message.LaunchedSetup)) {
                _workController.SetFallback();
                _workController.DoWork();
            }

            
        }

        private void PrepClose(object o) {
            Thread.Sleep(1000);
            if (!(this.Disposing || this.IsDisposed)) {
                try {
                    this.Invoke(new EventHandler( (obj, args) => { Close(); }));
                } catch (ObjectDisposedException) {
                    // the user closed the window during the sleep.
                }
            }
        }

        String ReadResourceMessage(State_Message msg) {
            
            // Example: State_Message.DownloadFailure looks up the resource "MsgDownloadFailure".
            string resource = "Msg" + Convert.ToString(msg);

            string strValue = Properties.Resources.ResourceManager.GetString(resource,
                    Properties.Resources.Culture);  // Culture or null, the same thing...

            if (String.IsNullOrEmpty(strValue)) {

                // If the resource is missing or empty, the lookup key itself is shown as the
                // status text.
                return resource;
            } else return strValue;
        }
    }
}
