using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.CalneDex
{
	/// <summary>
	/// Event arguments carrying one IRelease, set in the constructor and read through Release.
	/// </summary>
	public class ReleaseChangedArgs : System.EventArgs
	{
		private readonly IRelease release;
		public IRelease Release
		{
			get { return this.release; }
		}
		public ReleaseChangedArgs(IRelease release)
		{
			this.release = release;
		}
	}
}
