/*
 * Holds the settings used to pick an office program: a semicolon-separated list of extra text-file
 * extensions and a numeric preferred merge program. One shared instance exists. Its state is
 * loaded through Initializer either at construction, if Initializer is already ready, or on first
 * access to Instance, which throws if it still is not ready. GetValue and SetValue read and write
 * the settings by key, and GetValue also answers "Program/@option" queries about installed and
 * current programs. CurrentOfficeProgram resolves the stored number against what
 * OfficeDocumentService reports as installed, falling back to Word, then Writer, then None.
 */
using System.Collections.Generic;

using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.ToolBox;



namespace Com.EltaNex.Tools
{
    [ConfigTypeName("mcm")]
    public class MergeConfigManager : System.MarshalByRefObject, IMergeConfigManager, IInitializable
    {
        #region Instance
        
        /// <summary>
        /// Created together with the class, so the constructor may run before Initializer is ready;
        /// Instance then finishes loading state later.
        /// </summary>
        private static readonly MergeConfigManager instance = new MergeConfigManager();

        #endregion

        #region constants

        public const string KEY_TEXT_EXT = "TEXT_EXT";
        public const string KEY_DEFAULT_TEXT_EXT = "DEFAULT_TEXT_EXT";
        public const string KEY_MERGE_PROGRAM = "MERGE_PROGRAM";

        #endregion

        #region Properties
        public string KeyForMerge
        {
            get { return KEY_MERGE_PROGRAM; }
        }

        public string KeyForText
        {
            get { return KEY_TEXT_EXT; }
        }

        public string KeyForDefaultText
        {
            get { return KEY_DEFAULT_TEXT_EXT; }
        }

        public static MergeConfigManager Instance
        {
            get
            {
                
                // State is loaded once, on the first access after Initializer becomes ready; until
                // that happens, each access to an uninitialized instance throws.
                if (!instance.m_initialized)
                {
                    if (!Initializer.IsReady)
                        throw new System.Exception("not_initialized");
                    Initializer.LoadState(instance);
                    instance.m_initialized = true;
                }

                return instance;
            }
        }

        /// <summary>
        /// Stored preference read by CurrentOfficeProgram: 1 asks for Writer and 2 for Word, while
        /// any other number falls back to whichever program is installed.
        /// </summary>
        protected int merge_program = 0;
      
        bool m_initialized = false;

        /// <summary>
        /// Semicolon-separated list that starts as the defaults, ".txt;.rtf".
        /// </summary>
        string extensions = string.Empty;

        public string[] TextExtensions
        {
	        get 
	        { 
		        // An empty list string yields one empty element, not an empty array.
		        return extensions.Split(';');
	        }
        }
        #endregion

        #region Constructor
        private MergeConfigManager()
        {
            extensions = string.Join(
                ";",
                OfficeDocumentService.DEFAULT_TEXT);
            if (Initializer.IsReady)
            {
                Initializer.LoadState(this);
                m_initialized = true;
            }
        }
        #endregion

        #region Properties
        public string Name
        {
            get { return "mcm"; }
        }

        List<string> propertyKeys;

        public List<string> GetPropertyKeys()
        {
            // Built once and cached, so every call returns the same list object. DEFAULT_TEXT_EXT
            // is not listed, and SetValue ignores that key too.
            if (propertyKeys == null)
            {
                propertyKeys = new List<string>();
                propertyKeys.Add(KEY_TEXT_EXT);
                propertyKeys.Add(KEY_MERGE_PROGRAM);
            }
            return propertyKeys;
        }

        public bool AnyOfficeProgramInstalled()
        {
            return OfficeDocumentService.AnyOfficeProgramInstalled();
        }

        public bool IsInstalled(OfficeProgramType programType)
        {
            return OfficeDocumentService.IsInstalled(programType);
        }

