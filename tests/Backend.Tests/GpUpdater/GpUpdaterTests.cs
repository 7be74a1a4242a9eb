using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Telrirex.GpUpdater;
using Xunit;

namespace Backend.Tests.GpUpdater
{
    public class GpUpdaterTests
    {
        [Fact]
        public void Installing_the_company_roles_goes_to_the_company_database_and_stops_where_no_SQL_Server_answers()
        {
            // No SQL Server runs here, and under Mono Microsoft.Data.SqlClient's net48 build can't load its
            // native network layer (SNI): the role job runs up to opening the company connection.
            var logItems = new List<LogItem>();
            string connectionString = "Data Source=127.0.0.1,1;Initial Catalog=TWO;User ID=sa;Password=x;Connect Timeout=2;Encrypt=False";

            Exception error = Record.Exception(() => new GpRoleUpdater().InstallCompanyRoles(true, true, true, connectionString, logItems));

            Assert.Contains("SqlConnection.Open", error.StackTrace);
            Assert.True(error is SqlException || error.GetBaseException() is DllNotFoundException, error.ToString());
            Assert.Empty(logItems);
        }
    }
}
