/*
 * Persists the password from PASSWORD. It UTF-8 encodes the password, encrypts it in 117-byte
 * blocks with the public key of the named CSP container, writes the result as Base64 to
 * PASSWORD_FILE, hides the file and ends the run. LoadPasswordCSP reverses these steps with the
 * same container.
 */
using System;
using System.IO;
using System.Text;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.ToolBox;

namespace DBProtection.Steps
{
    public class SavePasswordCSP : State
    {
        public override void Handle(Context ctx)
        {
            State next = null;

            if (ctx == null)
                throw new ArgumentNullException("ctx");

            string pwd;

            if (ctx[Context.DataKey.PASSWORD] != null)
                pwd = (string)ctx[Context.DataKey.PASSWORD];
            else
                throw new ArgumentException("PASSWORD is not set in context");                        


            string container;
            if (ctx[Context.DataKey.CSP_CONTAINER_NAME] == null)
                throw new ArgumentException("CSP_CONTAINER_NAME is not set in context");
            
            container = (string)ctx[Context.DataKey.CSP_CONTAINER_NAME];

            if (ctx[Context.DataKey.PASSWORD_FILE] == null)
                throw new ArgumentException("PASSWORD_FILE is not set in context");

            string pwdFile = (string)ctx[Context.DataKey.PASSWORD_FILE];

            if (string.IsNullOrEmpty(pwdFile))
                throw new ArgumentException("PASSWORD_FILE is empty in context");

            string privateKey;
            string publicKey;

            State.LoadKeys(container, out privateKey, out publicKey);

            // An empty password encodes to no bytes, Encrypt returns an empty array and the file
            // is written empty.
            byte[] data = Encoding.UTF8.GetBytes(pwd);

            RSAHelper crypto = new RSAHelper(117);

            byte[] encrypted = crypto.Encrypt(publicKey, data, 0, data.Length);

            string fileContent = Convert.ToBase64String(encrypted);
            
            // Writing over a hidden file with WriteAllText fails with UnauthorizedAccessException,
            // so the Hidden flag is cleared first and set again after the write.
            if (File.Exists(pwdFile))
                File.SetAttributes(pwdFile, File.GetAttributes(pwdFile) & ~FileAttributes.Hidden);
            File.WriteAllText(pwdFile, fileContent);
            FileHelper.Hide(pwdFile);
            ctx.CurrentState = next;
        }
    }
}
