/*
 * Runs one SQL batch, fixed when the object is built, on the connection handed to Process and
 * discards any rows it returns; ExecuteNonQuery needs that connection already open.
 */
using System;
using System.Data.SqlClient;

namespace Zenbevel.MsSql
{
    class DomainUserAction : InstanceAction
    {
        String SqlScript = String.Empty;
        
        public DomainUserAction(String sqlScript)
        {
            this.SqlScript = sqlScript;
        }

        public void Process(SqlConnection instanceConnection)
        {
            using (SqlCommand cmd = instanceConnection.CreateCommand())
            {
                cmd.CommandText = this.SqlScript;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
