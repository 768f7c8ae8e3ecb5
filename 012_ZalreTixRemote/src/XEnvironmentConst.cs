namespace ZalreTix.Remote
{
    /// <summary>
    /// Summary description for EnvironmentConstant.
    /// </summary>
    public class XEnvironmentConst
    {
        // common constant

        /// <summary>
        /// MAX_PATH
        /// </summary>
        public const int MAX_PATH = 255;

        /// <summary>
        /// MAX_NAME
        /// </summary>
        public const int MAX_NAME = 255;

        /// <summary>
        /// MAX_MESSAGE_SIZE
        /// </summary>
        public const int MAX_MESSAGE_SIZE = 255;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public XEnvironmentConst(){}
    }
}
