namespace DrareNor.Search.Lucene
{
	/// <summary>
	/// Helper class to use in lock statements
	/// </summary>
	internal static class Lockers
	{
		/// <summary>
		/// One lock object for the whole process, shared by every indexer, whatever directory it
		/// uses.
		/// </summary>
		public static readonly object Locker = new object();
	}
}
