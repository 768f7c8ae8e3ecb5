/*
 * Resolves the proxy used for web requests from the "Proxy" custom value. An empty value or "none"
 * maps to the system default proxy, "auto" asks WinProxyHelper.GetProxy for a discovered proxy,
 * and any other value is used as an address. The result is cached in _currentProxy until Init,
 * ResetProxyState or SetProxyConfiguration clears it, and saved credentials for the proxy host are
 * attached when it is built. Requests go through InternalGetContentFromReq, which answers a 407
 * from the proxy by obtaining credentials, optionally saving them through CredentialHelper, and
 * sending the request again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Com.EltaNex.Common.Localization;
using Com.DrareNor.Network.Win32;
using Com.DrareNor.Configuration.UI;
using Com.DrareNor.Updater.Forms;
using Windows;

namespace Com.DrareNor.Updater.Utils
{
    public class ProxyHelper
    {
        /// <summary>
        /// Captured before Init can replace WebRequest.DefaultWebProxy, so "none" always maps back
        /// to the system default.
        /// </summary>
        public static IWebProxy DefaultWebProxy;
        /// <summary>
        /// Fixed target used to resolve a proxy when no request URI is at hand, as in Init and
        /// UseProxy.
        /// </summary>
        private static readonly Uri _proxyTestUri;
        private static string _applicationName = "ZalreTix";
        private static IWebProxy _currentProxy = null;
        /// <summary>
        /// Non-null while a proxy credential dialog is open. It is shared by all callers, so only
        /// one prompt shows at a time.
        /// </summary>
        private static CredentialDialogBox pwdBox=null;


        static ProxyHelper() 
        {
            DefaultWebProxy = WebRequest.DefaultWebProxy;
            _proxyTestUri = new Uri("http://meetingpoint.example");
        }
        /// <summary>
        /// Initialize Proxy using ZalreTix.exe.user.config 
        /// </summary>
        public static void Init()
        {
            // Clearing the cache makes GetProxyFromConfig read the stored setting again.
            _currentProxy = null;
            IWebProxy proxy = GetProxyFromConfig(_proxyTestUri);
            // A null result, for example when the WebProxy constructor rejects an address, leaves
            // the process-wide default as it was.
            if (proxy != null) WebRequest.DefaultWebProxy = proxy;
        }


        /// <summary>
        /// Name of this application for IEAutoDetection.
        /// </summary>
        public static string ApplicationName
        {
            get
            {
                return _applicationName;
            }
            set
            {
                // Null or empty values are ignored and the previous name is kept.
                if (!string.IsNullOrEmpty(value)) _applicationName = value;
            }
        }

        /// <summary>
        /// returns true if the current proxy is not the default or "none" proxy
        /// </summary>
        public static bool UseProxy
        {
            get 
            {
                if (_currentProxy == null) _currentProxy = GetProxyFromConfig(_proxyTestUri);
                // True only when the resolved proxy maps the test URI to a different URI. A
                // bypassed or direct connection returns the URI itself.
                return _currentProxy != null && _currentProxy.GetProxy(_proxyTestUri) != _proxyTestUri; 
            }
        }

        /// <summary>
        /// This methode reads ZalreTix.exe.user.config  to determine if a proxy server 
        /// should be used.
        /// <para/>Possible values are: none ... Uses the DefaultWebProxy entry
        /// of exe-config (or "none" if this entry isn't set)
        /// <para/>auto ... Autodetect
        /// <para/>http(s)://address:port ... Use this address as proxyserver
        /// <para/>case of values are ignored.
        /// </summary>
        /// <returns>a proxy or null</returns>
        public static IWebProxy GetProxyFromConfig(Uri uri)
        {
            // Once cached, the same proxy is returned for every URI. The uri argument only matters
            // for the first resolution after the cache is cleared.
            if (_currentProxy != null) return _currentProxy;

            string proxyKey = AppConfigManager.GetCustomValue("Proxy");
            try
            {
                // The comparison ignores case, so "None" and "NONE" also select the default proxy.
                if (string.IsNullOrEmpty(proxyKey) || string.Compare(proxyKey, "none", true) == 0)
                {
                    _currentProxy = DefaultWebProxy;
                    return _currentProxy;
                }
                else if (string.Compare(proxyKey, "auto", true) == 0)
                    proxyKey = WinProxyHelper.GetProxy( 
                        _applicationName, 
                        uri.ToString(), 
                        true);
                // For "auto", proxyKey now holds what WinProxyHelper.GetProxy returned: the
                // discovered proxy, the manual proxy from the user's Internet settings, or null.
                // Any of these goes through the same constructor as a literal address.
                _currentProxy = new WebProxy(proxyKey);
                // Saved credentials are looked up by the host that the proxy resolves for this
                // URI, the same key that a confirmed prompt saves under.
                ICredentials proxyCreds = GetSavedCredentials(_currentProxy, uri);
                if (proxyCreds != null) _currentProxy.Credentials = proxyCreds;
            }
            catch (Exception ex)
            {
                // If the WebProxy constructor throws, the cache stays null and null is returned,
                // so the next call tries again.
                System.Diagnostics.Trace.WriteLine("!> Invalid Proxy (" + proxyKey + "): " + ex);
            }
            return _currentProxy; 
        }
        public static string GetProxyConfiguration()
        {
            string proxyKey = AppConfigManager.GetCustomValue("Proxy");
            // An empty stored value is reported as "none", matching how GetProxyFromConfig treats
            // it.
            if (string.IsNullOrEmpty(proxyKey)) return "none";
            return proxyKey;
        }

        public static void ResetProxyState()
        {
            // The next proxy lookup rebuilds the proxy from the stored setting and reloads saved
            // credentials.
            _currentProxy = null;
        }

        /// <summary>
        /// sets a new proxy configuration and resets current proxy.
        /// valid entries are:
        /// <para/>"none" ... no Proxy used
        /// <para/>"auto" ... autodetect..  
        /// <para/>"http://address:port" e.g. "http://Proxy:80"
        /// </summary>
        /// <param name="proxyAddress"></param>
        public static void SetProxyConfiguration(string proxyAddress)
        {
            if (string.IsNullOrEmpty(proxyAddress)) proxyAddress = "none";
            string proxyKey = AppConfigManager.GetCustomValue("Proxy");
            if (string.IsNullOrEmpty(proxyKey)) proxyKey = "none";
            // The no-op check ignores case. Example: with "auto" stored, passing "AUTO" returns
            // without writing.
            if (string.Compare(proxyKey, proxyAddress, true) == 0) return;

            if (string.Compare(proxyAddress, "none", true) == 0)
            {
                AppConfigManager.SetCustomValue("Proxy", "none");
                // Init rebuilds the cached proxy and the process-wide default from the value just
                // stored.
                Init();
            }
            else if (string.Compare(proxyAddress, "auto", true) == 0)
            {
                AppConfigManager.SetCustomValue("Proxy", "auto");
                Init();
            }
            else
            {
                try
                {
                    Uri myUri = new Uri(proxyAddress);
                    if (string.Compare(proxyKey, myUri.ToString(), true) == 0) return; // not changed
                    _currentProxy = new WebProxy(myUri);
                    AppConfigManager.SetCustomValue("Proxy", myUri.ToString());
                    Init();
                }
                catch (Exception ex)
                {
                    // An address that cannot be parsed leaves the stored setting and the cached
                    // proxy unchanged.
                    System.Diagnostics.Trace.WriteLine("!> Invalid Proxy: " + ex);
                }
            }
        }

        /// <summary>
        /// Adds a request header and sets GET or POST data for a HttpWebRequest.
        /// </summary>
        /// <param name="req">the WebRequest</param>
        /// <param name="postedData">the data written for POST requests</param>
        /// <returns>the content of the request or null</returns>
        public static WebResponse GetContentFromRequest(HttpWebRequest req, byte[] postedData)
        {
            // The proxy is resolved for the request's own URI, unless one is already cached.
            IWebProxy proxy = GetProxyFromConfig(req.RequestUri);
            return InternalGetContentFromReq(req, proxy, postedData, null);
        }

        public static WebResponse GetContentFromUrl(string url, ICredentials reqCreds)
        {
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            // These credentials are for the target server, not the proxy. Null keeps the request's
            // defaults.
            if (reqCreds != null) req.Credentials = reqCreds;
            IWebProxy proxy = GetProxyFromConfig(req.RequestUri);
            return InternalGetContentFromReq(req, proxy, null, null);

        }

        public static WebResponse GetContentFromUrl(string url, ICredentials reqCreds, Range range)
        {
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            if (reqCreds != null) req.Credentials = reqCreds;
            IWebProxy proxy = GetProxyFromConfig(req.RequestUri);
            return InternalGetContentFromReq(req, proxy, null, range);

        }

        /// <summary>
        /// Sends req through proxy, adding a byte range and a POST body when given, and returns the
        /// response. Only a 407 from a set proxy gets special handling: credentials are obtained
        /// and a new request is sent by calling this method again, which repeats for each further
        /// 407 until the user cancels. Any other failure is rethrown.
        /// </summary>
        private static WebResponse InternalGetContentFromReq(HttpWebRequest req, IWebProxy proxy, byte[] postedData, Range? range)
        {
            if (proxy != null)
            {
                req.Proxy = proxy;
            }
            WebResponse wResp;
            try
            {
                if (range.HasValue)
                {
                    // Requests the inclusive byte range From to To; Range(0, 99) asks for the
                    // first 100 bytes.
                    req.AddRange(range.Value.From, range.Value.To);
                }
                // Null or empty postedData keeps the request's own method, GET by default.
                if (postedData != null && postedData.Length > 0)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = postedData.Length;
                    Stream writeStream = req.GetRequestStream();
                    writeStream.Write(postedData, 0, postedData.Length);
                    writeStream.Close();
                }
                wResp = req.GetResponse();
            }
            catch (WebException webex)
            {
                HttpWebResponse hResp = webex.Response as HttpWebResponse;
                if (webex.Status == WebExceptionStatus.ProtocolError &&
                     hResp != null &&
                     hResp.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    // While a dialog is already open, a concurrent request fails at once with
                    // Message.WaitingForProxyAuth instead of opening a second prompt.
                    if (proxy != null && pwdBox == null)
                    {
                        /* instead of a name, .NET returns a Token 
                       --> NTLM
                           set with capital letters exactly as 
                        "NTLM" -> this is a name
                        "NTLM Token=eab450c587b70113e09283c42e75369" -> Split at last '='.  
                        */
                        string pAuth = hResp.Headers["Proxy-Authenticate"];
                        // A missing header shows "Proxy". Otherwise the text after the last '=' is
                        // shown, so "Basic realm=corp" shows "corp" and a header without '=' is
                        // shown whole.
                        if (string.IsNullOrEmpty(pAuth)) pAuth = "Proxy";
                        else
                        {
                            int pos = pAuth.LastIndexOf('=');
                            if (pos >= 0) pAuth = pAuth.Substring(pos + 1);
                        }
                        // Prompt for Username/Password

                        if (proxy.Credentials != null)
                        {
                            NetworkCredential nc;
                            // pwdBox is set before the dialog opens and cleared in finally,
                            // whether the user confirms, cancels or an error occurs.
                            pwdBox = new CredentialDialogBox();
                            try
                            {
                                pwdBox.Text = LocalizedString.Get("Title.ProxyAuthDialog");
                                pwdBox.IconKey = "image.LogoSE";
                                pwdBox.IsSaveCredentialsVisible = true;
                                // The host shown here also forms the key under which the
                                // credentials are saved.
                                string proxyaddress = proxy.GetProxy(req.RequestUri).Host;
                                pwdBox.Message = LocalizedString.Get("Message.ProxyAuthRequired", proxyaddress, pAuth);


                                if (proxy.Credentials != null && proxy.Credentials is NetworkCredential)
                                {
                                    // The user name field is pre-filled from the proxy's current
                                    // credentials.
                                    nc = (NetworkCredential)proxy.Credentials;
                                    if (!string.IsNullOrEmpty(nc.UserName))
                                        pwdBox.User = nc.UserName;
                                }
                                // IntPtr.Zero makes WindowsHelper.ShowDialog use the registered
                                // main form as owner.
                                System.Windows.Forms.DialogResult dr = WindowsHelper.ShowDialog(pwdBox, IntPtr.Zero);
                                // Cancelling ends the retries with an exception that carries the
                                // original WebException as its inner exception.
                                if (dr != System.Windows.Forms.DialogResult.OK) throw new Exception("ProxyCreds.Cancel", webex);
                                // The new credential carries no domain.
                                nc = new NetworkCredential(pwdBox.User, pwdBox.Password);
                                proxy.Credentials = nc;
                                // Uses the same key form as GetSavedCredentials, so a later
                                // rebuild of the proxy loads these credentials.
                                if (pwdBox.SaveCredentials) CredentialHelper.SaveCredentials("Proxy_[" + proxyaddress + "]", nc);
                            }
                            finally { pwdBox = null; }
                        }
                        else
                        {
                            // A proxy without credentials first gets the Windows logon credentials
                            // without a prompt. If it answers 407 again, Credentials is no longer
                            // null and the dialog appears.
                            proxy.Credentials = CredentialCache.DefaultCredentials;
                        }
                        // and retry

                        HttpWebRequest reqw = (HttpWebRequest)HttpWebRequest.Create(req.RequestUri);
                        // A sent HttpWebRequest cannot be sent again, so a new one is built. Only
                        // the URI and server credentials are copied; POST data and range are
                        // reapplied by the recursive call.
                        reqw.Credentials = req.Credentials;
                        return InternalGetContentFromReq(reqw, proxy, postedData, range);
                    }
                    else if (pwdBox != null) 
                    { // waiting for User 
                        // The original WebException becomes the inner exception.
                        throw new WebException("Message.WaitingForProxyAuth", webex);
                    }else throw webex;
                }
                else throw webex;
            }
            return wResp;
        }

        /// <summary>
        /// Gets the saved credentials for the proxy host used for the uri.
        /// </summary>
        /// <returns>the saved credentials or null</returns>
        private static ICredentials GetSavedCredentials(IWebProxy proxy, Uri uri)
        {
            if (proxy == null) return null;
            // Looks up the saved credentials for the proxy host that the proxy resolves for this
            // URI.
            return CredentialHelper.GetCredentials("Proxy_[" + proxy.GetProxy(uri).Host + "]");
        }
    }

    /// <summary>
    /// Inclusive byte range passed to GetContentFromUrl. The constructor rejects a negative start
    /// or an end before the start.
    /// </summary>
    public struct Range
    {
        public readonly int From;
        public readonly int To;

        public Range(int from, int to)
        {
            if (from < 0) throw new ArgumentNullException("from");
            if (to < from) throw new ArgumentException("to");
            From = from;
            To = to;
        }
    }




}
