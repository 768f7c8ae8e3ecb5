/*
 * Resolves the HTTP proxy the application uses and sends web requests through it. The custom
 * "Proxy" config value can be empty or "none", "auto", or an address. It is turned into an
 * IWebProxy, with any saved credentials, and cached in a static field until ResetProxyState or
 * Init clears it. Init also installs that proxy as WebRequest.DefaultWebProxy. The request helpers
 * build an HttpWebRequest and attach the cached proxy and an optional byte range or POST body. On
 * a 407 reply they get proxy credentials and retry. All state is static and shared by every
 * caller.
 */
namespace Com.DrareNor.Network.Utils {
  using System.Net;
  using System.Windows.Forms;
  using System;
  using System.IO;
  using System.Security.Permissions;
  using System.Diagnostics;
  using Com.EltaNex.Common.Localization;
  using Com.DrareNor.Network.Utils;
  using Com.DrareNor.Network.Win32;
  using Com.DrareNor.Configuration;
  using Com.DrareNor.Configuration.UI;
  using Com.EltaNex.Common.Configuration;
  using Windows;

  /// <summary>
  /// Manage Proxy for Windows Network
  /// </summary>
  public class ProxyHelper:Object {
     /// <summary>
     /// Captured once when the type initializes, before Init can replace
     /// WebRequest.DefaultWebProxy. So the "none" setting gets the system proxy as it stood at
     /// startup, not one that Init installed later.
     /// </summary>
     public static IWebProxy DefaultWebProxy = System.Net.WebRequest.DefaultWebProxy;

     private static readonly Uri    _proxyTestUri = new Uri ("http://meetingpoint.example");
     private static string          _applicationName = "ZalreTix";


     /// <summary>
     /// Cache read by every static method here; null means the config value is read again on next
     /// use.
     /// </summary>
     private static IWebProxy       _currentProxy = null;

     /// <summary>
     /// Non-null only while a credential dialog is open, so it also serves as a flag that another
     /// call is already asking the user.
     /// </summary>
     private static CredentialDialogBox pwdBox;

     /// <summary>
     /// Initializer
     /// Called at application strat
     /// </summary>
    public static void Init () {
       //pre-saved proxy configuration
       _currentProxy = null;
       IWebProxy proxy = GetProxyFromConfig (_proxyTestUri);
       if (proxy != null) WebRequest.DefaultWebProxy = proxy;
    }


        public static string ApplicationName {
            get { return _applicationName; }
            set {
                if (!String.IsNullOrEmpty (value))
                    _applicationName = value;
            }
        }

        /// <summary>
        /// Determines whether the default proxy is used on this system.
        /// </summary>
        /// <returns>True if using proxy to retrieve remote HTML
        /// files; otherwise, False.</returns>
        public static bool UseProxy
        {
            get {
                if (_currentProxy == null)
                    _currentProxy = GetProxyFromConfig (_proxyTestUri);
                // GetProxy returns the destination itself when the proxy is bypassed for it, so a
                // different URI means requests really go through a proxy.
                return _currentProxy != null && _currentProxy.GetProxy (_proxyTestUri) != _proxyTestUri;
            }
        }

        public static IWebProxy GetProxyFromConfig (Uri uri) {
            // Once the cache is set, the uri argument is ignored and later calls with other URIs
            // get the same proxy.
            if (_currentProxy != null) return _currentProxy;

            string proxy = AppConfigManager.GetCustomValue ("Proxy");
            try {
                if (String.IsNullOrEmpty (proxy) || String.Compare (proxy, "none", true) == 0) {
                    // reuse default
                    _currentProxy = DefaultWebProxy;
                    return _currentProxy;
                }
                // For "auto", the WinHTTP lookup result replaces the setting; any other value is
                // taken as an address for WebProxy.
                if (String.Compare (proxy, "auto", true) == 0)
                    proxy = WinProxyHelper.GetProxy (_applicationName, uri.ToString (), true);
                _currentProxy = new WebProxy (proxy);
                ICredentials creds = GetSavedCredentials (_currentProxy, uri);
                if (creds != null)
                    _currentProxy.Credentials = creds;
            } catch (Exception ex) {
                // If the WebProxy constructor throws, the cache stays null and null is returned,
                // so the next call reads the config again. A failure after that point keeps the
                // new proxy without saved credentials.
                Trace.WriteLine (String.Concat ("!> Invalid Proxy (", proxy, "): ", ex));
            }
            return _currentProxy;
        }

