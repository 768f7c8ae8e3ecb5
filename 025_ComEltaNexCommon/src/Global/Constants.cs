using System;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Privide constants
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Max size of a SE packet.
        /// </summary>
        public const short SIZEMAX = 1450;
        /// <summary>
        /// Max data size inside a packet.
        /// </summary>
        public const short DATAMAX = 1190;
        /// <summary>
        /// Guid size within a packet.
        /// </summary>
        public const byte GUID_SIZE = 16;
        /// <summary>
        /// Byte used in construction of Elect Send Id packet
        /// </summary>    
        public const byte ELECTION_SENDID = 5;
        /// <summary>
        /// Byte used in construction of Election Leader Pulse packet
        /// </summary>
        public const byte ELECTION_LEADER_PULSE = 6;
        
    }
}
