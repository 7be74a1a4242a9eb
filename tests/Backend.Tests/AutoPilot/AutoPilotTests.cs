using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GartaDex;
using GartaDex.Networking;
using OfficeOpenXml;
using Telrirex.AutoPilot;
using Telrirex.Framework;
using Xunit;

namespace Backend.Tests.AutoPilot
{
    /// <summary>
    /// AutoPilot runs one command per process: the workbook through the report engine to its
    /// output, and, for a background run, tells the tray the outcome on the tray's status pipe: the
    /// command Id, the status and the error.
    /// </summary>
    [Collection("ActivationTokenManager")]
    public class AutoPilotProgramTests
    {
        [Fact]
        public void ABackgroundRunReportsItsOutcomeToTheTrayStatusPipe()
        {
            // Relative: on Unix an absolute path starts with the switch character.
            var missing = Guid.NewGuid() + ".xlsx";
            using (var tray = new TrayStatusPipe())
            {
                // A thread of its own: under a busy pool the tray would not be listening when AutoPilot connects.
                var received = Task.Factory.StartNew(() =>
                {
                    tray.Server.WaitForConnection();
                    return Tuple.Create(tray.Read<string>(), (AutoPilotMessageType)tray.Read<int>(), tray.Read<ExceptionInfo>());
                }, TaskCreationOptions.LongRunning);

                AutoPilotProgram.Run(new[] { "/I", missing, "/RUNINBACKGROUND", "/ID", "run-7" });

                Assert.True(received.Wait(10000));
                Assert.Equal("run-7", received.Result.Item1);
                Assert.Equal(AutoPilotMessageType.Error, received.Result.Item2);
                Assert.IsType<FileNotFoundException>(received.Result.Item3.Deserialize());
            }
        }

        [Fact]
        public void A_workbook_runs_with_the_option_given_and_the_others_default_to_its_output_and_the_run_is_logged()
        {
            // Relative: on Unix an absolute path starts with the switch character.
            var name = "AutoPilot" + Guid.NewGuid().ToString("N");
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sales = package.Workbook.Worksheets.Add("Sales");
                sales.Cells["B2"].Value = 5;
                sales.Cells["C2"].Formula = "B2*Options!C2";
                sales.Cells["D2"].Formula = "Options!C3&C2";
                ExcelWorksheet options = package.Workbook.Worksheets.Add("Options");
                options.Cells["B1"].Value = "Title";
                options.Cells["C1"].Value = "Value";
                options.Cells["A2"].Value = "Option";
                options.Cells["B2"].Value = "Rate";
                options.Cells["C2"].Value = 2;
                options.Cells["A3"].Value = "Option";
                options.Cells["B3"].Value = "Region";
                options.Cells["C3"].Value = "North";
                package.SaveAs(new FileInfo(name + ".xlsx"));
            }

            try
            {
                // Main starts each run with no log open.
                typeof(AutoPilotProgram).GetProperty("LogNames", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Stack<string>());
                AutoPilotProgram.Run(new[] { "/I", name + ".xlsx", "/O", name + "-out.xlsx", "/L", name, "/P", "Rate", "3" });

                using (var output = new ExcelPackage(new FileInfo(name + "-out.xlsx")))
                {
                    // Each option holds its own value: Rate the one given, Region its default.
                    Assert.Equal(3d, Convert.ToDouble(output.Workbook.Worksheets["Options"].Cells["C2"].Value));
                    Assert.Equal("North", output.Workbook.Worksheets["Options"].Cells["C3"].Value);
                    Assert.Equal(15d, Convert.ToDouble(output.Workbook.Worksheets["Sales"].Cells["C2"].Value));
                    Assert.Equal("North15", output.Workbook.Worksheets["Sales"].Cells["D2"].Value);
                }
                Assert.Contains("Report saved: " + name + "-out.xlsx", File.ReadAllText(Directory.GetFiles(name).Single()));
            }
            finally
            {
                File.Delete(name + ".xlsx");
                File.Delete(name + "-out.xlsx");
                if (Directory.Exists(name)) Directory.Delete(name, true);
            }
        }

        /// <summary>
        /// The tray's end of the status pipe with the tray's framing; PipeServer's Windows access
        /// rule is not supported by Mono's named pipes.
        /// </summary>
        private class TrayStatusPipe : PipeBase<NamedPipeServerStream>
        {
            public TrayStatusPipe() : base(9999, new[] { typeof(ExceptionInfo) })
            {
                Stream = new NamedPipeServerStream("BELROTIA_TRAY_STATUS_PIPE" + Environment.UserDomainName + Environment.UserName, PipeDirection.InOut, 1);
            }

            public NamedPipeServerStream Server => Stream;
        }
    }
}
