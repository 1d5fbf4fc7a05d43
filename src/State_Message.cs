namespace BradaNex
{
	/// <summary>
	/// Supplies messages for the work flow's state transitions
	/// </summary>
	internal enum State_Message
	{
		InfoRetrieval,
		InfoRetrieved,
		InfoRetrievalFailure,
		DownloadProgress,
		DownloadSuccess,
		DownloadFailure,
		IdentityFailure,
		LaunchFailure,
		LaunchedSetup,
		ExceptionEncountered,
		FallbackFailure
	}
}
