using System;
using System.Runtime.InteropServices;

namespace UpdaterInterfaces
{
	/// <summary>
	/// The shell-link COM declarations the shortcut actions use to mark a link "run as administrator".
	/// </summary>
	public static class WindowsAPI
	{
		public static Guid CLSID_ShellLink = new Guid("00021401-0000-0000-C000-000000000046");
		public static Guid IID_IShellLinkDataList = new Guid("45e2b4ae-b1c3-11d0-b92f-00a0c90312e1");

		[Flags]
		public enum SLDF_FLAGS : uint
		{
			SLDF_DEFAULT = 0x00000000,
			/// <summary>
			/// SetFlags replaces every flag, so this bit must be OR-ed into the value GetFlags
			/// returns.
			/// </summary>
			SLDF_RUNAS_USER = 0x00002000
		}

		[DllImport("ole32.dll")]
		public static extern int CoCreateInstance(ref Guid rclsid, IntPtr pUnkOuter, uint dwClsContext, ref Guid riid, out IntPtr ppv);

		/// <summary>
		/// The methods keep the interface's vtable order and return their HRESULT unchanged, so
		/// callers check the int.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("45e2b4ae-b1c3-11d0-b92f-00a0c90312e1")]
		public interface IShellLinkDataList
		{
			[PreserveSig] int AddDataBlock(IntPtr pDataBlock);
			[PreserveSig] int CopyDataBlock(uint dwSig, out IntPtr ppDataBlock);
			[PreserveSig] int RemoveDataBlock(uint dwSig);
			[PreserveSig] int GetFlags(out uint pdwFlags);
			[PreserveSig] int SetFlags(uint dwFlags);
		}
	}
}
