/*
 * Abstraction that returns the content at a URL as a string.
 */
namespace BradaNex
{
	public interface IStringDownloader
	{
		string DownloadString(string url);
	}
}
