using System.Windows.Forms;
using System;
using System.IO;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;

namespace ZalreTix1_1
{
    /// <remarks>
    /// Cette classe implémente le design Pattern factory.
    /// </remarks>
    public abstract class SEPathSelector
    {
        private readonly Control m_container;
        private IPeer m_profil = null;
        private bool m_register = false;

        /// <remarks>
        /// Constructeur protégé.
        /// </remarks> 
        protected SEPathSelector(Control container)
        {
            m_container = container;
        }

        /// <summary>
        /// Profil associé à l'environnement sélectionné
        /// </summary>
        public IPeer NewProfile { get { return m_profil; } }

        /// <summary>
        /// Indique si le profile doit être enregitré dans la base
        /// </summary>
        public bool ShouldRegister { get { return m_register; } }

        /// <summary>
        /// Méthode Factory. Produit le sélecteur de répertoire correspondant au type de base de donnée.
        /// </summary>
        /// <param name="container"> Contrôle parent des fenêtres de sélection.</param>
        /// <param name="dbType"> Type de base de donnée utilisée dans l'application.</param> 
        /// <returns> Le sélecteur correspondant, ou null si le type n'est pas géré.</returns>
        public static SEPathSelector Create(Control container, ConnectionType dbType)
        {
            // Only SQL Server CE and SQL Server are handled; callers must handle null.
            if (dbType == ConnectionType.SqlServerCe)
                return new SQLCePathSelector(container);
            if (dbType == ConnectionType.SqlServer)
                return new SQLServerPathSelector(container);
            return null;
        }

        public abstract void Update(string sePath);
        public abstract bool IsSEPathValid(string sePath,out string message);


        /// <summary>
        /// Methode permettant de mettre a jour l'environnement 
        /// </summary>
        /// <param name="exceptedDirectory"></param>
        /// <returns></returns>
        public string SyncEnvironnement(string exceptedDirectory)
        {
            //demande du répertoire :
            string result = SelectDirectory(exceptedDirectory);
            
            return result;
        }

        private string SelectDirectory(string exceptedDirectory)
        {
            string strResult;

            // Repeats the dialog until a rooted path that passes the type-specific check is
            // chosen; Cancel leaves the loop by exception.
            while (true)
            {
                UI.SEPathSelection dlg = new UI.SEPathSelection();

                Form container = dlg.Embed();

                try
                {
                    dlg.AfterChange += (sender, e) =>
                    {
                        string pathMessage;
                        // Cancel is set when the path is valid or the sender is null, so the
                        // dialog's own handling depends on that meaning.
                        e.Cancel = sender == null || IsSEPathValid(sender.ToString(), out pathMessage);
                    };
                    // Each retry resets the proposed path to the DATA folder under the user
                    // application path.
                    dlg.SEPath = Path.Combine(Program.CurrentUserApplicationPath, "DATA");
                    container.TopMost = true;
                    DialogResult locDlgReturn = container.ShowDialog(m_container);

                    if (locDlgReturn == DialogResult.Cancel)
                        throw new Com.EltaNex.Common.ToolBox.AbortException();
                    if (locDlgReturn == DialogResult.OK)
                    {
                        //si le répertoire n'existe pas on le crée
                        if (!Directory.Exists(dlg.SEPath))
                            Directory.CreateDirectory(dlg.SEPath);
                        //On affiche le formulaire de création du profile
                        UI.ProfileControl profileForm = new UI.ProfileControl();
                        // The profile is created or restored right after the folder is accepted,
                        // before the path is validated below.
                        locDlgReturn = profileForm.Embed().ShowDialog(m_container);

                        if (locDlgReturn != DialogResult.OK)
                            throw new Com.EltaNex.Common.ToolBox.AbortException();
                        // An existing loaded profile is restored into the chosen folder; otherwise
                        // a new one is created there.
                        if (profileForm.LoadedProfile != null)
                            m_profil = UILogic.UILogicSingleton.GetUserLogic().RestoreProfile(dlg.SEPath, profileForm.LoadedProfile);
                        else //On crée le nouvel utilisateur
                            m_profil = UILogic.UILogicSingleton.GetUserLogic().CreateAndSaveProfile(profileForm.UserName, profileForm.UserDescription, dlg.SEPath);

                        // Registration is only requested when a profile was actually produced.
                        if (m_profil != null && profileForm.ShouldRegister)
                        {
                            m_register = true;
                        }
                    }

                    strResult = dlg.SEPath;
                }
                finally
                {
                    // Disposes the hosting form even when an abort is thrown.
                    if (container != null) container.Dispose();
                }

                // IsPathRooted runs before the null/empty test; a null path would throw there
                // rather than show the error.
                if (!Path.IsPathRooted(strResult) || string.IsNullOrEmpty(strResult))
                {
                    SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError("Error.InvalidDirectory");
                    continue;
                }

                // on vérifie que l'on a bien tout sur le path
                string message;
                if (!IsSEPathValid(strResult, out message))
                {
                    SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(message);
                    continue;
                }

                break;
            }

            return strResult;
        }

