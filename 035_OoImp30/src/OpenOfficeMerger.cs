/*
 * Implements the merger interface by loading the original document in a visible OpenOffice window
 * and running the built-in document comparison against every copy, last copy first. Inputs are
 * checked and turned into file URLs with OpenOfficeListener.PathConverter, and
 * OpenOfficeListener.InitOpenOfficeEnvironment prepares the environment before bootstrapping. The
 * merged document is left open and unsaved, and the returned listener wraps it so the caller can
 * call Open to learn when it closes or the frame quits.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MergerInterface;
using MergerInterface.OpenOffice;
using uno;
using uno.util;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.bridge;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.uno;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.util;
using XEventListener = unoidl.com.sun.star.lang.XEventListener;


namespace OoImp30
{
    /// <summary>
    /// Represents a Open Office merger
    /// </summary>
    public class OpenOfficeMerger : MergerInterface.OpenOffice.IOpenOfficeMerger
    {
        #region IOpenOfficeMerger Members

        /// <summary>
        /// Merge one or more files. The first document in the collection will be
        /// the default editor of the whole merge session
        /// </summary>
        /// <param name="strOrgDoc">Path for first (original) document</param>
        /// <param name="arrCopies">file path list of document copies</param>
        public IOfficeDocumentListener Merge(string strOrgDoc, string[] arrCopies)
        {
            #region sanity checks

            if (strOrgDoc == null)
                throw new ArgumentNullException("strOrgDoc", "The parameter 'strOrgDoc' is null");

            if (arrCopies == null)
                throw new ArgumentNullException("arrCopies", "The parameter 'arrCopies' is null");

            if (arrCopies.Length == 0)
                throw new ArgumentOutOfRangeException("arrCopies", "The number of copies must be greater than 1");

            #endregion

            string[] arrBackup = new string[arrCopies.Length];
            arrCopies.CopyTo(arrBackup, 0);

            for (int i = 0; i < arrCopies.Length; ++i)
            {
                #region sanity checks

                if (arrCopies[i] == null)
                    throw new NullReferenceException("File path is null");
                if (!File.Exists(arrCopies[i]))
                    throw new FileNotFoundException(string.Format("File {0} not found", arrCopies[i]), arrCopies[i]);

                #endregion
                // The caller's array entries are replaced by file URLs.
                arrCopies[i] = OpenOfficeListener.PathConverter(Path.GetFullPath(arrCopies[i]));
            }
            // The original is checked after the copies, so a missing copy is reported before a
            // missing original.
            if (!File.Exists(strOrgDoc))
                throw new FileNotFoundException(string.Format("File {0} not found", strOrgDoc), strOrgDoc);
            string orgFile = OpenOfficeListener.PathConverter(Path.GetFullPath(strOrgDoc));

            OpenOfficeListener.InitOpenOfficeEnvironment();

            XComponentContext xComponentContext = uno.util.Bootstrap.bootstrap();
            XMultiServiceFactory fact = (XMultiServiceFactory)xComponentContext.getServiceManager();
            XInterface obj = xComponentContext.getServiceManager();
            XDesktop xdesktop = (XDesktop)fact.createInstance("com.sun.star.frame.Desktop");
            XComponentLoader xcomponentloader = (XComponentLoader)xdesktop;

            PropertyValue[] args = new PropertyValue[1];

            //arg 0
            args[0] = new PropertyValue();
            args[0].Name = "Hidden";
            args[0].Value = new Any(false);

            // The original is the base document here; with copies A, B, C it is compared with C,
            // then B, then A.
            XComponent oDoc = xcomponentloader.loadComponentFromURL(orgFile, "_blank", 0, args);                        
            XDispatchHelper oDispatchHelper = (XDispatchHelper)fact.createInstance("com.sun.star.frame.DispatchHelper");
            for (int i = arrCopies.Length - 1; i > -1; --i)
            {
                PropertyValue[] zArgs = new PropertyValue[1];
                zArgs[0] = new PropertyValue();
                zArgs[0].Name = "URL";
                zArgs[0].Value = new Any(arrCopies[i]);
                // Each comparison goes to the desktop's current frame at the time of the call.
                oDispatchHelper.executeDispatch(xdesktop.getCurrentFrame(), ".uno:CompareDocuments", "", 0, zArgs);

            }            

            // Nothing is stored; Open must be called on the returned listener to attach the close
            // listeners.
            return new OpenOfficeListener(xdesktop, oDoc);
        }
        #endregion
    
        //NOTE:http://www.oooforum.org/forum/viewtopic.phtml?p=260618#260618
        
    }
}
