/*
 * Contract that wizard steps use to drive the wizard: open or create the database, share values
 * through a property dictionary, and move forward to a named step or back.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.PeerService;

namespace ZalreTix1_1.Wizard{
    public interface IWizardFlowManager
    {
        void StartDatabase(string folderPath);
        void CreateDatabase(IPeer peer, string dataPath, string passWord);
        Dictionary<string, object> Properties{get;}
        void GoToStep(string nextStep, object ctxt);
        void GoBack(); // quick and not really safe
    }
}
