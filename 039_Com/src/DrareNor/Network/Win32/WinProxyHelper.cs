/*
 * Finds the proxy that Windows would use for a given URL by calling WinHTTP through P/Invoke.
 * GetProxy opens a WinHTTP session and reads the current user's Internet Explorer proxy settings.
 * It then either returns the manual proxy from those settings or runs WPAD/PAC discovery with
 * WinHttpGetProxyForUrl. Every path that got a session handle closes it before returning. The
 * structs mirror the native WinHTTP structures field by field, so their field order must not
 * change.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace Com.DrareNor.Network.Win32
{
    public class WinProxyHelper
    {
        //http://msdn.microsoft.com/en-us/library/aa384098(VS.85).aspx
        //http://msdn2.microsoft.com/en-us/library/microsoft.win32.registrykey.aspx


        #region WinHttp extern

        const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;
        const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
        const int WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;

        /// <summary>
        /// Bit flags for WINHTTP_AUTOPROXY_OPTIONS.Flags; GetProxy always sets AUTO_DETECT and ORs
        /// in CONFIG_URL when a PAC URL is configured.
        /// </summary>
        const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
        const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;

        const int WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x00010000;
        const int WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x00020000;

        /// <summary>
        /// Bit flags for AutoDetectFlags; GetProxy ORs both, so discovery tries DHCP and DNS.
        /// </summary>
        const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
        const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

        /// <summary>
        /// Failure codes of WinHttpGetProxyForUrl; they are used only to turn the failure into a
        /// readable name for the debug log.
        /// </summary>
        const int ERROR_WINHTTP_AUTODETECTION_FAILED = 12180;
        const int ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR = 12178;
        const int ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT = 12166;
        const int ERROR_WINHTTP_INCORRECT_HANDLE_TYPE = 12018;
        const int ERROR_WINHTTP_INTERNAL_ERROR = 12004;
        const int ERROR_WINHTTP_LOGIN_FAILURE = 12015;
        const int ERROR_WINHTTP_OPERATION_CANCELLED = 12017;
        const int ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT = 12167;
        const int ERROR_WINHTTP_UNRECOGNIZED_SCHEME = 12006;
        const int ERROR_NOT_ENOUGH_MEMORY = 8;

        /// <summary>
        /// Zero pointers passed to WinHttpOpen, so the session is given no explicit proxy name or
        /// bypass list.
        /// </summary>
        private static readonly IntPtr WINHTTP_NO_PROXY_NAME = IntPtr.Zero;
        private static readonly IntPtr WINHTTP_NO_PROXY_BYPASS = IntPtr.Zero;
        
        /// <summary>
        /// Returns a session handle, or IntPtr.Zero on failure; SetLastError lets
        /// Marshal.GetLastWin32Error read the cause afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winhttp.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr WinHttpOpen(string pwszUserAgent, int dwAccessType, IntPtr pwszProxyName, IntPtr pwszProxyBypass, int dwFlags);

        [System.Runtime.InteropServices.DllImport("winhttp.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool WinHttpCloseHandle(IntPtr hInternet);

        /// <summary>
        /// On success, fills pProxyInfo with the proxy chosen for lpcwszUrl; on failure returns
        /// false and leaves the error code for GetLastWin32Error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winhttp.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool WinHttpGetProxyForUrl(IntPtr hSession, string lpcwszUrl, ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, ref WINHTTP_PROXY_INFO pProxyInfo);

        /// <summary>
        /// No CharSet is set here because each string field of the struct carries its own LPWStr
        /// marshaling.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winhttp.dll", SetLastError = true)]
        private static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pProxyConfig);

        /// <summary>
        /// Sequential layout with Unicode strings, so the fields map in order onto the native
        /// options structure.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct WINHTTP_AUTOPROXY_OPTIONS
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public Int32 Flags;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public Int32 AutoDetectFlags;

            public string AutoConfigUrl;

            public IntPtr lpvReserved;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public Int32 Reserved;

            /// <summary>
            /// A bool field marshals as a 4-byte Win32 BOOL by default, which matches the native
            /// field.
            /// </summary>
            public bool fAutoLoginIfChallenged;
        }
      
        /// <summary>
        /// No StructLayout attribute, but C# structs are sequential by default, so the field order
        /// still matches the native structure.
        /// </summary>
        public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
            public bool AutoDetect;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string AutoConfigUrl;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string Proxy;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string ProxyBypass;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct WINHTTP_PROXY_INFO
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
            public Int32 AccessType;

            /// <summary>
            /// On success this is the value GetProxy returns; it can be null when discovery finds a
            /// direct connection.
            /// </summary>
            public string Proxy;

   
            public string ProxyBypass;
        }

        #endregion

        /// <summary>
        /// Returns the proxy string to use for url, the user's manual proxy when discovery fails, or
        /// null when another WinHTTP call fails.
        /// </summary>
        public static string GetProxy(string app, string url, bool forceAuto)
        {
            // Stays null, so every early failure before discovery returns null.
            string proxyUri = null;
            IntPtr hSession = WinHttpOpen(
                app,
                WINHTTP_ACCESS_TYPE_DEFAULT_PROXY,
                WINHTTP_NO_PROXY_NAME,
                WINHTTP_NO_PROXY_BYPASS, 0);

            if (hSession == IntPtr.Zero)
            {
                System.Diagnostics.Debug.WriteLine("WinHttpOpen Error: " + Marshal.GetLastWin32Error());
                return proxyUri;
            }

            WINHTTP_CURRENT_USER_IE_PROXY_CONFIG ieProxy = new WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
            // The struct is passed by ref so the native call can fill in all four fields.
            if (!WinHttpGetIEProxyConfigForCurrentUser(ref ieProxy))
            {
                System.Diagnostics.Debug.WriteLine("WinHttpGetIEProxyConfigForCurrentUser Error: " + Marshal.GetLastWin32Error());
                WinHttpCloseHandle(hSession);
                return proxyUri;
            }

            // The manual proxy is returned unless auto-detect is on, or the manual proxy is empty
            // and forceAuto is true. For example, AutoDetect=false, Proxy="host:8080" returns
            // "host:8080". AutoDetect=false, Proxy empty and forceAuto=false returns the empty or
            // null value. AutoDetect=false, Proxy empty and forceAuto=true falls through to
            // discovery.
            if (!ieProxy.AutoDetect && !(string.IsNullOrEmpty(ieProxy.Proxy) && forceAuto))
            {
                // This return is outside the try/finally, so the handle must be closed here by
                // hand.
                WinHttpCloseHandle(hSession);
                return ieProxy.Proxy;
            }
            else
            {
                try
                {
                    bool bRet;

                    WINHTTP_AUTOPROXY_OPTIONS proxyOptions = new WINHTTP_AUTOPROXY_OPTIONS();
                    WINHTTP_PROXY_INFO proxyInfo = new WINHTTP_PROXY_INFO();

                    // Auto-detection is always requested, and a configured PAC URL is added on top
                    // of it.
                    proxyOptions.Flags = WINHTTP_AUTOPROXY_AUTO_DETECT;
                    if (!string.IsNullOrEmpty(ieProxy.AutoConfigUrl))
                    {
                        proxyOptions.Flags |= WINHTTP_AUTOPROXY_CONFIG_URL;
                        proxyOptions.AutoConfigUrl = ieProxy.AutoConfigUrl;
                    }
                    proxyOptions.AutoDetectFlags = WINHTTP_AUTO_DETECT_TYPE_DNS_A | WINHTTP_AUTO_DETECT_TYPE_DHCP;  
                    // Lets WinHTTP send the user's logon credentials if the server hosting the PAC
                    // file asks for authentication.
                    proxyOptions.fAutoLoginIfChallenged = true;

                    // Can block while discovery and script download run, because the session was
                    // opened without async flags.
                    bRet = WinHttpGetProxyForUrl(
                        hSession,
                        url,
                        ref proxyOptions,
                        ref proxyInfo);

                    if (!bRet)
                    {

                        // Read right after the failed call, before any other P/Invoke can
                        // overwrite the last error.
                        int uError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

                        string sError = uError.ToString();
                        // Codes not listed keep their decimal text from the line above.
                        switch (uError)
                        {
                            case ERROR_WINHTTP_AUTODETECTION_FAILED:
                                sError = "ERROR_WINHTTP_AUTODETECTION_FAILED"; break;

                            case ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR:
                                sError = "ERROR_WINHTTP_AUTO_PROXY_SERVICE_ERROR"; break;

                            case ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT:
                                sError = "ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT"; break;

                            case ERROR_WINHTTP_INCORRECT_HANDLE_TYPE:
                                sError = "ERROR_WINHTTP_INCORRECT_HANDLE_TYPE"; break;

                            case ERROR_WINHTTP_INTERNAL_ERROR:
                                sError = "ERROR_WINHTTP_INTERNAL_ERROR"; break;

                            case ERROR_WINHTTP_LOGIN_FAILURE:
                                sError = "ERROR_WINHTTP_LOGIN_FAILURE"; break;

                            case ERROR_WINHTTP_OPERATION_CANCELLED:
                                sError = "ERROR_WINHTTP_OPERATION_CANCELLED"; break;

                            case ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT:
                                sError = "ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT"; break;

                            case ERROR_WINHTTP_UNRECOGNIZED_SCHEME:
                                sError = "ERROR_WINHTTP_UNRECOGNIZED_SCHEME"; break;

                            case ERROR_NOT_ENOUGH_MEMORY:
                                sError = "ERROR_NOT_ENOUGH_MEMORY"; break;
                        }

                        System.Diagnostics.Debug.WriteLine("WinHttpGetProxyForUrl Error: " + sError);
                        // When discovery fails, the user's manual proxy is returned, which may
                        // itself be null or empty.
                        return ieProxy.Proxy;
                    }

                    return proxyInfo.Proxy;
                }
                finally
                {
                    // Runs for both returns inside the try. The close call is wrapped so that an
                    // exception here is traced instead of replacing the return value.
                    try { WinHttpCloseHandle(hSession); }
                    catch(Exception e) { System.Diagnostics.Trace.WriteLine("!> WHCH: " + e); }
                }
            }
        }
    }
}
