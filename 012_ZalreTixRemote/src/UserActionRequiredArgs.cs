/*
 * Event arguments naming the required user action as a server EventType, with a mutable parameter
 * dictionary. RemoteServer.UpdateClients sends them only to the client whose id equals ClientId,
 * or to every registered client when ClientId is Guid.Empty.
 */
using System;
using System.Collections.Generic;

namespace ZalreTix.Remote
{
    [Serializable]
    public class UserActionRequiredArgs : EventArgs
    {

        #region Member

        /// <summary>
        /// Unlike the other fields this one is settable, so the target client can change after
        /// construction.
        /// </summary>
        private Guid clientId;
        private readonly Server.EventType userAction;
        private readonly Dictionary<string, object> parameters;

        #endregion

        #region Ctors

        public UserActionRequiredArgs(Guid cId, Server.EventType userAction)
        {
            this.clientId = cId;
            this.userAction = userAction;
            this.parameters = new Dictionary<string, object>();
        }

        #endregion

        #region Properties

        public Server.EventType UserAction
        {
            get { return userAction; }
        }

        public Dictionary<string, object> Parameters
        {
            get { return parameters; }
        }

        public Guid ClientId
        {
            get
            {
                return this.clientId;
            }
            set
            {
                this.clientId = value;
            }
        }

        #endregion
    }
}
