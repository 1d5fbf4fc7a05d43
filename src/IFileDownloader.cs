/*
 * Contract for fetching DownloadTarget into LocalFile, with a timed wait, removal and a completion
 * event.
 */
using System;

namespace BradaNex
{
	public interface IFileDownloader
	{
		Uri DownloadTarget { get; set; }
		string LocalFile { get; set; }

		void Download();
		void WaitForCompletion(int msTimeout);
		void RemoveDownload();

		event EventHandler<FileDownloaderComplete> Complete;
	}
}
