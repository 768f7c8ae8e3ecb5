using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Com.DrareNor.Network.Win32 {
    public class WinProxyHelper {
    #region enters and constants
    /// <summary>
    /// Defines the access type of the HTTP session.
    /// </summary>
    static readonly IntPtr WINHTTP_NO_PROXY_NAME = IntPtr.Zero;

    static readonly IntPtr WINHTTP_NO_PROXY_BYPASS = IntPtr.Zero;
    
    /// <summary>
    /// Used only to open the session; the proxy itself is resolved through WinHttpGetProxyForUrl.
    /// </summary>
    const Int32 WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;                  // uses AutoDetect

    const Int32 WINHTTP_ACCESS_TYPE_NO_PROXY = 1;

    const Int32 WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;
    /// <summary>
    /// Defines the auto-detect flags for IWinHttpRequest::SetAutoProxyOptions.
    /// </summary>
    const Int32 WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;

    const Int32 WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;

    const Int32 WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x00010000;

    const Int32 WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x00020000;
    /// <summary>
    /// Defines the flags for WINHTTP_AUTOPROXY_OPTIONS.AutoDetectFlags.
    /// </summary>
    const Int32 WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;

    const Int32 WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;
    /// <summary>
    /// Defines the WinHTTP status codes.
    /// </summary>
    const Int32 ERROR_WINHTTP_AUTODETECTION_FAILED = 12180;

    const Int32 ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR = 12178;

    const Int32 ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT = 12166;

    const Int32 ERROR_WINHTTP_INCORRECT_HANDLE_TYPE = 12018;

    const Int32 ERROR_WINHTTP_INTERNAL_ERROR = 12004;

    const Int32 ERROR_WINHTTP_LOGIN_FAILURE = 12015;

    const Int32 ERROR_WINHTTP_OPERATION_CANCELLED = 12017;

    const Int32 ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT = 12167;

    const Int32 ERROR_WINHTTP_UNRECOGNIZED_SCHEME = 12006;

    const Int32 ERROR_NOT_ENOUGH_MEMORY = 8;
    #endregion
    #region public structs
    /// <summary>
    /// Contains auto-proxy options.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WINHTTP_AUTOPROXY_OPTIONS
    {
        /// <summary>
        /// The field order and sizes must match the native WINHTTP_AUTOPROXY_OPTIONS structure,
        /// because it is passed by ref.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public Int32 Flags;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 AutoDetectFlags;

        public String AutoConfigUrl;

        public IntPtr lpvReserved;

        [MarshalAs(UnmanagedType.U4)]
        public Int32 Reserved;

        public Boolean fAutoLoginIfChallenged;
    }
    /// <summary>
    /// Contains URL, auto-detect, and/or proxy information for a session 
    /// or request.
    /// </summary>
    public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
    {
        /// <summary>
        /// Depends on the setting in the Internet Options 
        /// | Connections | LAN Settings dialog box. If the Automatically detect 
        /// settings check box is checked, fAutoDetect will be TRUE.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean AutoDetect;

        /// <summary>
        /// If the Use automatic configuration script check box is checked, 
        /// lpszAutoConfigUrl will be the URL of the configuration script;
        /// otherwise, it will be NULL.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String AutoConfigUrl;

        /// <summary>
        /// If the Use a proxy server check box is checked, lpszProxy will be 
        /// the names of the proxy servers; otherwise, it will be NULL.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Proxy;

        /// <summary>
        /// lpszProxyBypass will be the Bypass List if the Bypass proxy server 
        /// for local addresses check box is checked; otherwise, it will be NULL.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String ProxyBypass;
    }

    /// <summary>
    /// Contains proxy information that is set on a handle. Used with the WINHTTP_OPTION_PROXY 
    /// option to set the access type, proxy server list, and proxy bypass list on a handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WINHTTP_PROXY_INFO
    {
        [MarshalAs(UnmanagedType.U4)]
        public Int32 AccessType;

        public String Proxy;

        public String ProxyBypass;
    }
    #endregion

    #region Methods
    [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern IntPtr WinHttpOpen(
                   String pwszUserAgent,
                   Int32 dwAccessType,
                   IntPtr pwszProxyName,
                   IntPtr pwszProxyBypass,
                   Int32 dwFlags);

    [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern Boolean WinHttpCloseHandle(IntPtr hInternet);

    [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern Boolean WinHttpGetProxyForUrl(
                IntPtr hSession,
                String lpcwszUrl,
                ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions,
            ref WINHTTP_PROXY_INFO pProxyInfo);
    /// <summary>
    /// The native strings this fills are copied into managed strings during marshalling, and their
    /// native copies are not freed here.
    /// </summary>
    [DllImport("winhttp.dll", SetLastError = true)]
    private static extern Boolean WinHttpGetIEProxyConfigForCurrentUser(
            ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pProxyConfig);
    #endregion

    #region get's current iinternetconfig, fetches proxyconfiguration for an url


    /// <summary>
    /// gets the a proxyAddress for the apllication.
    /// </summary>
    /// <param name="app">The name of the application</param>
    /// <param name="url">the url </param>
    /// <param name="forceAuto">if true the well known "WPAD" service is used to get the correct
    /// proxyAddress if the proxy is not set in the IEConfiguration</param>
    /// <returns></returns>
    public static String GetProxy (String app, String url, Boolean forceAuto)
    {
        // Returns null on every failure path, or the manual proxy when discovery fails; callers pass it on into a WebProxy.
        String proxy = null;


        IntPtr hInternet = WinHttpOpen(
                  app,
                  WINHTTP_ACCESS_TYPE_DEFAULT_PROXY,
                  WINHTTP_NO_PROXY_NAME,
                  WINHTTP_NO_PROXY_BYPASS,
                  0);

        if (hInternet == IntPtr.Zero)
        {
            Debug.WriteLine("WinHttpOpen Error: " + Marshal.GetLastWin32Error());
            return proxy;
        }

        WINHTTP_CURRENT_USER_IE_PROXY_CONFIG ieProxyConfig = new WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
        // The session handle is closed on this early return and the next one; otherwise the try
        // block below closes it.
        if (!WinHttpGetIEProxyConfigForCurrentUser(ref ieProxyConfig))
        {
            Debug.WriteLine("WinHttpGetIEProxyConfigForCurrentUser Error: " + Marshal.GetLastWin32Error());
            WinHttpCloseHandle(hInternet);
            return proxy;
        }

        // Without IE auto-detect, the IE manual proxy is returned when one is set or when
        // forceAuto is false; it may be null.
        if (!ieProxyConfig.AutoDetect && (!forceAuto || !String.IsNullOrEmpty(ieProxyConfig.Proxy)))
        {
            #region ProxyConfiguration not found and forceAutDetect if false: returns userconfig
            WinHttpCloseHandle(hInternet);
            return ieProxyConfig.Proxy; 
            #endregion
        }
        
        try
        {
            #region fetches proxy config from the Web (well known service WPAD)
            Boolean ret;

            WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions = new WINHTTP_AUTOPROXY_OPTIONS();

            WINHTTP_PROXY_INFO proxyInfo = new WINHTTP_PROXY_INFO();
#endregion
            #region forceAutoDetect == true
            // Proxy has to be set in any case
            autoProxyOptions.Flags = WINHTTP_AUTOPROXY_AUTO_DETECT;
            if (!String.IsNullOrEmpty(ieProxyConfig.AutoConfigUrl))
            {
                autoProxyOptions.Flags |= WINHTTP_AUTOPROXY_CONFIG_URL;
                autoProxyOptions.AutoConfigUrl = ieProxyConfig.AutoConfigUrl;
            }

            // Discovery uses both DHCP and DNS A-record WPAD lookups.
            autoProxyOptions.AutoDetectFlags =
                WINHTTP_AUTO_DETECT_TYPE_DHCP |
                WINHTTP_AUTO_DETECT_TYPE_DNS_A;

            // Lets WinHTTP send the logged-on user's credentials if downloading the PAC file needs
            // authentication.
            autoProxyOptions.fAutoLoginIfChallenged = true;

                // Auto-detect can block while DHCP and DNS are queried.
                ret = WinHttpGetProxyForUrl(
                                hInternet,
                                url,
                            ref autoProxyOptions,
                        ref    proxyInfo);

                if (!ret)                
                {
                    int hr = Marshal.GetLastWin32Error();
                    String err = hr.ToString();

                    switch (hr)
                    {
                        case ERROR_WINHTTP_AUTODETECTION_FAILED:
                            err = "ERROR_WINHTTP_AUTODETECTION_FAILED";
                            break;
                        case ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR:
                            err = "ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR";
                            break;
                        case ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT:
                            err = "ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT";
                            break;
                        case ERROR_WINHTTP_INCORRECT_HANDLE_TYPE:
                            err = "ERROR_WINHTTP_INCORRECT_HANDLE_TYPE";
                            break;
                        case ERROR_WINHTTP_INTERNAL_ERROR:
                            err = "ERROR_WINHTTP_INTERNAL_ERROR";
                            break;
                        case ERROR_WINHTTP_LOGIN_FAILURE:
                            err = "ERROR_WINHTTP_LOGIN_FAILURE";
                            break;
                        case ERROR_WINHTTP_OPERATION_CANCELLED:
                            err = "ERROR_WINHTTP_OPERATION_CANCELLED";
                            break;
                        case ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT:
                            err = "ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT";
                            break;
                        case ERROR_WINHTTP_UNRECOGNIZED_SCHEME:
                            err = "ERROR_WINHTTP_UNRECOGNIZED_SCHEME";
                            break;
                        case ERROR_NOT_ENOUGH_MEMORY:
                            err = "ERROR_NOT_ENOUGH_MEMORY";
                            break;
                        default:
                            break;
                    }

                    Debug.WriteLine("WinHttpGetProxyForUrl Error: " + err);
                    return ieProxyConfig.Proxy;
                }
                // May be a list or a "host:port" string without a scheme, as WinHTTP returns it.
                return proxyInfo.Proxy;
            } finally { 
            #endregion
         try { WinHttpCloseHandle(hInternet); } catch(Exception ex)
                { System.Diagnostics.Trace.WriteLine("!> WHCH: " + ex); }
         }
        } 
        #endregion
    }
}
