/*
 * Tests the add-in's settings singleton against its one settings file, then two static helpers.
 * The constructor deletes the file and reloads, so each test starts from defaults, and Dispose
 * deletes the file and the corrupt-file backup again. The settings tests cover a save and reload
 * round trip that keeps the SMTP password out of the file's plain text, a Save that writes nothing
 * when no compared setting changed, recovery from broken XML, export and import, and keeping a new
 * default ribbon item hidden. RibbonInfoTests and ErrorHandlerTests check the ribbon visibility
 * and link rules, message flattening and error handling.
 */
using System;
using System.IO;
using GartaDex;
using TalbeTia;
using Xunit;

namespace Backend.Tests.AddInBase
{
    /// <summary>
    /// The add-in settings live in one file (Settings.xml under the application data folder) and
    /// one singleton, so these tests run one after another.
    /// </summary>
    [Collection("JetSettings")]
    public class JetSettingsTests : IDisposable
    {
        /// <summary>
        /// Taken from JetSettings itself, so the tests read and delete the same file that Save
        /// writes and Reload reads.
        /// </summary>
        private static string SettingsPath => JetSettings.GetSettingsFilePath();

        /// <summary>
        /// Reload moves a broken settings file to this name; the corrupt-file test compares this
        /// path with the one the exception reports.
        /// </summary>
        private static string CorruptPath => Path.Combine(EnvironmentUtility.ApplicationDataPath, "Corrupt Settings.xml");

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with no settings file and
        /// with the singleton reloaded from that absence.
        /// </summary>
        public JetSettingsTests()
        {
            File.Delete(SettingsPath);
            JetSettings.Instance.Reload();
        }

        /// <summary>
        /// Runs after each test and removes both the saved file and the backup left by the
        /// corrupt-file test, so neither reaches the next test.
        /// </summary>
        public void Dispose()
        {
            File.Delete(SettingsPath);
            File.Delete(CorruptPath);
        }

        /// <summary>
        /// Save writes the server name as plain text but not the password. The in-memory changes
        /// made before Reload then show that all three values come back from the file, with the
        /// password decoded to Pa55word! again.
        /// </summary>
        [Fact]
        public void SavedSettingsLoadBackWithTheSmtpPasswordEncryptedInTheFile()
        {
            var settings = JetSettings.Instance;
            settings.SmtpServer = "smtp.example.test";
            settings.SmtpPassword = "Pa55word!";
            settings.LookupValueLimit = 123;
            settings.Save();

            var text = File.ReadAllText(SettingsPath);
            Assert.Contains("smtp.example.test", text);
            Assert.DoesNotContain("Pa55word!", text);

            settings.SmtpPassword = "changed in memory";
            settings.LookupValueLimit = 1;
            settings.Reload();

            Assert.Equal("Pa55word!", settings.SmtpPassword);
            Assert.Equal("smtp.example.test", settings.SmtpServer);
            Assert.Equal(123, settings.LookupValueLimit);
        }

        /// <summary>
        /// Login is left out of the comparison Save makes, so toggling only Login leaves the file
        /// text exactly as the first Save wrote it.
        /// </summary>
        [Fact]
        public void ChangingOnlyASettingLeftOutOfTheComparisonWritesNothing()
        {
            var settings = JetSettings.Instance;
            settings.Save();
            var before = File.ReadAllText(SettingsPath);

            settings.Login = !settings.Login;
            settings.Save();

            Assert.Equal(before, File.ReadAllText(SettingsPath));
        }

        [Fact]
        public void ACorruptFileIsMovedAsideAndReplacedByDefaults()
        {
            File.WriteAllText(SettingsPath, "<settings><not closed");

            // Reload throws only after it has moved the broken file aside, and the exception
            // carries the backup path.
            var error = Assert.Throws<CorruptSettingsFileBackedUpAndReplacedException>(() => JetSettings.Instance.Reload());

            Assert.Equal(CorruptPath, error.BackedUpFilePath);
            Assert.Equal("<settings><not closed", File.ReadAllText(CorruptPath));
            // A second Reload no longer throws and gives the default port this test expects.
            JetSettings.Instance.Reload();
            Assert.Equal(7090, JetSettings.Instance.ConfigurationServicePort);
        }

