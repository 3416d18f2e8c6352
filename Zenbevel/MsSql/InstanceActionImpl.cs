using System.Data.SqlClient;


namespace Zenbevel.MsSql
{
}
