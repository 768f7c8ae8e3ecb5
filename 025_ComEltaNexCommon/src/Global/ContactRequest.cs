using System;
using System.Collections.Generic;
using System.IO;
using Com.EltaNex.Common.Serialization;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Values placed in the properties dictionary must also be serializable, or serializing an
    /// instance fails.
    /// </summary>
    [Serializable]
    public class ContactRequest
    {
        private Guid peerId;
        private Int32 step;        
        private Guid toPeerId;         
        private Dictionary<string, object> properties;



        /// <summary>
        /// The dictionary is kept as passed, not copied, so later changes by the caller show
        /// through.
        /// </summary>
        public ContactRequest(Guid peerId, Int32 step, Guid toPeerId, Dictionary<string, object> properties)
        {
            this.peerId = peerId;
            this.step = step;
            this.toPeerId = toPeerId;
            this.properties = properties;
        }
        
        /// <summary>
        /// PeerId for which the contact must be done.
        /// </summary>
        public Guid PeerId
        {
            get { return this.peerId; }
            set { this.peerId = value; } 
        }

        /// <summary>
        /// Step to perform.
        /// </summary>
        public Int32 Step
        {
            get { return this.step; }
            set { this.step = value; } 
        }

        /// <summary>
        /// The peerId of the contact to join to performed the step.
        /// For example if the peer must received a file transfer request from another peer.
        /// Here we can specify the PeerId of this peer.
        /// </summary>
        public Guid ToPeerId
        {
            get { return this.toPeerId; }
            set { this.toPeerId = value; } 
        }

        /// <summary>
        /// Some property to store here.. 
        /// </summary>
        public Dictionary<string, object> Properties
        {
            get { return this.properties; }
            set { this.properties = value; } 
        }

        public void SetRawProperties(string props)
        {
            using (MemoryStream s = new MemoryStream(Convert.FromBase64String(props)))
            {

                // A payload that is not a string-to-object dictionary leaves properties null
                // rather than throwing; invalid Base64 throws before the stream is built.
                this.properties = SerializationHelper.DeserializeObject(s) as Dictionary<string, object>;
            }
        }
    }
}
