/*
 * Holds the shared data of a step run in a keyed dictionary and tracks the current and previous
 * State. Request drives the run: it calls Handle on the current state, each state sets the next
 * one, and the loop stops when one sets null. The static helpers build a connection string that
 * carries a password and test a password by opening the SQL Server CE database.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace DBProtection.Steps
{
    public delegate bool CheckPasswordCallBack(string connectionString, string password);

    /// <summary>
    /// Native error codes compared against SqlCeException.NativeError.
    /// </summary>
    public enum SqlCeError { INVALIDPASSWORD = 25028, FILENOTFOUND = 25046 }

    public class Context
    {
        public enum DataKey { PASSWORD, PASSWORD_FILE, DATABASE_PATH, CONNECTION_STRING, SCRIPT_PATH, CSP_CONTAINER_NAME, MESSAGE }
        private State currentState;
        protected State previousState;
        private readonly Dictionary<DataKey, object> data = new Dictionary<DataKey,object>();

        private Dictionary<DataKey, object> Data
        {
            get { return data; }
        }

        public object this[DataKey key]
        {
            get
            {
                // Missing keys read as null, so a stored null and an absent key look the same to
                // callers.
                if (!Data.ContainsKey(key))
                    return null;
                return Data[key];
            }
            set
            {
                // Setting adds or overwrites, so a key can be assigned any number of times.
                if (!Data.ContainsKey(key))
                    Data.Add(key, value);
                else
                    Data[key] = value;
            }
        }
        
        public State CurrentState
        {
            get { return currentState; }
            set
            {
                // Every assignment, including the null that ends a run, shifts the old state into
                // previousState.
                previousState = currentState;
                currentState = value;
            }
        }

        public State PreviousState
        {
            get { return previousState; }            
        }

        /// <summary>
        /// adds the password to the connection string with proper quoting
        /// </summary>
        internal static string WithPassword(string connectionString, string password)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // The builder parses and re-emits the string, quoting a value such as one containing
            // ';' so it cannot split into extra keywords; a null password becomes an empty one.
            builder["password"] = password ?? string.Empty;
            return builder.ConnectionString;
        }

        internal static bool IsPasswordCorrect(string connectionString, string password)
        {
            bool result = true;

            SqlCeConnection conn = null;
            try
            {
                string strConn = connectionString;
                // A null or empty password leaves the connection string untouched, so the open
                // tests whatever credentials it already holds.
                if(!string.IsNullOrEmpty(password))
                    strConn = WithPassword(strConn, password);
                conn = new SqlCeConnection(strConn);
                conn.Open();
            }
            catch (SqlCeException ex)
            {
                // Only the invalid-password code gives false; other SqlCe errors leave result
                // true, and non-SqlCe exceptions propagate.
                if (ex.NativeError == (int)SqlCeError.INVALIDPASSWORD)
                    result = false;                
            }           
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// check the given password
        /// </summary>
        /// <param name="password"></param>
        /// <returns>true if the password is ok</returns>
        public bool IsPasswordCorrect(string password)
        {            
            bool result = false;
            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(WithPassword((string)this[DataKey.CONNECTION_STRING], password));
                conn.Open();
                // Reached only when Open succeeds; any SqlCeException leaves false.
                result = true;
            }
            catch (SqlCeException ex)
            {
                if (ex.NativeError == (uint)SqlCeError.INVALIDPASSWORD)
                    result = false;
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }

            return result;
        }


        /// <summary>
        /// run steps until final state or until onlyOne is true
        /// </summary>
        /// <param name="onlyOne">specify if only a step </param>
        public void Request(bool onlyOne)
        {
            while (CurrentState != null)
            {
                // Exceptions from Handle leave Request unchanged; a step that sets CurrentState to
                // itself, as AskPassword does, runs again here.
                CurrentState.Handle(this);

                if (onlyOne)
                    return;
            }
        }

    }
}
