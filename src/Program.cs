/*
 * Entry point that shows an initial message, builds the update workflow's object graph and runs
 * MainForm with the resulting controller. ComposeWorkController shares one WebClient between the
 * string downloader, the file downloader and the controller. It registers two file screeners, an
 * X.500 common-name check and a WinVerifyTrust check, and builds the fallback provider from
 * resource strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;

namespace BradaNex
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			MessageBox.Show(
				BradaNex.Properties.Resources.MsgInitialDialog,
				BradaNex.Properties.Resources.MsgInitialDialogTitle,
				MessageBoxButtons.OK);
			// Note that there's no explicit logic based on "what did the user click"

			var controller = ComposeWorkController(args.Length == 1 && args[0].ToUpper() == "NOUPDATE");

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(controller));
		}

		private static WorkController ComposeWorkController(bool noUpdateMode)
		{
			var webClient = new WebClient();

			IStringDownloader stringDownloader = new StringDownloader(webClient);
			// When the only argument is NOUPDATE in any letter case, noUpdateMode is true and the
			// URL stays null. GetInstructions.Download then skips the request, leaving
			// DownloadedOK false.
			var getInstructions = new GetInstructions(
				stringDownloader,
				new GetInstructionsParser())
				{
					InstructionsDownloadUrl = noUpdateMode ?
						null :
						Properties.Resources.UrlDownloadInstructions
				};

			IFileDownloader fileDownloader = new FileDownloader(webClient);

			IX500SubjectProvider x500 = new X500SubjectProvider();
			IList<IFileScreener> screeners = new List<IFileScreener>(2);
			screeners.Add(new X500NameScreener(
				Properties.Resources.X500CommonNameScreen,
				x500));
			screeners.Add(new WinVerifyTrustScreener());

			// The resource strings hold line breaks as a literal backslash-n pair, and Replace
			// turns each pair into a real newline for the message boxes.
			var fallbackParams = new FallBackProviderParams()
				{
					ExeName = Properties.Resources.FallbackExeFile,
					FallBackMsg = Properties.Resources.MsgPromptFallback1.Replace("\\n", "\n"),
					FallBackTitle = Properties.Resources.MsgCaptionFallback1,
					QuitMsg = Properties.Resources.MsgPromptFallback2.Replace("\\n", "\n"),
					QuitTitle = Properties.Resources.MsgCaptionFallback2
				};
			var fallback = new FallbackProvider(fallbackParams);
			return new WorkController(
				getInstructions,
				fileDownloaderDep: fileDownloader,
				webClientDep: webClient,
				fileScreeners: screeners,
				fallbackDep: fallback);
		}
	}
}
