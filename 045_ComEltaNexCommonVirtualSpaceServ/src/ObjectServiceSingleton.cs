/*
 * Shares one ObjectManager as IObjectService; Init hands it an assembly and returns it, Get
 * returns it unchanged.
 */
using System.Reflection;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	public sealed class ObjectServiceSingleton
	{
		private static readonly IObjectService m_instance = new ObjectManager();
		
		public static IObjectService Init(Assembly call)
		{
			m_instance.Init(call);
			return m_instance;
		}
		
		public static IObjectService Get()
		{
			return m_instance;
		}
	}
}