        protected static void CreateRepository(string repositoryPath)
        {
            if (!Directory.Exists(repositoryPath))
            {

                DirectoryInfo repository = Directory.CreateDirectory(repositoryPath);

                // Folder is compressed first, then the Hidden and Compressed attributes are added;
                // only done when the folder is newly created.
                Com.EltaNex.Common.ToolBox.FileHelper.CompressFolder(repositoryPath);

                // Cacher
                repository.Attributes |= FileAttributes.Hidden;
                // Compresser
                repository.Attributes |= FileAttributes.Compressed;
            }
        }
    }

    class SQLCePathSelector : SEPathSelector
    {
        #region constructeurs

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="container"> UserControl dans lequel est contenu le bouton de selection du répertoire.</param>
        public SQLCePathSelector(Control container)
            : base(container)
        {
        }

        #endregion

        #region override

        /// <summary> Mise à jour de l'environnement </summary>
        /// <param name="sePath"> Répertoire contenant la base SEDB.sdf </param>
        public override void Update(string sePath)
        {
            // The user data path is set before the connection string and content path that derive
            // from it.
            AppConfigManager.UserDataPath = sePath;
            //compression du caddie
            string repositoryDir = Path.Combine(sePath, ".repository");

            CreateRepository(repositoryDir);

            //mise a jour du config 
            AppConfigManager.SetConnectionString(Path.Combine(sePath, "SEDB.sdf"), "SQLServerCe");
            //mise a jour du répertoire de sauvegarde du contenu
            DbManager.ContentSavePath = repositoryDir;

        }

        /// <summary>
        /// Valid only if the folder exists and already contains SEDB.sdf.
        /// </summary>
        public override bool IsSEPathValid(string sePath, out string message)
        {
            bool isValid = true;
            message = string.Empty;
            if (!Directory.Exists(sePath))
            {
                message = "Error.DirectoryNotExists";
                isValid = false;
            }
            else
            {
                string path = Path.Combine(sePath, "SEDB.sdf");
                if (!File.Exists(path))
                {
                    isValid = false;
                    message = LocalizedString.Get("Error.CEDatabaseNotExist", "SEDB.sdf", sePath);
                }
            }
            return isValid;
        }

        #endregion
    }
    class SQLServerPathSelector : SEPathSelector
    {
        public SQLServerPathSelector(Control container)
            : base(container)
        {
        }

        public override void Update(string sePath)
        {
            AppConfigManager.SetCustomValue("se_path", sePath);
        }

        /// <summary>
        /// Only the folder's existence is checked; no database file is expected here.
        /// </summary>
        public override bool IsSEPathValid(string sePath, out string message)
        {
            bool isValid = true;
            message = string.Empty;
            if (!Directory.Exists(sePath))
            {
                message = "Error.DirectoryNotExists";
                isValid = false;
            }

            return isValid;
        }
    }
}
