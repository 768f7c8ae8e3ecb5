/*
 * Base of the steps driven by Context.Request: each subclass reads what it needs from the context
 * and sets the next state. GetState creates at most one instance per StateType and caches it in a
 * static dictionary. States are therefore shared by every context, and fields such as
 * AskPassword's try counter persist between calls. LoadKeys gives the steps the RSA key pair kept
 * in a named CSP key container.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace DBProtection.Steps
{
    public enum StateType { CreateDatabase, SavePasswordCSP, AskPassword, LoadPasswordCSP, TestDataBase, CheckPWDRequired }

    public abstract class State
    {
        private static readonly Dictionary<StateType, State> dict = new Dictionary<StateType, State>();
        public static readonly int NUMBER_OF_TRIES = 3;

        /// <summary>
        /// handles the state
        /// </summary>
        /// <param name="ctx">context</param>
        public abstract void Handle(Context ctx);

        /// <summary>
        /// load keys from container
        /// </summary>
        /// <param name="container"></param>
        /// <param name="privateKey"></param>
        /// <param name="publicKey"></param>
        protected static void LoadKeys(string container, out string privateKey, out string publicKey)
        {
            // With a KeyContainerName, RSACryptoServiceProvider opens the named container and
            // creates a key pair in it if none exists yet, so calls with the same name return the
            // same keys.
            CspParameters cspParameters = new CspParameters();
            cspParameters.KeyContainerName = container;

            RSACryptoServiceProvider provider = new RSACryptoServiceProvider(cspParameters);
            // true exports the private parameters as well; false exports only modulus and
            // exponent.
            privateKey = provider.ToXmlString(true);
            publicKey = provider.ToXmlString(false);
        }

        /// <summary>
        /// get the corespondent class for state type
        /// </summary>
        /// <param name="type">state type</param>
        /// <returns></returns>
        public static State GetState(StateType type)
        {
            State result = null;
            if (dict.ContainsKey(type))
                result = dict[type];
            else
            {
                // A value outside the listed cases leaves result null, and that null is cached
                // too.
                switch (type)
                {
                    case StateType.CreateDatabase:
                        result = new CreateDatabase();
                        break;
                    case StateType.SavePasswordCSP:
                        result = new SavePasswordCSP();
                        break;
                    case StateType.AskPassword:
                        result = new AskPassword();
                        break;
                    case StateType.LoadPasswordCSP:
                        result = new LoadPasswordCSP();
                        break;
                    case StateType.TestDataBase:
                        result = new TestDataBase();
                        break;
                    case StateType.CheckPWDRequired:
                        result = new CheckPWDRequired();
                        break;
                }
                dict.Add(type, result);
            }
            return result;
        }
    }
}
