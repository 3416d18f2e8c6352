/*
 * Contract for one unit of work run against one instance connection.
 */
using System.Data.SqlClient;

namespace Zenbevel.MsSql
{
    interface InstanceAction
    {
        void Process(SqlConnection instanceConnection);
    }
}
