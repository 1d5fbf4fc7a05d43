/*
 * Fetches an instruction document as a string through the injected downloader and passes it to the
 * injected parser. DownloadedOK and DownloadPath expose the parsed Uri. Download clears both
 * first, so an empty URL, a WebException or a failed parse leaves them false and null.
 */
using System;
using System.Net;

namespace BradaNex
{
	public class GetInstructions
	{
		public string InstructionsDownloadUrl { get; set; }
		public bool DownloadedOK { get; private set; }
		public Uri DownloadPath {get; private set; }

		private readonly IStringDownloader _webClientDep;
		private readonly IGetInstructionsParser _parserDep;

		public GetInstructions(
			IStringDownloader webClientDep,
			IGetInstructionsParser parserDep)
		{
			_webClientDep = webClientDep;
			_parserDep = parserDep;
		}

		public void Download()
		{
			DownloadedOK = false;
			DownloadPath = null;

			if (!string.IsNullOrEmpty(InstructionsDownloadUrl))
				performDownload();
		}

		private void performDownload()
		{
			var resultString = string.Empty;
			WebException downloadException = null;

			try
			{
				resultString = _webClientDep.DownloadString(InstructionsDownloadUrl);
			}
			catch (WebException ex)
			{
				downloadException = ex;
			}

			// Only WebException is caught; other exception types propagate to the caller of
			// Download.
			if (downloadException == null)
			{
				_parserDep.Parse(resultString);

				if (_parserDep.ParsedOK)
				{
					DownloadedOK = true;
					DownloadPath = _parserDep.ParsedResult;
				}
			}
		}
	}
}
