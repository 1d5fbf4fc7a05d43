/*
 * Contract that yields an X.500 subject for the file set in FileName.
 */
namespace BradaNex
{
	public interface IX500SubjectProvider
	{
		string FileName { get; set; }
		string X500Subject { get; }
	}
}
