using System;
using System.Net;
using Com.DrareNor.Configuration;
using Com.DrareNor.Network.Utils;
using Xunit;

namespace ZalreTix.Tests
{
    public class P034NetworkTests
    {
        static readonly Uri Target = new Uri("http://updates.invalid/file");

        static void ResolveProxy()
        {
            IWebProxy none = ProxyHelper.GetProxyFromConfig(Target);
            string r = (none == ProxyHelper.DefaultWebProxy) + "|" + ProxyHelper.GetProxyConfiguration();
            ProxyHelper.SetProxyConfiguration("http://127.0.0.1:3128/");
            r += "|" + ProxyHelper.GetProxyFromConfig(Target).GetProxy(Target) + "|" + ProxyHelper.GetProxyConfiguration()
                + "|" + (WebRequest.DefaultWebProxy == ProxyHelper.GetProxyFromConfig(Target));
            // credentials saved for the proxy's host (as the 407 dialog does) go with it from the next resolution
            CredentialHelper.SaveCredentials("Proxy_[127.0.0.1]", new NetworkCredential("ann", "pw", "corp"));
            ProxyHelper.ResetProxyState();
            NetworkCredential c = (NetworkCredential)ProxyHelper.GetProxyFromConfig(Target).Credentials;
            FreshDomain.Result(r + "|" + c.Domain + "\\" + c.UserName + ":" + c.Password);
        }

        [Fact]
        public void Proxy_NoneUsesSystemDefault_ExplicitIsSavedAndUsed()
        {
            string dir = FreshDomain.ProgramDir("<add key=\"Proxy\" value=\"none\"/>");
            Assert.Equal(@"True|none|http://127.0.0.1:3128/|http://127.0.0.1:3128/|True|corp\ann:pw", FreshDomain.Run(ResolveProxy, dir));
        }
    }
}
