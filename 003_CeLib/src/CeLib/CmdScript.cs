/*
 * Runs a script file of SQL statements against a SQL Server Compact database. The constructor
 * checks its arguments and opens the connection at once, and the connection stays open until
 * Dispose. Execute parses the file on its first call, then sends each statement in turn through
 * one command object. Dispose closes the connection if it is still open.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
namespace CeLib
{
    public class CmdScript : IDisposable
    {
        private readonly IDbConnection m_connection;
        private readonly string m_scriptPath;
        private readonly IList<string> m_commands;
        /// <summary>
        /// Guards Parse, so a repeated Execute reuses m_commands instead of reading the file again
        /// and adding every statement a second time.
        /// </summary>
        bool fileParsed = false;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="connectionString">database connection string</param>
        /// <param name="scriptPath">script file path</param>
        public CmdScript(string connectionString, string scriptPath)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new System.ArgumentNullException("connectionString", "Connection string is mandatory");
            if (string.IsNullOrEmpty(scriptPath))
                throw new System.ArgumentNullException("scriptPath", "script file name is mandatory");
            if (!System.IO.File.Exists(scriptPath))
                throw new System.IO.FileNotFoundException(string.Format("file '{0}' not found", scriptPath), scriptPath);
            m_connection = new SqlCeConnection(connectionString);
            // Opened only after all argument checks pass, so a failed check throws before any
            // connection exists.
            m_connection.Open();
            m_scriptPath = scriptPath;
            m_commands = new List<string>();
        }
        /// <summary>
        /// execute commands
        /// </summary>
        public void Execute()
        {
            Parse();
            IDbCommand command = null;
            try
            {
                command = m_connection.CreateCommand();
                foreach (var cmd in this.Commands)
                {
                    command.CommandText = cmd;
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                if (command != null) command.Dispose();
            }
        }
        /// <summary>
        /// parse script file
        /// </summary>
        private void Parse()
        {
            if (!fileParsed)
            {
                string fileContent = System.IO.File.ReadAllText(this.m_scriptPath);
                // Line breaks become spaces so a statement spanning lines stays one piece; "CREATE
                // TABLE t\r\n(a int);\r\n" splits into "CREATE TABLE t  (a int)" and a blank tail,
                // which the blank check below drops.
                fileContent = fileContent.Replace('\n', ' ');
                fileContent = fileContent.Replace('\r', ' ');
                string[] code = fileContent.Split(';');
                foreach (string cmd in code)
                {
                    // Kept pieces are added untrimmed.
                    if (!string.IsNullOrEmpty(cmd.Trim()))
                        m_commands.Add(cmd);
                }
                fileParsed = true;
            }
        }
        /// <summary>
        /// get list of commands
        /// </summary>
        public IList<string> Commands
        {
            // Empty until Execute has run Parse.
            get { return m_commands; }
        }
        #region Cleanup
        /// <summary>
        /// clean up
        /// </summary>
        public void Dispose()
        {
            if (m_connection != null && m_connection.State == ConnectionState.Open)
            {
                m_connection.Close();
            }
        }
        #endregion
    }
}
