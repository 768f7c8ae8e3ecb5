/*
 * Probes whether the database opens with the connection string as given. A successful open leaves
 * the next state null, which ends Context.Request. A SqlCe invalid-password error moves on to
 * LoadPasswordCSP, and any other SqlCe error, such as FILENOTFOUND, is rethrown.
 */
using System;
using System.Data.SqlServerCe;

namespace DBProtection.Steps
{
    public class CheckPWDRequired : State
    {
        public override void Handle(Context ctx)
        {
            State next = null;

            if (ctx == null)
                throw new ArgumentNullException("ctx");

            if (ctx[Context.DataKey.CONNECTION_STRING] == null)
                throw new ArgumentException("CONNECTION_STRING is not set in context");

            string connectionString = (string)ctx[Context.DataKey.CONNECTION_STRING];

            SqlCeConnection conn = null;

            try
            {
                conn = new SqlCeConnection(connectionString);
                conn.Open();
            }
            catch (SqlCeException ex)
            {
                if (ex.NativeError == (uint)SqlCeError.INVALIDPASSWORD)
                {
                    next = State.GetState(StateType.LoadPasswordCSP);
                }
                else
                    throw;
            }
            finally
            {
                // The connection is disposed on every path, including the rethrow.
                if (conn != null)
                    conn.Dispose();
            }

            ctx.CurrentState = next;
        }
    }
}
