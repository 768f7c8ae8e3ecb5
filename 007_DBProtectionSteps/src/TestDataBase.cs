/*
 * Tries to open the database with CONNECTION_STRING, plus PASSWORD when one is set. A successful
 * open ends the run, and any SqlCe failure, not only a wrong password, moves to AskPassword.
 */
using System;
using System.Data.SqlServerCe;

namespace DBProtection.Steps
{
    class TestDataBase : State
    {
        public override void Handle(Context ctx)
        {
            if (ctx == null)
                throw new ArgumentNullException("ctx");

            // get connection string
            if (ctx[Context.DataKey.CONNECTION_STRING] == null)
                throw new ArgumentException("CONNECTION_STRING is not set in context");
            string strConn = (string)ctx[Context.DataKey.CONNECTION_STRING];
           
            // The empty default lets a context without PASSWORD test the connection string as it
            // stands.
            string pwd = "";
            if (ctx[Context.DataKey.PASSWORD] != null)
                pwd = (string)ctx[Context.DataKey.PASSWORD];

            if(!string.IsNullOrEmpty(pwd))
                strConn = Context.WithPassword(strConn, pwd);
            
            SqlCeConnection conn = null;
            State next = null;
            try
            {
                conn = new SqlCeConnection(strConn);
                conn.Open();
            }
            catch(SqlCeException)
            {
                // The connection is still disposed in finally before the next state is set.
                next = State.GetState(StateType.AskPassword);
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
            ctx.CurrentState = next;
        }
    }
}
