using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using Xunit;

namespace Backend.Tests
{
    /// <summary>No SQL Server runs on this machine: what connecting to the configured one fails with.</summary>
    internal static class Database
    {
        /// <summary>The first line of the connection's own SqlException message.</summary>
        internal static string ConnectFailure()
        {
            return Assert.ThrowsAny<SqlException>(() => new SqlConnection(ConfigHelper.GetDBConnectionValue()).Open()).Message.Split('\n')[0];
        }
    }
}
