/*
 * Picks an implementation assembly by the installed OpenOffice major version and creates its
 * listener or merger type by reflection. Both methods read the version list from OpenOfficeVersion
 * and use its last entry. They reject majors outside 2–3, then load OoImp20 or OoImp30 and
 * instantiate a type named by a fixed string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MergerInterface;

namespace MergerInterface.OpenOffice
{
    class OpenOfficeFactory : AbstractOpenOfficeFactory
    {
        public override IOfficeDocumentListener CreateListener(string fileName)
        {
            List<Version> vs = OpenOfficeVersion.GetCurrentVersions();
            Version v = vs[vs.Count - 1]; // Take the latest version

            // For example, 4.1 throws here, while 2.4 and 3.2 pass.
            if (!(v.Major >= 2 && v.Major <= 3)) // Currently only support version 2.X or 3.X
                throw new Exception(string.Format("Version '{0}' of OpenOffice is not supported", v));

            Assembly impAssembly;
            string impClass;
            // Major 3 falls to the else branch, so 3.2 loads OoImp30 and its OpenOfficeListener.
            if (v.Major == 2) {
                impAssembly = Assembly.Load("OoImp20, Version=1.0.0.0, Culture=neutral, PublicKeyToken=36db68b1f256e4a0");
                impClass = "OoImp20.OpenOfficeListener";
            } else {
                impAssembly = Assembly.Load("OoImp30, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
                impClass = "OoImp30.OpenOfficeListener";
            }

            Type impType = impAssembly.GetType(impClass);
            // The file name is passed to the constructor; if the created object does not implement
            // IOfficeDocumentListener, the 'as' cast yields null and that null is returned.
            IOfficeDocumentListener listener = Activator.CreateInstance(impType, new object[] { fileName }) as IOfficeDocumentListener;
            return listener;
        }

        public override IOpenOfficeMerger CreateMerger()
        {
            List<Version> vs = OpenOfficeVersion.GetCurrentVersions();
            Version v = vs[vs.Count - 1]; // Take the latest version

            if (!(v.Major >= 2 && v.Major <= 3)) // Currently only support version 2.X or 3.X
                throw new Exception(string.Format("Version '{0}' of OpenOffice is not supported", v));

            Assembly impAssembly;
            string impClass;
            if (v.Major == 2) {
                impAssembly = Assembly.Load("OoImp20, Version=1.0.0.0, Culture=neutral, PublicKeyToken=36db68b1f256e4a0");
                impClass = "OoImp20.OpenOfficeMerger";
            } else {
                impAssembly = Assembly.Load("OoImp30, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
                impClass = "OoImp30.OpenOfficeMerger";
            }

            Type impType = impAssembly.GetType(impClass);
            // Uses the parameterless constructor; a type that does not implement IOpenOfficeMerger
            // likewise gives null.
            IOpenOfficeMerger merger = Activator.CreateInstance(impType) as IOpenOfficeMerger;
            return merger;
        }
    }
}