        public static string GetProxyConfiguration () {
            string proxy = AppConfigManager.GetCustomValue ("Proxy");
            return String.IsNullOrEmpty (proxy) ? "none" : proxy;
        }

        public static void ResetProxyState () {
            _currentProxy = null;
        }

     public static void SetProxyConfiguration (string proxyAddress) {
        if (String.IsNullOrEmpty (proxyAddress))
           proxyAddress = "none";
        string pxa = AppConfigManager.GetCustomValue ("Proxy");
        if (String.IsNullOrEmpty (pxa))
           pxa = "none";
        if (String.Compare (pxa, proxyAddress, true) == 0) return; // unchanged
        IWebProxy proxy;
        if (String.Compare (proxyAddress, "none", true) == 0) {
           AppConfigManager.SetCustomValue ("Proxy", "none");
           Init ();
        } else if (String.Compare (proxyAddress, "auto", true) == 0) {
           AppConfigManager.SetCustomValue ("Proxy", "auto");
           Init ();
        } else {
           try {
              Uri proxyUri = new Uri (proxyAddress);
              if (String.Compare (pxa, proxyUri.ToString (), true) == 0) return;
              proxy = new WebProxy (proxyUri);
              _currentProxy = proxy;
              AppConfigManager.SetCustomValue ("Proxy", proxyUri.ToString ());
              // Init clears the cache and rebuilds it from the value just stored. So the proxy
              // assigned two lines above is replaced by the one read back from config.
              Init ();
           } catch (Exception ex) {
              Trace.WriteLine ("!> Invalid Proxy: " + ex);
           }
        }
     }

     /// <summary>
     /// Get Content from request
     /// Retry with proxy auth
     /// </summary>
     public static WebResponse GetContentFromRequest (HttpWebRequest req, byte[] postedData) {
        IWebProxy proxy = GetProxyFromConfig (req.RequestUri);
        return InternalGetContentFromReq (req, proxy, postedData, null);
     }

     /// <summary>
     /// Get Html Source from a web server
     /// </summary>
     /// <param name="url">Absolute URL</param>
     /// <returns>Web response of the server</returns>
     public static WebResponse GetContentFromUrl (string url, ICredentials reqCreds) {
        // Create objects
        HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create (url);
        if (reqCreds != null) req.Credentials = reqCreds;
        IWebProxy proxy = GetProxyFromConfig (req.RequestUri);
        return InternalGetContentFromReq (req, proxy, null, null);
     }

     public static WebResponse GetContentFromUrl (string url, ICredentials reqCreds, Range range) {
        // Create objects
        HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create (url);
        if (reqCreds != null) req.Credentials = reqCreds;
        IWebProxy proxy = GetProxyFromConfig (req.RequestUri);
        return InternalGetContentFromReq (req, proxy, null, range);
     }

