using System.IO;
namespace Com.EltaNex.Common.XDelta
{
	/**
	 * A place to write the stream of patch commands.
	 */
	interface IDiffWriter
	{
		/**
		 * The result stream begins with bytes appended in the order returned
		 * by AddData.
		 * 
		 * @param b byte
		 */
		void AddData( byte b);

		/// <summary>
		///	The result stream begins with bytes appended in the order returned
		///	by AddData.
		/// </summary>
		/// <param name="b">
		///	byte
		/// </param>
		/// <param name="offset">
		///	the first byte in the buffer to write
		/// </param>
		/// <param name="length">
		///	the number of bytes in the buffer to write
		/// </param>
		void AddData(byte[] b, int offset, int length);

		/// <summary>
		///	The result stream begins with bytes appended in the order returned
		///	by AddData.
		/// </summary>
		/// <param name="s">
		///	the stream from which to read the data to add
		/// </param>
		void AddData(Stream s);

		/// <summary>
		///	Appends a copy section to the output stream.
		/// </summary>
		/// <param name="offset">
		///	offset in the source stream from which to copy
		/// </param>
		/// <param name="length">
		///	length of data to copy
		/// </param>
		void AddCopy(int offset, int length);

		/// <summary>
		/// Flushes the data to the underlying stream, but doesn't close it.
		/// </summary>
		void Flush();

		/// <summary>
		/// Finalized the stream. No more data should be written after this method
		/// has been called. Also closes the underlying stream.
		/// </summary>
		void Close();
	}
}
