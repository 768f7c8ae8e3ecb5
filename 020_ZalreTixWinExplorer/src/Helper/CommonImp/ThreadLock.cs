/*
 * Holds one shared ThreadLock instance, created eagerly and returned by Get.
 */
namespace ZalreTixWinExplorer.Helper.CommonImp
{
	public class ThreadLock 
	{
		private static readonly ThreadLock instance = new ThreadLock();
		public static ThreadLock Get()
		{
			return instance;
		}
	}
}
