using System;
using System.IO;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.PeerService;

namespace ZalreTix.Server.State.Concrete
{
    /// <summary>
    /// No profile database in the data folder: waits for a client to name a folder holding one
    /// (StartDatabase), to create a profile (CreateDatabase) or to restore one (RestoreProfile).
    /// </summary>
    class WaitingForSEPathState : ServerState
    {
        static readonly WaitingForSEPathState instance = new WaitingForSEPathState();

        public static ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.WaitingForSEPath; }
        }

        public override bool CanChangeWorkingDirectory { get { return true; } }

        public override void UserConnect(Guid id, string name, IServerStateContext context)
        {
            OnUserActionRequired(new UserActionRequiredArgs(id, EventType.WorkingDirectoryNotFound));
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Trace("Waiting for the data folder");
            OnUserActionRequired(new UserActionRequiredArgs(Guid.Empty, EventType.WorkingDirectoryNotFound));
        }
    }

    /// <summary>
    /// The profile's database would not open with the password: waits for a client to propose one
    /// (ProposePassword).
    /// </summary>
    class WaitingPasswordState : ServerState
    {
        static readonly WaitingPasswordState instance = new WaitingPasswordState();

        public static ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.WaitingPassword; }
        }

        public override void UserConnect(Guid id, string name, IServerStateContext context)
        {
            OnUserActionRequired(new UserActionRequiredArgs(id, EventType.PasswordRequired));
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Trace("Waiting for the profile password");
            OnUserActionRequired(new UserActionRequiredArgs(Guid.Empty, EventType.WrongPassword));
        }
    }

    /// <summary>
    /// Creates the profile's database (the schema script install.sql beside the program) in the
    /// data folder the client gave, and the local peer that SEComponentInit commits.
    /// </summary>
    class CreatingDatabaseState : ServerState
    {
        static readonly CreatingDatabaseState instance = new CreatingDatabaseState();

        public static ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.CreatingDatabase; }
        }

        protected virtual IPeer CreatePeer(TransitionParameters p)
        {
            return PeerHelper.CreatePeer((string)p.GetValue("name"), (string)p.GetValue("email"), (string)p.GetValue("description"));
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            try
            {
                TransitionParameters p = transition.Parameters;
                string dataPath = (string)p.GetValue("data_path");
                Trace("Creating the profile database in " + dataPath);
                Directory.CreateDirectory(dataPath);
                string file = Path.Combine(dataPath, "SEDB.sdf");
                ZalreTix.Server.Persist.Storage.Get().Create(file, Path.Combine(context.ApplicationPath, "install.sql"),
                    (string)p.GetValue("name"), (string)p.GetValue("password"));

                context.StateInfo["se_path"] = dataPath;
                context.StateInfo["cnt_string"] = file;
                context.StateInfo["peer"] = CreatePeer(p);
                context.StateInfo["wan_reg"] = p.GetValue("wan_reg") is bool && (bool)p.GetValue("wan_reg");
                context.StateInfo["peer_certif"] = p.GetValue("peer_certif") is bool && (bool)p.GetValue("peer_certif");

                // The password is kept beside the database (Storage.Create), where ConnectingStorage reads it.
                context.OnEvent(new Transition(TransitionName.OK));
            }
            catch (Exception e)
            {
                OnAbort(context, e);
            }
        }
    }

    /// <summary>
    /// Creates the database as CreatingDatabase does, for a profile read back from a profile file
    /// (LoadProfileFromFile): the peer keeps its id and keys.
    /// </summary>
    class RestoringProfileState : CreatingDatabaseState
    {
        static readonly RestoringProfileState instance = new RestoringProfileState();

        public static new ServerState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.RestoringProfile; }
        }

        protected override IPeer CreatePeer(TransitionParameters p)
        {
            return (IPeer)p.GetValue("peer");
        }
    }
}
