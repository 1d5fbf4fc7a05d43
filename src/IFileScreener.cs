namespace BradaNex
{
	/// <summary>
	/// Functional interface.  Do not add any other members or abstract classes with data members
	/// </summary>
	internal interface IFileScreener
	{
		/// <summary>
		/// Name shown for this screener.
		/// </summary>
		string ScreeningName { get; }
		/// <summary>
		/// Returns false when the file fails this check.
		/// </summary>
		bool IsValid(string fileName);
	}
}
