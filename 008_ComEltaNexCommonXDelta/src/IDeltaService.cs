using System.IO;
namespace Com.EltaNex.Common.XDelta
{
	/// <summary>
	/// The interface to a delta service, i.e. a service that has the ability to
	/// compute a delta for binary files and/or that has the ability to patch a
	/// file with a delta.
	/// </summary>
	public interface IDeltaService
	{
		/// <summary>
		///	Compute a delta between a source stream and a target stream.  The
		///	source stream is read using random access and the target stream is
		///	read sequentially.
		/// </summary>
		/// <param name="sourceStream">
		///	the source stream
		/// </param>
		/// <param name="targetStream">
		///	the target stream
		/// </param>
		/// <param name="output">
		///	a place to deliver the output patch stream
		/// </param>
		/// <exception cref="IOException">
		///	if an IO error occurs
		/// </exception>
		///	
		void ComputeDelta(Stream sourceStream, Stream targetStream,
				  Stream output);

		/// <summary>
		///	Apply a patch to a source stream to yield a target stream.  Both the
		///	source and target streams are read sequentially.  This allows
		///	patches to be applied across a network.
		/// </summary>
		/// <param name="sourceStream">
		///	the source stream
		/// </param>
		/// <param name="patchStream">
		///	the patch stream
		/// </param>
		/// <param name="outputStream">
		///	a place to deliver the target stream
		/// </param>
		/// <exception cref="IOException">
		///	if an IO error occurs
		/// </exception>
		/// <exception cref="BadPatchException">
		///	if the patch is corrupt or doesn't apply properly
		/// </exception>
		///	
		void Patch(Stream sourceStream, Stream patchStream,
			   Stream outputStream);

		/// <summary>
		///	Determine the size of the target stream that would be produced if a
		///	given patch stream were applied.
		/// </summary>
		/// <param name="patchStream">
		///	the patch stream
		/// </param>
		/// <returns>
		///	the size of the target stream
		/// </returns>
		/// <exception cref="IOException">
		///	if an IO error occurs
		/// </exception>
		/// <exception cref="BadPatchException">
		///	if the patch is corrupt
		/// </exception>
		///	
		long GetResultSizeFromPatch(Stream patchStream);
	}
}
