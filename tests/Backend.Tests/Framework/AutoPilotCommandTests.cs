/*
 * Checks the AutoPilot command line in both directions. Parsing splits switches, quoted paths and
 * parameter pairs. Writing with ToString gives text that parses back to the same output. The
 * checks cover malformed parameter lists and extra spaces.
 */
using GartaDex;
using Telrirex.Framework;
using Xunit;

namespace Backend.Tests.Framework
{
    /// <summary>
    /// The AutoPilot command line: the add-in writes it with ToString, AutoPilot and the scheduler
    /// read it back with the parsing constructor.
    /// </summary>
    public class AutoPilotCommandTests
    {
        /// <summary>
        /// A quoted path with a space, an e-mail list ending in a semicolon, a CC value without an
        /// @, a bare /S flag and two parameter pairs, one of them quoted.
        /// </summary>
        private const string CommandLine =
            "/M Pdf /I \"C:\\Reports\\Sales 2024.xlsx\" /O out.pdf /E \"a@mail.test;b@mail.test;\" /CC Recipients /S /P Year 2024 Region \"North East\"";

        [Fact]
        public void ParsesSwitchesQuotedPathsRecipientsAndParameterPairs()
        {
            var command = new AutoPilotCommand(CommandLine);

            Assert.Equal(AutoPilotModes.Pdf, command.Mode);
            Assert.Equal("C:\\Reports\\Sales 2024.xlsx", command.InputPath);
            Assert.Equal("out.pdf", command.OutputPath);
            // The trailing semicolon of the list is dropped.
            Assert.Equal("a@mail.test;b@mail.test", command.EmailList);
            // Without an @ the recipients name a range of the report.
            Assert.Equal("Recipients", command.EmailCcRange);
            // /S takes no value and sets SMTP sending.
            Assert.True(command.EmailUsingSmtp);
            Assert.Equal("2024", command.Parameters["Year"].Value);
            Assert.Equal("North East", command.Parameters["Region"].Value);
        }

        [Fact]
        public void AWrittenCommandParsesBackToTheSameCommand()
        {
            // Parse, write, parse again and write again: the two written strings must match, so
            // ToString is stable.
            var written = new AutoPilotCommand(CommandLine).ToString();

            var command = new AutoPilotCommand(written);

            Assert.Equal(written, command.ToString());
            Assert.Equal("C:\\Reports\\Sales 2024.xlsx", command.InputPath);
            Assert.Equal("North East", command.Parameters["Region"].Value);
        }

        [Fact]
        public void AParameterWithoutAValueIsRefused()
        {
            // After /P the tokens are read in name/value pairs; "Region" is left without a value,
            // so the constructor throws.
            Assert.Throws<BelroTiaException>(() => new AutoPilotCommand("/I in.xlsx /P Year 2024 Region"));
        }

        [Fact]
        public void AFlagSwitchAfterTwoSpacesIsStillRead()
        {
            // The /N flag is still recognized after a double space and turns off the report
            // attachment.
            var command = new AutoPilotCommand("/I in.xlsx  /N");

            Assert.Equal("in.xlsx", command.InputPath);
            Assert.False(command.AttachReportToEmail);
        }
    }
}
