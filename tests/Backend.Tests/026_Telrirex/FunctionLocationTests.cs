using System.Drawing;
using System.Linq;
using Telrirex.BatchExecution;
using Xunit;

namespace Backend.Tests.AddIn
{
    /// <summary>
    /// The function locations of a report run (032), which the batch and the break-links step of
    /// the report manager read.
    /// </summary>
    public class FunctionLocationTests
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
    }
}
