using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Telrirex.BatchExecution;
using Telrirex.Functions;
using Xunit;

namespace Backend.Tests.AddIn
{
    /// <summary>
    /// The batch execution (Telrirex.BatchExecution): the function locations of a report run, which the batch and the
    /// break-links step of the report manager read, and the formulas it batches.
    /// </summary>
    public class BatchExecutionTests
    {
        [Fact]
        public void Removing_cells_of_a_row_removes_each_one_that_holds_a_function()
        {
            using (var functions = new JetFunctionLocationCollection())
            {
                functions.Add("Sheet1", 5, 2);
                functions.Add("Sheet1", 5, 4);

                // Column 3 of row 5 holds no function.
                functions.RemoveCells("Sheet1", new[] { CellKey.Create("Sheet1", 5, 3), CellKey.Create("Sheet1", 5, 4) });

                Assert.Equal(new[] { new Point(2, 5) }, functions.GetJetFunctionLocations("Sheet1").ToArray());
            }
        }

        [Fact]
        public void A_number_in_a_batched_formula_is_read_the_same_under_any_culture()
        {
            // Formula text keeps the invariant decimal point, whatever the user's culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var parse = typeof(StaticFunctionToken).GetMethod("TryParseLiteral", BindingFlags.NonPublic | BindingFlags.Static);
                var arguments = new object[] { new FunctionToken("1.5", FunctionTokenType.Operand, FunctionTokenSubtype.Number, 0), null };

                Assert.True((bool)parse.Invoke(null, arguments));
                Assert.Equal(1.5, arguments[1]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
