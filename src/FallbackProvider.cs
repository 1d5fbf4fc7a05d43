/*
 * Offers a fallback when the normal flow cannot continue. RunFallback looks for the configured
 * executable in the running assembly's folder. If the file is there, it asks the user with an
 * OK/Cancel box whether to start it; otherwise it shows a quit message. LaunchedSetup reports
 * whether the executable was started.
 */
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace BradaNex
{
	internal class FallbackProvider
	{
		private readonly FallBackProviderParams _params;

		private string _executableFullName;
		private bool _hasExecutable;

		internal FallbackProvider(FallBackProviderParams provParam)
		{
			_params = provParam;
			LaunchedSetup = false;
		}

        public bool LaunchedSetup { get; private set; }

        private string ExecutableFileNameOnly {
            get {
                return _params.ExeName;
            }
        }

		public void RunFallback()
		{
			setExeFound();
			launchFallback();
		}

		private void setExeFound()
		{
			var fullPath = Path.Combine(
				Path.GetDirectoryName(GetType().Assembly.Location),
				ExecutableFileNameOnly);

			// The full path is stored only when the file exists, and fallback_runExe is reached
			// only in that case, so Process.Start never gets a null path.
			_hasExecutable = File.Exists(fullPath);
			if (_hasExecutable)
				_executableFullName = fullPath;
		}

		private void launchFallback()
		{
			if (_hasExecutable)
			{
				fallback_runExe();
			}
			else
				fallback_quit();
		}

		private void fallback_runExe()
		{
			var clickResult = MessageBox.Show(
				_params.FallBackMsg,
				_params.FallBackTitle,
				MessageBoxButtons.OKCancel);

			if (clickResult == DialogResult.OK)
			{
				Process.Start(_executableFullName);
				// This stays false when the user clicks Cancel.
				LaunchedSetup = true;
			}
		}

		private void fallback_quit()
		{
			MessageBox.Show(
				_params.QuitMsg,
				_params.QuitTitle,
				MessageBoxButtons.OK);
		}
	}
}
