/*
 * Opens and creates password-protected SQL Server Compact database files and keeps the database
 * password in a hidden file beside the database, RSA-encrypted with a key pair held in a named CSP
 * key container. Create installs the file from a template and writes that password file.
 * InitializeBeforeUse first tries the given password and, when that password is empty and
 * rejected, falls back to the one decrypted from the file. Both methods end by recording the
 * database folder and connection string in the application configuration, and InitializeBeforeUse
 * also starts the shared database layer.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Com.EltaNex.Common.Configuration;
using System.Data;
using ZalreTix.Remote.Server;

namespace ZalreTix.Server.Persist
{
    /// <summary>
    /// Used for accessing to a SQLCe database.
    /// </summary>
    class SQLCeStorage : Storage
    {
        /// <summary>
        /// Native error numbers that TestConnection treats as a rejected password rather than a
        /// failure; any other SqlCeException is rethrown.
        /// </summary>
        private enum SqlCeError
        {
            INVALIDPASSWORD =25028,
            ///For Framework 3.5 
            INVALIDPASSWORD35 = 25140, 
        }
        /// <summary>
        /// Name of key Container in the CSP for decrypting password
        /// </summary>
        public string ContainerName
        {
            // Decoded from the byte array on every read, so SavePasswordCSP and LoadPasswordCSP
            // open the same key container and one can read what the other wrote.
            get 
            { 
                return Encoding.ASCII.GetString(containerName);
            }
        }
        readonly byte[] containerName = new byte[] { 69, 100, 111, 99, 83, 121, 110, 99, 95, 67, 111, 110, 116, 97, 105, 110, 101, 114 };
        





        /// <summary>
        /// The encrypted password file sits in the same folder as the database under this fixed
        /// name.
        /// </summary>
        const string PWD_FILE_NAME = "SEDB.mdp";
        const int DataSize = 117;

        /// <summary>
        /// Used both by the install in Create and in the connection strings that TestConnection
        /// builds, as the database and temp file size limits.
        /// </summary>
        public const int MAX_DB_SIZE = 1024;
        public const int MAX_TEMP_SIZE = 1024;

        #region public methods

        /// <summary>
        /// Create a database file with the specified password.
        /// </summary>
        /// <param name="login">username log in</param>
        /// <param name="password">password of database file.</param>
        public override void Create(string dataFilePath, string templatePath, string login, string password)
        {
            if (string.IsNullOrEmpty(dataFilePath)) throw new ArgumentNullException("dataFilePath");
            if (string.IsNullOrEmpty(templatePath)) throw new ArgumentNullException("templatePath");
            if (!File.Exists(templatePath)) throw new FileNotFoundException("Template file not found", templatePath);

            // The password file is written only after this install returns, so a failed install
            // does not write it.
            CeLib.CeHelper.InstallCeDatabase(dataFilePath, templatePath, true, password, MAX_DB_SIZE, MAX_TEMP_SIZE);

            Com.EltaNex.Common.ToolBox.FileHelper.Hide(dataFilePath);

            // Example: C:\Data\SEDB.sdf gives C:\Data\SEDB.mdp.
            string passwordFile = Path.Combine(Path.GetDirectoryName(dataFilePath), PWD_FILE_NAME);
            SavePasswordCSP(passwordFile, password);

            AppConfigManager.UserDataPath = Path.GetDirectoryName(dataFilePath);
            AppConfigManager.SetConnectionString(dataFilePath, "SQLServerCe");
        }





        /// <summary>
        /// Replaces any earlier password file. The password is UTF-8 encoded, encrypted with the
        /// container's public key, stored as Base64 text, and the file is hidden. LoadPasswordCSP
        /// reverses each step with the private key of the same container.
        /// </summary>
        private void SavePasswordCSP(string passwordFile, string password)
        {   
            if (File.Exists(passwordFile))
                File.Delete(passwordFile);




            string privateKey;
            string publicKey;

            // Get the keys of the key container
            LoadCSPKeys(ContainerName, out privateKey, out publicKey);

            byte[] clearText = Encoding.UTF8.GetBytes(password);

            Com.EltaNex.Common.ToolBox.Security.Cryptography.RSAHelper rsaHelper
                = new Com.EltaNex.Common.ToolBox.Security.Cryptography.RSAHelper(DataSize);
            // Only the private key of this container can turn this back into the password.
            byte[] encrypt = rsaHelper.Encrypt(publicKey, clearText, 0, clearText.Length);

            string data = Convert.ToBase64String(encrypt);
            
            File.WriteAllText(passwordFile, data);

            Com.EltaNex.Common.ToolBox.FileHelper.Hide(passwordFile);
        }

        /// <summary>
        /// File.ReadAllText throws if the file is missing, which is why InitializeBeforeUse checks
        /// that it exists before calling this.
        /// </summary>
        private string LoadPasswordCSP(string passwordFile)
        {
            string privateKey;
            string publicKey;

            // Get the keys of the key container
            LoadCSPKeys(ContainerName, out privateKey, out publicKey);

            Com.EltaNex.Common.ToolBox.Security.Cryptography.RSAHelper rsaHelper
                = new Com.EltaNex.Common.ToolBox.Security.Cryptography.RSAHelper(DataSize);

            string toDecrypt = File.ReadAllText(passwordFile);

            byte[] cipherText = Convert.FromBase64String(toDecrypt);

            byte[] plainText = rsaHelper.Decrypt(privateKey, cipherText, 0, cipherText.Length);

            string pwd = Encoding.UTF8.GetString(plainText);
            return pwd;
        }

        /// <summary>
        /// Building RSACryptoServiceProvider with a KeyContainerName opens that container's key
        /// pair, or creates and persists one if none exists, so the same name gives the same keys
        /// on every run. The private XML export includes the secret parameters; the public one does
        /// not.
        /// </summary>
        public static void LoadCSPKeys(string containerName, out string privateKey, out string publicKey)
        {
            System.Security.Cryptography.CspParameters cp 
                = new System.Security.Cryptography.CspParameters { KeyContainerName = containerName };

            System.Security.Cryptography.RSACryptoServiceProvider rsa
                = new System.Security.Cryptography.RSACryptoServiceProvider(cp);

            privateKey = rsa.ToXmlString(true);
            publicKey = rsa.ToXmlString(false);
        }

        /// <summary>
        /// Initialize the active storage for using.
        /// </summary>
        /// <param name="dataFilePath">used for editing storage file in the server folder.</param>
        public override void InitializeBeforeUse(string dataFilePath, string password)
        {
            if (string.IsNullOrEmpty(dataFilePath)) throw new ArgumentException("dataFilePath");
            if (!File.Exists(dataFilePath)) throw new FileNotFoundException("Database not found", dataFilePath);

            string folder = Path.GetDirectoryName(dataFilePath);
            string passwordFile = Path.Combine(folder, PWD_FILE_NAME);
            
            string connectionString;
            // Order of attempts: first the given password. If that is rejected and was empty, the
            // password saved in the file is tried next. A rejected non-empty password throws
            // WrongPassword at once.
            if (!TestConnection(dataFilePath, password, out connectionString))
            {
                if (string.IsNullOrEmpty(password))
                {
                    if (!File.Exists(passwordFile))
                        throw new WrongPassword(); 

                    // Example: with an empty password on a protected database, the first
                    // TestConnection returns false, this line decrypts the saved password, and the
                    // second test opens the database.
                    password = LoadPasswordCSP(passwordFile);
                    if (!TestConnection(dataFilePath, password, out connectionString))
                        throw new WrongPassword(); 
                }
                else
                {
                    throw new WrongPassword(); 

                }
            }
            else if (!string.IsNullOrEmpty(password))
            {
                // A non-empty password that opened the database is saved again, so a later start
                // with an empty password can fall back to it.
                string mdpFile = Path.Combine(Path.GetDirectoryName(dataFilePath), PWD_FILE_NAME);
                SavePasswordCSP(mdpFile, password);
            }

            // The database layer starts with the full connection string built by TestConnection,
            // password included, and CheckAndUpdate runs after it.
            Com.EltaNex.Common.Db.Access.DbManager.InitDBLayer(Com.EltaNex.Common.Db.Access.ConnectionType.SqlServerCe.ToString(), 50, connectionString);
            Com.EltaNex.Common.Db.Access.DbManager.CheckAndUpdate();

            
            AppConfigManager.UserDataPath = Path.GetDirectoryName(dataFilePath);
            AppConfigManager.SetConnectionString(dataFilePath, "SQLServerCe");
        }

        /// <summary>
        /// Returns true when the connection opens, and false only for the two invalid-password
        /// native errors; every other exception reaches the caller. The first argument may be a
        /// plain file path or a complete connection string, and fullCn returns the string actually
        /// tried.
        /// </summary>
        static private bool TestConnection(string connectionString, string password, out string fullCn)
        {
            fullCn = connectionString;
            // Example: C:\Data\SEDB.sdf becomes Data Source = "C:\Data\SEDB.sdf"; Max Database
            // Size = 1024; temp file max size =  1024.
            if (!fullCn.Contains("Data Source"))
                fullCn = string.Format("Data Source = \"{0}\"; Max Database Size = {1}; temp file max size =  {2}", fullCn, MAX_DB_SIZE, MAX_TEMP_SIZE);

            // Skipped for an empty password, which tests the file as unprotected, and when the
            // string already contains a password key.
            if (!string.IsNullOrEmpty(password) && !fullCn.Contains("password"))
                fullCn = fullCn + "; password=" + password;

            try
            {
                using (SqlCeConnection connection = new SqlCeConnection(fullCn))
                {
                    // Opening is the whole test; the using block closes and disposes the
                    // connection either way.
                    connection.Open();
                }
                return true;
            }
            catch (SqlCeException ex)
            {
                int[] passwordErrors = new int[] { (int)SqlCeError.INVALIDPASSWORD, (int)SqlCeError.INVALIDPASSWORD35 };
                if (passwordErrors.Any(item => item == ex.NativeError))
                    return false;
                throw;
            }
        }

        #endregion public methods
    }
}