     /// <summary>
     /// Recursive: each 407 handled here ends in a new call with a fresh request, because an
     /// HttpWebRequest that has already produced a response cannot be sent again.
     /// </summary>
     private static WebResponse InternalGetContentFromReq (HttpWebRequest req, IWebProxy proxy, byte[] postedData, Range? range) {
        if (proxy != null) {
           req.Proxy = proxy;
        }
        WebResponse resp;
        // Get response
        try {
           if (range.HasValue) {
              // Both bounds are inclusive, so Range(0, 99) asks for the first 100 bytes.
              req.AddRange (range.Value.From, range.Value.To);
           }
           if (postedData != null && postedData.Length > 0) {
              req.Method = "POST";
              req.ContentType = "application/x-www-form-urlencoded";
              req.ContentLength = postedData.Length;
              Stream stm = req.GetRequestStream ();
              stm.Write (postedData, 0, postedData.Length);
              stm.Close ();
           }
           resp = req.GetResponse ();
        } catch (WebException ex) {
           HttpWebResponse wr = ex.Response as HttpWebResponse;
           if (ex.Status == WebExceptionStatus.ProtocolError && wr != null &&
               wr.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) { // 407
              // Credentials are sought only when a proxy is in use and no dialog is already open.
              // Otherwise the 407 falls through to the throws below.
              if (proxy != null && pwdBox == null) {
                 string AuthorizationType = wr.Headers["Proxy-Authenticate"];
                 if (String.IsNullOrEmpty (AuthorizationType)) AuthorizationType = "Proxy";
                 else {
                    // Keeps only the text after the last '=', e.g. Basic realm="corp" yields
                    // "corp" with its quotes. The result is only shown in the dialog message.
                    int idx = AuthorizationType.LastIndexOf ('=');
                    if (idx >= 0) AuthorizationType = AuthorizationType.Substring (idx + 1);
                 }
                 // request credentials
                 if (proxy.Credentials != null) {
                    // Credentials already set on the proxy mean they were just rejected, so the
                    // user is asked. With none set, the else branch tries the logged-on user's
                    // default credentials. So a first 407 retries silently and a second 407 opens
                    // the dialog.
                    try {
                       pwdBox = new CredentialDialogBox ();
                       pwdBox.Text = LocalizedString.Get ("Title.ProxyAuthDialog");
                       pwdBox.IconKey = "image.LogoSE";
                       pwdBox.IsSaveCredentialsVisible = true;
                       string proxyAddr = proxy.GetProxy (req.RequestUri).Host;
                       pwdBox.Message = LocalizedString.Get ("Message.ProxyAuthRequired",
                                                            new object[] { proxyAddr, AuthorizationType });
                       if (proxy.Credentials != null && proxy.Credentials is NetworkCredential) {
                          NetworkCredential netCre = proxy.Credentials as NetworkCredential;
                          if (!String.IsNullOrEmpty (netCre.UserName))
                             pwdBox.User = netCre.UserName;
                       }
                       DialogResult dr = WindowsHelper.ShowDialog (pwdBox, IntPtr.Zero);
                       if (dr != DialogResult.OK)
                          throw new Exception ("ProxyCreds.Cancel", ex);
                       NetworkCredential cre = new NetworkCredential (pwdBox.User, pwdBox.Password);
                       proxy.Credentials = cre;
                       // Saved under the same "Proxy_[host]" key that GetSavedCredentials reads,
                       // so the next config load picks them up.
                       if (pwdBox.SaveCredentials) // save
                          CredentialHelper.SaveCredentials ("Proxy_[" + proxyAddr + "]", cre);
                    } finally { pwdBox = null; }
                 } else {
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                 }
                 // we have request proxy's host credentials, retry.
                 HttpWebRequest retryReq = (HttpWebRequest)System.Net.WebRequest.Create (req.RequestUri);
                 // Only the server credentials are copied. Method, body and range are applied
                 // again because postedData and range are passed to the recursive call.
                 retryReq.Credentials = req.Credentials;
                 return InternalGetContentFromReq (retryReq, proxy, postedData, range);
              }
              if (pwdBox != null) {
                 // somebody is showing the dialog...
                 throw new WebException ("Message.WaitingForProxyAuth", ex);
              }
              throw ex;
           }
           throw ex;
        }
        return resp;
     }

     private static ICredentials GetSavedCredentials (IWebProxy proxy, Uri uri) {
        if (proxy == null) return null;
        return CredentialHelper.GetCredentials ("Proxy_[" + proxy.GetProxy (uri).Host + "]");
     }
  }

  public struct Range {
     public readonly int From;
     public readonly int To;

     /// <summary>
     /// from must be non-negative and to at least from, so Range(5, 5) covers a single byte.
     /// </summary>
     public Range (int from, int to) {
        if (from < 0)
           throw new ArgumentNullException ("from");
        if (to < from)
           throw new ArgumentException ("to");
        From = from;
        To = to;
     }
  }
}
