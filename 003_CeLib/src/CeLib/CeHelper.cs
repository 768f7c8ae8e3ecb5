using System;
using System.Data.SqlServerCe;
namespace CeLib
{
    public class CeHelper
    {

        /// <summary>
        /// backup file
        /// </summary>
        /// <param name="filePath">Path of file</param>
        /// <returns>Backup file path</returns>
        public static string BackUpFile(string filePath, bool deleteSourceFile)
        {
            // A null or empty path, or a file that doesn't exist, is returned unchanged and
            // nothing is copied.
            string backupFilePath = filePath;
            if (!string.IsNullOrEmpty(filePath))
            {
                if (System.IO.File.Exists(filePath))
                {
                    string fileDir = System.IO.Path.GetDirectoryName(filePath);
                    // GetDirectoryName gives an empty string for a bare file name, so the search
                    // falls back to the current directory.
                    if (fileDir == string.Empty)
                        fileDir = ".";
                    string fileName = System.IO.Path.GetFileName(filePath);
                    string[] filesList = System.IO.Directory.GetFiles(fileDir, fileName + ".*");
                    // The suffix starts at the count of existing "name.*" files, padded to three digits,
                    // and moves up past any name already taken.
                    // With db.sdf, db.sdf.000 and db.sdf.001 present, the next backup is
                    // db.sdf.002.
                    int backUpIndex = filesList.Length;
                    while (System.IO.File.Exists(System.IO.Path.Combine(fileDir, string.Format("{0}.{1:0##}", fileName, backUpIndex))))
                        backUpIndex++;
                    string backUpFileName = string.Format("{0}.{1:0##}", fileName, backUpIndex);
                    backupFilePath = System.IO.Path.Combine(fileDir, backUpFileName);
                    if (deleteSourceFile)
                    {
                        // Overwrite is allowed here because the source is deleted next. If it
                        // weren't, a name already taken would stop the move.
                        System.IO.File.Copy(filePath, backupFilePath, true);
                        System.IO.File.Delete(filePath);
                    }
                    else
                        System.IO.File.Copy(filePath, backupFilePath);
                }
            }
            return backupFilePath;
        }

        /// <summary>
        /// Install SQL CE database
        /// </summary>
        /// <param name="ceDbPath">database path</param>
        /// <param name="installScript">installation script path</param>
        /// <param name="backUp">take backup of existing database before installing new one, if any</param>
        /// <param name="password">database password</param>
        /// <param name="maxDbSize">max database size, in MB</param>
        /// <param name="maxTempSize">max temp size, in MB</param>
        public static void InstallCeDatabase(string ceDbPath, string installScript, bool backUp, string password, int maxDbSize, int maxTempSize)
        {
            // The size values are written straight into the connection string as given, in MB.
            string connectionString = string.Format("Data Source = \"{0}\"; ; Max Database Size = {1}; temp file max size =  {2}",
                                                    ceDbPath, maxDbSize, maxTempSize);
            if (!string.IsNullOrEmpty(password))
            {
                connectionString += "; password=" + password;
            }
            SqlCeEngine engine = null;
            CmdScript cmd = null;
            try
            {
                // backup, if requested
                if (backUp)
                    BackUpFile(ceDbPath, true);
                engine = new SqlCeEngine(connectionString);
                engine.CreateDatabase();
                // The script runs against the database that was just created. CmdScript opens its
                // own connection.
                cmd = new CmdScript(connectionString, installScript);
                cmd.Execute();
            }
            finally
            {
                // The script connection is closed before the engine is disposed.
                if (cmd != null)
                    cmd.Dispose();
                if (engine != null)
                    engine.Dispose();
            }
        }

        /// <summary>
        /// Install SQL CE database
        /// </summary>
        /// <param name="ceDbPath">database path</param>
        /// <param name="installScript">installation script path</param>
        /// <param name="backUp">take backup of existing database before installing new one, if any</param>
        /// <param name="maxDbSize">max database size, in MB</param>
        /// <param name="maxTempSize">max temp size, in MB</param>
        public static void InstallCeDatabase(string ceDbPath, string installScript, bool backUp, int maxDbSize, int maxTempSize)
        {
            InstallCeDatabase(ceDbPath, installScript, backUp, null, maxDbSize, maxTempSize);
        }

        /// <summary>
        /// Convert byte array to string
        /// </summary>
        /// <param name="bytes">Byte array</param>
        /// <returns>Bytes as hexadecimal string</returns>
        public static string ConvertStringToHex(byte[] bytes)
        {
            System.Text.StringBuilder id = new System.Text.StringBuilder();
            if (bytes != null && bytes.Length > 0)
            {
                foreach (byte num in bytes)
                {
                    // Single-digit bytes are padded with a leading zero, so every byte gives
                    // exactly two lowercase hex characters. For example, 0x0A gives "0a".
                    if (num < 16) 
                        id.AppendFormat("0{0:x}", num); 
                    else
                        id.AppendFormat("{0:x}", num);
                }
            }
            return id.ToString();
        }
    }
}
