namespace Com.EltaNex.Common.XDelta
{
	/// <summary>
	/// Gives the delta engine shared by the whole process.
	/// </summary>
	public static class DeltaServiceSingleton
	{
		private static readonly IDeltaService s_instance = new DeltaService();

		public static IDeltaService Get()
		{
			return s_instance;
		}
	}
}
