using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using GartaDex;
using GartaDex.Networking;
using Telrirex.AutoPilot;
using Telrirex.Framework;
using Xunit;

namespace Backend.Tests.AutoPilot
{
    /// <summary>
    /// AutoPilot runs one command per process and, for a background run, tells the tray the
    /// outcome on the tray's status pipe: the command Id, the status and the error.
    /// </summary>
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
