using System;
using System.Configuration;
using System.Diagnostics;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// Opens a page of the product's web site in the browser: the site's address (setting
    /// "WebSite", else the vendor's) followed by the page's name.
    /// </summary>
    public static class WebSiteNavigator
    {
        private const String DEFAULT_SITE = "https://www.vendor.example/";

        public enum Page
        {
            Home,
            Product,
            Services,
            EltaNexSE,
            AboutLicense,
            Buy,
            BUY,
            MORE_INFO,
            BuyLicenceOffice,
            MoreInfosLicenceOffice,
            PriroroBuyItNow,
            PriroroMoreInfo
        }

        public static void OpenPage(Page page)
        {
            String site = ConfigurationManager.AppSettings["WebSite"];
            if (!StringUtilities.IsValid(site)) site = DEFAULT_SITE;
            Process.Start(site.TrimEnd('/') + "/" + page);
        }
    }
}
