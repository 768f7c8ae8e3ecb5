/*
 * Firewall manager that always lets traffic through, never asks for a retry, and whose UnBlock
 * does nothing.
 */
namespace ZalreTix.Server
{
	internal class EmptyFireWallManager:FireWallManager
	{
		public override bool RetryLater
		{
			get { return false; }
		}

		public override bool PassThrough
		{
			get { return true; }
		}

		public override bool IsUnBlocked
		{
			get { return true; }
		}

		public override void UnBlock(object state)
		{
		}
	}
}
