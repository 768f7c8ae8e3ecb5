using System;
using System.Windows.Forms;

namespace Com.EltaNex.Common.SystemEventManagement
{
	/// <summary>
	/// Power event raised by the virtual space to its PowerChanged subscribers.
	/// </summary>
	public enum PowerEventMode
	{
		StatusChange,
		Resume,
		Suspend
	}

	public enum SessionEndReason
	{
		Logoff,
		SystemShutdown
	}

	/// <summary>
	/// Power line and battery state when a power event was raised.
	/// </summary>
	[Serializable]
	public class SystemPowerStatus
	{
		public PowerLineStatus PowerLineStatus;
		public BatteryChargeStatus BatteryChargeStatus;
		public float BatteryLifePercent;
		public int BatteryLifeRemaining;
	}

	public static class BatteryChecker
	{
		public static SystemPowerStatus GetSystemPowerStatus()
		{
			PowerStatus ps = SystemInformation.PowerStatus;
			SystemPowerStatus sps = new SystemPowerStatus();
			sps.PowerLineStatus = ps.PowerLineStatus;
			sps.BatteryChargeStatus = ps.BatteryChargeStatus;
			sps.BatteryLifePercent = ps.BatteryLifePercent;
			sps.BatteryLifeRemaining = ps.BatteryLifeRemaining;
			return sps;
		}
	}
}
