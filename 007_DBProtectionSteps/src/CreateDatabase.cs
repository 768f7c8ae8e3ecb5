/*
 * Creates the database file at DATABASE_PATH from the script at SCRIPT_PATH with the optional
 * PASSWORD. It then hides the file, stores a connection string for it in CONNECTION_STRING and
 * moves to SavePasswordCSP.
 */
using System;
using System.Resources;
using CeLib;
using Com.EltaNex.Common.ToolBox;

namespace DBProtection.Steps
{
    class CreateDatabase : State
    {
        public override void Handle(Context ctx)
        {
            if (ctx == null)
                throw new ArgumentNullException("ctx");   
         
            if (ctx[Context.DataKey.DATABASE_PATH] == null)
                throw new ArgumentException("DATABASE_PATH is not set in context", "ctx");
            
            string path = (string)ctx[Context.DataKey.DATABASE_PATH];

            if (ctx[Context.DataKey.SCRIPT_PATH] == null)
                throw new ArgumentException("SCRIPT_PATH is not set in context", "ctx");
            
            string script = (string)ctx[Context.DataKey.SCRIPT_PATH];

            string password = null;
            if (ctx[Context.DataKey.PASSWORD] != null)
                password =  (string)ctx[Context.DataKey.PASSWORD];

            // The two 1024 values match the Max Database Size and temp file max size put into the
            // connection string below.
            CeHelper.InstallCeDatabase(path, script, true, password, 1024, 1024);
            
            FileHelper.Hide(path);
            
            // The stored string carries no password; the password stays under its own key.
            string connString = string.Format("Data Source={0}; Max Database Size = 1024;  temp file max size = 1024", path);
            ctx[Context.DataKey.CONNECTION_STRING] = connString; 
            
            ctx.CurrentState = State.GetState(StateType.SavePasswordCSP);
        }
    }
}
