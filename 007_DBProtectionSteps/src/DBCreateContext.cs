/*
 * Seeds a context for creating a new database with password, password file, database path, install
 * script and key container, and starts it at CreateDatabase, which leads to SavePasswordCSP.
 */
namespace DBProtection.Steps
{
    public class DBCreateContext: Context
    {
        public DBCreateContext(string password, string passwordFileName, string dbName, string installScript, string containerName)
        {
            this[Context.DataKey.PASSWORD] = password;
            this[Context.DataKey.PASSWORD_FILE] = passwordFileName;
            this[Context.DataKey.DATABASE_PATH] = dbName;
            this[Context.DataKey.SCRIPT_PATH] = installScript;
            this[Context.DataKey.CSP_CONTAINER_NAME] = containerName;
            CurrentState = State.GetState(StateType.CreateDatabase);    
        }
    }
}
