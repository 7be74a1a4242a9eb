/*
 * Checks that a report run built from a command, serialised and parsed back as it would cross the
 * tray pipe, keeps the command's id and input file, has no options or engine yet, and takes the
 * status it is given.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using GartaDex;
using GartaDex.Networking;
using Telrirex.Framework;
using Telrirex.TrayApplication.ViewModels;
using Xunit;

namespace Backend.Tests.TrayApplication
{
    /// <summary>
    /// The tray's report run: built from the command the add-in sends over the tray pipe.
    /// </summary>
    public class ReportRunViewModelTests
    {
        [Fact]
        public void ACommandFromThePipeBecomesAQueuedRunWithoutOptions()
        {
            // ToString gives the wire form of the command, and the string constructor parses it
            // back, as the tray does.
            var sent = new AutoPilotCommand { Id = "run-1", InputPath = "Sales.xlsx", RunInBackground = true }.ToString();

            var report = new ReportRunViewModel(new AutoPilotCommand(sent), false);
            report.UpdateStatus(ReportRunStatus.Pending);

            // The run's name is taken from the command's input path.
            Assert.Equal("Sales.xlsx", report.Name);
            Assert.Equal("run-1", report.Command.Id);
            Assert.Empty(report.Options);
            Assert.Null(report.NimbusApplication);
            Assert.Equal(ReportRunStatus.Pending, report.State.Status);
        }
    }
}
