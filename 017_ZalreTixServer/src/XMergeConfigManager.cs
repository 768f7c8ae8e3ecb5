/*
 * Forwards every member of the merge configuration interface to the shared MergeConfigManager
 * instance. Remote callers therefore read and change the same process-wide state, and this class
 * stores nothing of its own. The server state context is passed to the base service only.
 */
namespace ZalreTix.Server
{
    using Com.EltaNex.Common.Global;
    using Com.EltaNex.Tools;
    using ZalreTix.Server.State;

    public class XMergeConfigManager : XBaseService, IMergeConfigManager
    {
        public XMergeConfigManager(IServerStateContext context)
            : base(context)
        { }

        #region IMergeConfigManager Members

        public bool AnyOfficeProgramInstalled()
        {
            return MergeConfigManager.Instance.AnyOfficeProgramInstalled();
        }

        public bool IsInstalled(OfficeProgramType programType)
        {
            return MergeConfigManager.Instance.IsInstalled(programType);
        }

        public string GetValue(string key)
        {
            return MergeConfigManager.Instance.GetValue(key);
        }

        /// <summary>
        /// A value set here goes to the shared instance, so every other user of that instance sees
        /// it, including later GetValue calls through any service object.
        /// </summary>
        public void SetValue(string key, string value)
        {
            MergeConfigManager.Instance.SetValue(key, value);
        }

        public string KeyForText
        {
            get { return MergeConfigManager.Instance.KeyForText; }
        }

        public OfficeProgramType CurrentOfficeProgram
        {
            get { return MergeConfigManager.Instance.CurrentOfficeProgram; }
        }

        public string KeyForDefaultText
        {
            get { return MergeConfigManager.Instance.KeyForDefaultText; }
        }

        public string KeyForMerge
        {
            get { return MergeConfigManager.Instance.KeyForMerge; }
        }
        #endregion IMergeConfigManager Members
    }
}
