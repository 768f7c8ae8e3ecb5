/*
 * Seeds a context for application start with password file, key container and connection string,
 * and starts it at CheckPWDRequired.
 */
namespace DBProtection.Steps
{
    public class StartAppContext : Context
    {
        /// <summary>
        /// Reads and writes the PASSWORD_FILE entry, not PASSWORD.
        /// </summary>
        public string Password
        {
            get { return (string) this[DataKey.PASSWORD_FILE]; }
            set { this[DataKey.PASSWORD_FILE] = value; }
        }
        public StartAppContext(string passwordFile, string container, string connectionString)
        {
            this[DataKey.PASSWORD_FILE] = passwordFile;
            this[DataKey.CSP_CONTAINER_NAME] = container;
            this[DataKey.CONNECTION_STRING] = connectionString;
            this.CurrentState = State.GetState(StateType.CheckPWDRequired);
        }
    }
}
