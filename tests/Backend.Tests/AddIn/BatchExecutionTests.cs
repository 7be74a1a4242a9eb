/*
 * Exercises three parts of the batch run: the function location collection, which stores each
 * function by sheet and (column, row) and drops the ones in removed cells; the private literal
 * parser, reached through reflection; and the static batch context, whose disposal releases the
 * sheets it looked up. The context test needs no Excel: the nested Fake class stands in for the
 * worksheet, collection and workbook interfaces and answers each call by the method's name, so the
 * test can record which calls reach a sheet.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Telrirex.BatchExecution;
using Telrirex.Excel.Shared.Interfaces;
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

                // Locations come back as Point(column, row): the function added at row 5, column 2
                // reads as (2, 5). Removing column 3, which holds nothing, changes nothing, and
                // column 4 goes, so one location is left.
                Assert.Equal(new[] { new Point(2, 5) }, functions.GetJetFunctionLocations("Sheet1").ToArray());
            }
        }

        [Fact]
        public void A_number_in_a_batched_formula_is_read_the_same_under_any_culture()
        {
            // Formula text keeps the invariant decimal point, whatever the user's culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma for decimals and a dot to group thousands, so a
            // culture-bound parse of "1.5" would give 15.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The parser is private and static, so Invoke gets a null target.
                var parse = typeof(StaticFunctionToken).GetMethod("TryParseLiteral", BindingFlags.NonPublic | BindingFlags.Static);
                // The second slot takes the parser's out value; Invoke writes it back into this
                // array.
                var arguments = new object[] { new FunctionToken("1.5", FunctionTokenType.Operand, FunctionTokenSubtype.Number, 0), null };

                Assert.True((bool)parse.Invoke(null, arguments));
                Assert.Equal(1.5, arguments[1]);
            }
            finally
            {
                // Restored in finally so later tests on this thread keep their culture even when
                // an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Disposing_the_context_releases_the_worksheets_it_looked_up_by_name()
        {
            var disposed = new List<string>();
            // The name getter answers "Sheet1" so GetSheet can match it; every other call is
            // recorded and answers null.
            var sheet = Fake<IJetWorksheet>.Create(name =>
            {
                if (name == "get_Name")
                    return "Sheet1";
                disposed.Add(name);
                return null;
            });
            // The workbook's sheets enumerate this one sheet, and its report sheets enumerate
            // none.
            var sheets = Fake<IJetWorksheetCollection>.Create(name => name == "GetEnumerator" ? new List<IJetWorksheet> { sheet }.GetEnumerator() : null);
            var reportSheets = Fake<IJetWorksheetCollection>.Create(name => name == "GetEnumerator" ? new List<IJetWorksheet>().GetEnumerator() : null);
            var workbook = Fake<IJetWorkbook>.Create(name => name == "get_Worksheets" ? sheets : name == "get_ReportSheets" ? reportSheets : null);

            using (StaticBatchExecutionContext.Begin(workbook, null))
            {
                Assert.Same(sheet, StaticBatchExecutionContext.Current.GetSheet("Sheet1"));
            }

            // Dispose is the only call the sheet got besides its name, and it came once, when the
            // context ended.
            Assert.Equal(new[] { "Dispose" }, disposed);
        }

        /// <summary>
        /// Answers each call on the interface with the result for the method's name.
        /// </summary>
        private class Fake<T> : RealProxy
        {
            private readonly Func<string, object> myResult;

            /// <summary>
            /// RealProxy can only stand in for an interface or a MarshalByRefObject; each T used
            /// here is an interface.
            /// </summary>
            private Fake(Func<string, object> result) : base(typeof(T))
            {
                myResult = result;
            }

            /// <summary>
            /// The transparent proxy implements T and sends every call on it to Invoke below.
            /// </summary>
            public static T Create(Func<string, object> result) => (T)new Fake<T>(result).GetTransparentProxy();

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // The name decides the result, so a property getter arrives as "get_Name"; null
                // and 0 mean no out arguments.
                return new ReturnMessage(myResult(call.MethodName), null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
