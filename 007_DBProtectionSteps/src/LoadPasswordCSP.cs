/*
 * Recovers the stored database password by decrypting the password file with the RSA key from the
 * named container and checking the result against the database. On success it stores the password
 * under PASSWORD and ends the run. A missing file, an undecryptable file or a wrong password
 * routes to AskPassword, with a MESSAGE key telling the dialog which case occurred.
 */
using System;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;


namespace DBProtection.Steps
{
    class LoadPasswordCSP : State
    {

        public override void Handle(Context ctx)
        {
            State next;
            
            if (ctx == null)
                throw new ArgumentNullException("ctx");  
            
            if (ctx[Context.DataKey.PASSWORD_FILE] == null)
                throw new ArgumentException("PASSWORD_FILE is not set in context");
                                   
            string pwdFile = (string)ctx[Context.DataKey.PASSWORD_FILE];

            if (string.IsNullOrEmpty(pwdFile))
                throw new ArgumentException("PASSWORD_FILE is empty in context");

            if (ctx[Context.DataKey.CSP_CONTAINER_NAME] == null)
                throw new ArgumentException("CSP_CONTAINER_NAME is not set in context");
            
            string container = (string)ctx[Context.DataKey.CSP_CONTAINER_NAME];            

            if (ctx[Context.DataKey.CONNECTION_STRING] == null)
                throw new ArgumentException("CONNECTION_STRING is not set in context");

            string conString = (string)ctx[Context.DataKey.CONNECTION_STRING];


            // No saved password yet, so the user must type one.
            if (!File.Exists(pwdFile))
            {
                ctx[Context.DataKey.MESSAGE] = "Message.DBPassword.Required";
                next = State.GetState(StateType.AskPassword);                
            }
            else
            {
                string privateKey;
                string publicKey;

                // Only the private key is used here; LoadKeys exports both.
                State.LoadKeys(container, out privateKey, out publicKey);

                string fileContent = File.ReadAllText(pwdFile);

                try
                {
                    // The file holds Base64 text. Bad Base64 throws FormatException, which asks
                    // for the password as a file that does not decrypt does.
                    byte[] encrypted = Convert.FromBase64String(fileContent);
                    // The 117 block size matters only to Encrypt; Decrypt always works in 128-byte
                    // blocks.
                    RSAHelper crypto = new RSAHelper(117);
                    byte[] decrypted = crypto.Decrypt(privateKey, encrypted, 0, encrypted.Length);
                    // Matches the UTF-8 encoding SavePasswordCSP applies before encrypting. An
                    // empty file decodes to an empty password, which IsPasswordCorrect tests
                    // against the connection string unchanged.
                    string pwd = Encoding.UTF8.GetString(decrypted);

                    if (Context.IsPasswordCorrect(conString, pwd))
                    {
                        ctx[Context.DataKey.PASSWORD] = pwd;
                        // Null ends Context.Request with the password in the context.
                        next = null;
                    }
                    else
                    {
                        // The file decrypted, but its password does not open the database.
                        ctx[Context.DataKey.MESSAGE] = "Message.DBPassword.Invalid";
                        next = State.GetState(StateType.AskPassword);
                    }
                }
                catch(CryptographicException)
                {
                    ctx[Context.DataKey.MESSAGE] = "Message.DBPassword.Required";
                    next = State.GetState(StateType.AskPassword);

                }
                catch(FormatException)
                {
                    ctx[Context.DataKey.MESSAGE] = "Message.DBPassword.Required";
                    next = State.GetState(StateType.AskPassword);
                }
            }

            ctx.CurrentState = next;
        }
    }
}
