using System;

namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// A client's observer, published by the client and called by the server with every event
    /// (Update). It lives as long as the client process: its lease never ends.
    /// </summary>
    public abstract class RemoteClientObserver : MarshalByRefObject
    {
        private readonly Guid id;
        private readonly string name;

        protected RemoteClientObserver(Guid id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public Guid Id { get { return id; } }

        public string Name { get { return name; } }

        /// <summary>Answers when the client is alive; a dead client makes the remote call throw.</summary>
        public abstract void Ping();

        /// <summary>Called before each Update, so a dead client is found before the event is sent.</summary>
        public abstract void PingClient(int eventType, object args);

        public abstract void Update(EventType eventType, EventArgs args);

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
