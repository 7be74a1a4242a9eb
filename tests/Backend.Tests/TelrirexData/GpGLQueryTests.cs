/*
 * Checks which GL query class GpGLSqlQuery.CreateQuery picks for a parsed "what" string of a GP
 * source.
 */
using System;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Xunit;

namespace Backend.Tests.TelrirexData
{
    public class GpGLQueryTests
    {
        [Fact]
        public void GL_what_of_a_GP_source_picks_the_query_that_can_build_it()
        {
            // Only the chosen type matters, so the row delegate returns nothing. For example, ""
            // picks the balance query, "Budget" the budget query, a single name field the value
            // query, and "Accounts" or a segment the values query.
            Func<string, Type> route = what => GpGLSqlQuery.CreateQuery(new GpDataSourceSchema(),
                new GpGLInfo(GpGLUtility.ParseWhat(what)), sql => new object[0]).GetType();

            Assert.Equal(typeof(GpGLBalanceQuery), route(""));
            Assert.Equal(typeof(GpGLBudgetQuery), route("Budget"));
            Assert.Equal(typeof(GpGLValueQuery), route("AccountName"));
            Assert.Equal(typeof(GpGLValueQuery), route("CatName"));
            Assert.Equal(typeof(GpGLValuesQuery), route("Accounts"));
            Assert.Equal(typeof(GpGLValuesQuery), route("Seg2"));
        }
    }
}
