/*
 * Asks WinHTTP which proxy to use for a URL; ProxyHelper calls it for its "auto" setting. GetProxy
 * opens a WinHTTP session and reads the current user's Internet Explorer proxy settings. It then
 * returns the manual proxy from those settings or runs automatic discovery through
 * WinHttpGetProxyForUrl. The session handle is closed on every return path after it opens. The
 * nested structs and constants follow the winhttp.dll declarations, so the P/Invoke calls marshal
 * as the native functions expect.
 */
namespace Com.DrareNor.Network.Win32 {
  using System;
  using System.Runtime.InteropServices;
  using System.Diagnostics;
  using Com.EltaNex.Common.Configuration;
  using Com.DrareNor.Network.Utils;

  /// <summary>
  /// http://www.lartc.org/howto/lartc.cookbook.explicit-proxy.html
  /// http://h21007.www2.hp.com/dspp/tech/tech_TechSoftwareDetailPage_IDX/1,1703,2941,00.html
  /// http://howto.livejournal.com/652429.html
  /// http://sourceforge.net/apps/mediawiki/privoxy/index.php?title=Longhaul_intranet_access
  /// http://sourceforge.net/apps/mediawiki/hotsocks5/index.php?title=Proxy_Setup_Guide
  /// </summary>
  public class WinProxyHelper {
     #region winhttp.dll

     /// <summary>
     /// Passed as null pointers for the proxy name and bypass list, which the default-proxy access
     /// type does not use.
     /// </summary>
     private static readonly IntPtr WINHTTP_NO_PROXY_NAME     = IntPtr.Zero;
     private static readonly IntPtr WINHTTP_NO_PROXY_BYPASS   = IntPtr.Zero;

