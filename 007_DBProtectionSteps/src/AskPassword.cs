/*
 * Shows a password dialog and checks the typed password against the database in CONNECTION_STRING.
 * On success it stores the password under PASSWORD and moves to SavePasswordCSP. A wrong password
 * shows a warning and returns this same state, so Context.Request calls Handle again. The third
 * failure, or a cancelled dialog followed by a failure, throws instead.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace DBProtection.Steps
{
    class AskPassword : State
    {
        /// <summary>
        /// Failure count kept between calls; it survives because GetState hands back one shared
        /// instance per StateType.
        /// </summary>
        private int tries = 0;

        public override void Handle(Context ctx)
        {
            State next;

            if (ctx == null)
                throw new ArgumentNullException("ctx");

            if (ctx[Context.DataKey.CONNECTION_STRING] == null)
                throw new ArgumentException("CONNECTION_STRING is not set in context");

            string conn = (string)ctx[Context.DataKey.CONNECTION_STRING];
            try
            {
                AskPWDForm pwd = new AskPWDForm();
                
                if (ctx[Context.DataKey.MESSAGE] != null)
                    pwd.Message = ctx[Context.DataKey.MESSAGE].ToString();
                
                DialogResult res = pwd.ShowDialog();
                
                // Cancel jumps the count to the limit, so if the returned password is wrong the
                // increment below reaches 4 and the exception is thrown without a warning; a
                // correct password still proceeds.
                if (res == DialogResult.Cancel)
                    tries = State.NUMBER_OF_TRIES;
                
                string password = pwd.Password;
                if(Context.IsPasswordCorrect(conn, password))
                {
                    tries = 0;
                    ctx[Context.DataKey.PASSWORD] = password;
                    next = State.GetState(StateType.SavePasswordCSP);
                }
                else
                {
                    tries++;

                    if (tries < State.NUMBER_OF_TRIES)
                    {
                        MessageBox.Show(LocalizedString.Get("incorrect.password"), LocalizedString.Get("se_error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        next = State.GetState(StateType.AskPassword);
                    }
                    else
                        throw new Exception("Invalid password for data base");
                }
            }
            catch (Exception)
            {
                // Resetting before the rethrow lets a later run start with a full three tries.
                tries = 0;
                throw;
            }

            ctx.CurrentState = next;
        }
    }
}