        public string GetValue(string key)
        {
            Assert.IsValid(key);
            // Keys that match none of the branches return null.
            string res = null;
            if (key == KEY_TEXT_EXT)
                res = extensions;
            else if (key == KEY_MERGE_PROGRAM)
            {
                res = merge_program.ToString();
            }
            else if(key == KEY_DEFAULT_TEXT_EXT)
            {
                res = string.Join(
                    ";",
                    OfficeDocumentService.DEFAULT_TEXT);
            }
            else if (key.Contains("/@"))
            {   // feature: key = Word/@installed
                // Splits around the first "/@": "Word/@installed" gives programKey "Word" and
                // option "installed", and the result is "True" or "False". A name that is not an
                // OfficeProgramType member makes Enum.Parse throw; that is swallowed, and it
                // returns null, as does an unknown option.
                int index = key.IndexOf("/@");
                string programKey = key.Substring(0, index);
                string programOption = key.Substring(index+2);
                try
                {
                    OfficeProgramType programType = (OfficeProgramType)
                        System.Enum.Parse(typeof(OfficeProgramType), programKey);
                    switch (programOption)
                    {
                        case "installed": return OfficeDocumentService.IsInstalled(programType).ToString();
                        // Compares against the shared Instance's current program rather than this
                        // object's.
                        case "current": return (Instance.CurrentOfficeProgram == programType).ToString();
                        default: break;
                    }
                }
                catch (System.Exception) { }
            }
            return res;
        }

        public OfficeProgramType CurrentOfficeProgram
        {
            get
            {
                // With no program installed, the stored preference is not read at all.
                if (OfficeDocumentService.AnyOfficeProgramInstalled()==false)
                    return OfficeProgramType.None;
                string strProgramType = GetValue(KEY_MERGE_PROGRAM);
                if (strProgramType == null)
                    strProgramType = string.Empty;

                bool writerInstalled = OfficeDocumentService.IsInstalled(OfficeProgramType.Writer);
                bool wordInstalled = OfficeDocumentService.IsInstalled(OfficeProgramType.Word);

                int programType;
                // Stored "1" with Writer missing but Word present fails both checks and returns
                // Word. Stored "2" with only Writer installed returns Writer. A non-numeric value
                // skips straight to the same Word-then-Writer order.
                if (int.TryParse(strProgramType, out programType))
                {
                    if (programType == 1 && writerInstalled)
                        return OfficeProgramType.Writer;
                    if (programType == 2 && wordInstalled)
                        return OfficeProgramType.Word;
                    else if (wordInstalled)
                        return OfficeProgramType.Word;
                    else if (writerInstalled)
                        return OfficeProgramType.Writer;
                    else
                        return OfficeProgramType.None;
                }
                else
                {
                    if (wordInstalled)
                        return OfficeProgramType.Word;
                    else if (writerInstalled)
                        return OfficeProgramType.Writer;
                    else
                        return OfficeProgramType.None;
                }
            }
        }
        #endregion

        #region Methods

        public void SetValue(string key, string value)
        {
            Assert.IsValid(key);
            if (key == KEY_TEXT_EXT)
            {
                // A null or empty value restores the default extensions instead of storing an
                // empty list.
                if (string.IsNullOrEmpty(value))
                    extensions =string.Join(";", OfficeDocumentService.DEFAULT_TEXT);
                else
                    extensions = value;
            }
            else if (key == KEY_MERGE_PROGRAM)
            {
                // A null value stores the number of the currently resolved program. Any other
                // value goes through int.Parse, which throws on non-numeric text. Keys other than
                // these two are ignored.
                if (value == null)
                    merge_program = (int)this.CurrentOfficeProgram;
                else
                    merge_program = int.Parse(value);
            }
        }

        /// <summary>
        /// Every key is reported as persistent.
        /// </summary>
        public bool IsPersistent(string key)
        {
            return true;
        }

        #endregion

        #region IInitializable Membres

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        #endregion

        #region IInitializable Members

        public List<IInitializable> GetIInitializableList()
        {
            return new List<IInitializable>();
        }

        #endregion 

        #region IEditableObject Membres
        public event System.EventHandler<PropertyChangeEventArgs> PropertyChanged;
        #endregion

        #region MarshalByRefObject Members

        /// <summary>
        /// Returning null gives this remoted singleton an unlimited lease, so remoting does not end
        /// its lifetime while clients hold references.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #endregion

    }
}