     /// <summary>
     /// Sequential Unicode layout, so AutoConfigUrl marshals as a wide-string pointer in the field
     /// order the native call reads.
     /// </summary>
     [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
     public struct WINHTTP_AUTOPROXY_OPTIONS {
        [MarshalAs (UnmanagedType.U4)]
        public Int32 Flags;
        [MarshalAs (UnmanagedType.U4)]
        public Int32 AutoDetectFlags;
        public string AutoConfigUrl;
        public IntPtr lpvReserved;
        [MarshalAs (UnmanagedType.U4)]
        public Int32 Reserved;
        public bool fAutoLoginIfChallenged;
     }

     /// <summary>
     /// SetLastError lets GetProxy read the failure code with Marshal.GetLastWin32Error right after
     /// the call.
     /// </summary>
     [DllImport ("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
     public static extern IntPtr WinHttpOpen (
        string pwszUserAgent,
        int dwAccessType,
        IntPtr pwszProxyName,
        IntPtr pwszProxyBypass,
        int dwFlags
     );

     [DllImport ("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
     public static extern bool WinHttpCloseHandle (IntPtr hInternet);

     /// <summary>
     /// Makes the session use WinHTTP's stored proxy settings; the per-URL lookup is done
     /// separately by WinHttpGetProxyForUrl.
     /// </summary>
     private const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;
     /// <summary>
     /// Detection runs WPAD discovery over DHCP and DNS; a configured AutoConfigUrl from the user
     /// settings is passed on too.
     /// </summary>
     private const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
     /// <summary>
     /// Added to the flags only when the user settings carry an AutoConfigUrl.
     /// </summary>
     private const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;
     private const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
     private const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

     // http://technet.microsoft.com/en-us/library/cc431028.aspx
     private const int ERROR_WINHTTP_AUTODETECTION_FAILED = 12180;
     /// <summary>
     /// These error codes are matched in GetProxy only to log a readable name; any other code is
     /// logged as its number.
     /// </summary>
     private const int ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR = 12178;
     private const int ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT = 12166;
     private const int ERROR_WINHTTP_INCORRECT_HANDLE_TYPE = 12018;
     private const int ERROR_WINHTTP_INTERNAL_ERROR = 12004;
     private const int ERROR_WINHTTP_LOGIN_FAILURE = 12015;
     private const int ERROR_WINHTTP_OPERATION_CANCELLED = 12017;
     private const int ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT = 12167;
     private const int ERROR_WINHTTP_UNRECOGNIZED_SCHEME = 12006;
     private const int ERROR_NOT_ENOUGH_MEMORY = 8;

     [DllImport ("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
     public static extern bool WinHttpGetProxyForUrl (
        IntPtr hSession,
        string lpcwszUrl,
        ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions,
        ref WINHTTP_PROXY_INFO pProxyInfo
     );

     /* proxy info */
     [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
     public struct WINHTTP_PROXY_INFO {
        [MarshalAs (UnmanagedType.U4)]
        public int AccessType;
        public string Proxy;
        public string ProxyBypass;
     }

     /* IE proxy configuration */
     public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG {
        /// <summary>
        /// Filled by WinHttpGetIEProxyConfigForCurrentUser. Each string field comes back from a
        /// wide-string pointer and is null when that pointer is null.
        /// </summary>
        [MarshalAs (UnmanagedType.Bool)]
        public bool AutoDetect;
        [MarshalAs (UnmanagedType.LPWStr)]
        public string AutoConfigUrl;
        [MarshalAs (UnmanagedType.LPWStr)]
        public string Proxy;
        [MarshalAs (UnmanagedType.LPWStr)]
        public string ProxyBypass;
     }

     [DllImport ("winhttp.dll", SetLastError = true)]
     static extern bool WinHttpGetIEProxyConfigForCurrentUser (ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pProxyConfig);

     #endregion
     /// <summary>
     /// Returns the proxy string in WinHTTP form, the user's manual proxy when discovery fails, or
     /// null when any other step fails.
     /// </summary>
     public static string GetProxy (string app, string url, bool forceAuto) {
        string proxy = null;
        // The session is needed only by WinHttpGetProxyForUrl; reading the user settings does not
        // use it, but the handle is closed on those early returns too.
        IntPtr hHttpSession = WinHttpOpen (app, WINHTTP_ACCESS_TYPE_DEFAULT_PROXY, WINHTTP_NO_PROXY_NAME, WINHTTP_NO_PROXY_BYPASS, 0);
        if (hHttpSession == IntPtr.Zero) {
           Debug.WriteLine ("WinHttpOpen Error: " + Marshal.GetLastWin32Error ());
           return proxy;
        }
        bool result;
        WINHTTP_CURRENT_USER_IE_PROXY_CONFIG userConfig;
        userConfig = new WINHTTP_CURRENT_USER_IE_PROXY_CONFIG ();
        result = WinHttpGetIEProxyConfigForCurrentUser (ref userConfig);
        if (!result) {
           Debug.WriteLine ("WinHttpGetIEProxyConfigForCurrentUser Error: " + Marshal.GetLastWin32Error ());
           WinHttpCloseHandle (hHttpSession);
           return proxy;
        }
        // Discovery runs when automatic detection is on, or when there is no manual proxy and
        // forceAuto is set. Otherwise the manual proxy, possibly null, is returned. E.g.
        // AutoDetect off, Proxy "host:8080" and forceAuto true returns "host:8080". AutoDetect
        // off, Proxy empty and forceAuto true runs discovery.
        if (!userConfig.AutoDetect && !(string.IsNullOrEmpty (userConfig.Proxy) && forceAuto)) {
           WinHttpCloseHandle (hHttpSession);
           return userConfig.Proxy; //reuse current user proxy
        }
        try {
           WINHTTP_AUTOPROXY_OPTIONS options;
           options = new WINHTTP_AUTOPROXY_OPTIONS ();
           WINHTTP_PROXY_INFO proxyInfo;
           proxyInfo = new WINHTTP_PROXY_INFO ();
           // Auto-detection is always requested, and the config-URL flag is added so a configured
           // script is tried as well.
           options.Flags = WINHTTP_AUTOPROXY_AUTO_DETECT;
           if (!string.IsNullOrEmpty (userConfig.AutoConfigUrl)) {
              options.Flags |= WINHTTP_AUTOPROXY_CONFIG_URL;
              options.AutoConfigUrl = userConfig.AutoConfigUrl;
           }
           options.AutoDetectFlags = WINHTTP_AUTO_DETECT_TYPE_DHCP | WINHTTP_AUTO_DETECT_TYPE_DNS_A;
           // Lets WinHTTP send the logged-on user's credentials if the server holding the script
           // challenges.
           options.fAutoLoginIfChallenged = true;
           result = WinHttpGetProxyForUrl (hHttpSession, url, ref options, ref proxyInfo);
           if (!result) {
              // Read at once after the failed call so no other P/Invoke can overwrite the last
              // error.
              int errorCode = Marshal.GetLastWin32Error ();
              string msg = errorCode.ToString ();
              switch (errorCode) {
              case ERROR_WINHTTP_AUTODETECTION_FAILED:
                 msg = "ERROR_WINHTTP_AUTODETECTION_FAILED"; break;
              case ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR:
                 msg = "ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR"; break;
              case ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT:
                 msg = "ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT"; break;
              case ERROR_WINHTTP_INCORRECT_HANDLE_TYPE:
                 msg = "ERROR_WINHTTP_INCORRECT_HANDLE_TYPE"; break;
              case ERROR_WINHTTP_INTERNAL_ERROR:
                 msg = "ERROR_WINHTTP_INTERNAL_ERROR"; break;
              case ERROR_WINHTTP_LOGIN_FAILURE:
                 msg = "ERROR_WINHTTP_LOGIN_FAILURE"; break;
              case ERROR_WINHTTP_OPERATION_CANCELLED:
                 msg = "ERROR_WINHTTP_OPERATION_CANCELLED"; break;
              case ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT:
                 msg = "ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT"; break;
              case ERROR_WINHTTP_UNRECOGNIZED_SCHEME:
                 msg = "ERROR_WINHTTP_UNRECOGNIZED_SCHEME"; break;
              case ERROR_NOT_ENOUGH_MEMORY:
                 msg = "ERROR_NOT_ENOUGH_MEMORY"; break;
              }
              Debug.WriteLine ("WinHttpGetProxyForUrl Error: " + msg);
              // When discovery fails the manual proxy is returned instead, and it may itself be
              // null.
              return userConfig.Proxy;
           }
           // On success the proxy string is returned as WinHTTP formats it.
           return proxyInfo.Proxy;
        } finally {
           // The finally covers both the success and the failure return. A throw from the close is
           // only traced, so it cannot replace the value being returned.
           try {
              WinHttpCloseHandle (hHttpSession);
           } catch (Exception ex) { Trace.WriteLine ("!> WHCH: " + ex); }
        }
     }
  }
}
