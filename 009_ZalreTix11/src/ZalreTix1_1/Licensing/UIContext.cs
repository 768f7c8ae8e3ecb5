/*
 * Holds a single license manager, checked with Assert.IsValid at construction, and exposes it
 * unchanged through the LicenseManager property.
 */
using AppLicenseLib;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix1_1.Licensing
{
    class UIContext 
    {
        private readonly ILicenseManager _lm;

        public UIContext(ILicenseManager lm)
        {
            Assert.IsValid(lm);
            _lm = lm;
        }

        public ILicenseManager LicenseManager
        {
            get
            {
                return _lm;
            }
        }
    }
}