        [Fact]
        public void ImportKeepsTheMachineSettingsAndDropsTheSignIn()
        {
            var settings = JetSettings.Instance;
            // The new Guid in N form makes the temp file name unique for each run.
            var exported = Path.Combine(Path.GetTempPath(), "JetSettingsTests" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                settings.RefreshToken = "refresh";
                settings.LookupScanLimit = 4321;
                settings.Export(exported);
                Assert.Equal("refresh", settings.RefreshToken);

                var userId = Guid.NewGuid();
                settings.CEIPUserId = userId;
                settings.LookupScanLimit = 1;
                settings.RefreshToken = "signed in";
                // After the import, LookupScanLimit is back to the exported 4321, CEIPUserId keeps
                // the value set after the export, and the token is empty rather than either
                // refresh or signed in.
                settings.Import(exported);

                Assert.Equal(4321, settings.LookupScanLimit);
                Assert.Equal(userId, settings.CEIPUserId);
                Assert.Equal(string.Empty, settings.RefreshToken);
                // Importing a missing file throws BelroTiaException and changes nothing, so the
                // limit stays 4321.
                Assert.Throws<BelroTiaException>(() => settings.Import(exported + ".missing"));
                Assert.Equal(4321, settings.LookupScanLimit);
            }
            finally
            {
                File.Delete(exported);
            }
        }

        [Fact]
        public void ANewDefaultRibbonItemIsShownOnceAndStaysHiddenWhenTheUserHidesIt()
        {
            var settings = JetSettings.Instance;
            // On a fresh file RunInBackground is visible.
            Assert.True(settings.IsRibbonItemVisible(RibbonItems.RunInBackground));

            settings.HideRibbonItem(RibbonItems.RunInBackground);
            settings.Save();
            settings.Reload();
            Assert.False(settings.IsRibbonItemVisible(RibbonItems.RunInBackground));

            // A file from before the item was introduced has not recorded it as handled yet.
            settings.NewDefaultRibbonItems &= ~(long)RibbonItems.RunInBackground;
            // With its bit cleared, the reloaded settings treat RunInBackground as new again and
            // show it, despite the earlier hide.
            settings.Save();
            settings.Reload();
            Assert.True(settings.IsRibbonItemVisible(RibbonItems.RunInBackground));
        }
    }

    public class RibbonInfoTests
    {
        [Fact]
        public void CoreItemsCanNeverBeHiddenAndFullProductItemsCanOutsideExpress()
        {
            // Login and Help are never editable, while Upload is editable exactly when the product
            // is not Express.
            Assert.False(RibbonInfo.IsVisibilityEditable(RibbonItems.Login));
            Assert.False(RibbonInfo.IsVisibilityEditable(RibbonItems.Help));
            Assert.Equal(!ProductManager.Instance.IsExpress, RibbonInfo.IsVisibilityEditable(RibbonItems.Upload));
        }

        [Fact]
        public void AddInLinksMatchByFileNameIgnoringCase()
        {
            // The XLL check accepts a file name in different case and rejects an .xlam file; the
            // XLAM check throws on null rather than answering false.
            Assert.True(RibbonInfo.IsTelrirexXllLink(@"C:\Program Files\Add-in\belrotia.XLL"));
            Assert.False(RibbonInfo.IsTelrirexXllLink(@"C:\Program Files\Add-in\BelroTia.xlam"));
            Assert.Throws<ArgumentNullException>(() => RibbonInfo.IsTelrirexXlamLink(null));
        }
    }

    public class ErrorHandlerTests
    {
        [Fact]
        public void NestedAggregateMessagesAreFlattenedOnePerLine()
        {
            var error = new AggregateException(new Exception("first"), new AggregateException(new Exception("second"), new Exception("third")));

            // The leaf messages come out in order, one per line, and the messages of the
            // aggregates themselves are not in the text.
            Assert.Equal(string.Join(Environment.NewLine, "first", "second", "third"), ErrorHandler.GetErrorMessage(error));
        }

        [Fact]
        public void HandlingRecordsTheErrorForwardsItAndClearsTheShowFlag()
        {
            Exception forwarded = null;
            // A recording delegate replaces the analytics sender, and the show flag is set, so the
            // test can see what Handle changes.
            ErrorHandler.SendAnalyticsEvent = e => forwarded = e;
            ErrorHandler.ShowErrors = () => false;
            ErrorHandler.ShowNextError = true;
            try
            {
                var error = new InvalidOperationException("boom");
                ErrorHandler.Handle(error);

                Assert.Same(error, ErrorHandler.LastError);
                Assert.Same(error, forwarded);
                ErrorHandler.ShowErrors = null;
                Assert.False(ErrorHandler.ShowNextError);
            }
            finally
            {
                // ErrorHandler's delegates are static, so they are reset here for the tests that
                // follow.
                ErrorHandler.SendAnalyticsEvent = null;
                ErrorHandler.ShowErrors = null;
            }
        }
    }
}
