/*
 * Declares a class with no members beyond an empty parameterless constructor.
 */
using Com.EltaNex.Common.FileTransfer;

namespace Com.EltaNex.Common.CalneDex.Integrity {
	public class IntegrityFTCallback {
		public IntegrityFTCallback() {
		}
	}
}
