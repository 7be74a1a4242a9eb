/*
 * Keeps process-wide platform settings stored as XML in the common application data folder. First
 * access creates the instance, loads defaults and then the file, and saves. Reload takes a
 * snapshot of the loaded state, so Save writes only when the settings have changed or the file is
 * missing. A corrupt file is moved aside and replaced with defaults, and an exception reports the
 * backup path.
 */
using System.IO;
using GartaDex.Attributes;

namespace GartaDex
{
    public class PlatformSettings
    {
        private const string PlatformSettingsFilename = "PlatformConfig.xml";
        private const string PlatformLogFilename = "Jet Platform Log - {0}.txt";

        #region Fields

        private static PlatformSettings myInstance;
        private JetXmlSerializer mySerializer;

        #endregion Fields

        #region Properties

        public static PlatformSettings Instance
        {
            get
            {
                if (myInstance == null)
                {
                    // myInstance is assigned before Reload runs, so the Instance reference in
                    // Reload's finally block returns this same object rather than recursing.
                    myInstance = new PlatformSettings();
                    myInstance.Reload();
                    myInstance.Save();
                }
                return myInstance;
            }
        }

        /// <summary>
        /// A shallow copy taken after each Reload; Save compares against it to detect changes.
        /// </summary>
        private PlatformSettings OriginalSettings { get; set; }

        [Serialize]
        public string PlatformEnvironmentTarget { get; set; } = "Production";

        public string TenantId { get; set; }

        public string ClientId { get; set; }

        public string Secret { get; set; }

        public int OrganizationId { get; set; }

        [Serialize]
        public bool Logging { get; set; }

        private JetXmlSerializer Serializer
        {
            get { return mySerializer ?? (mySerializer = new JetXmlSerializer()); }
        }

        #endregion Properties

        #region Constructors

        private PlatformSettings()
        {
            LoadDefaultValues();
        }

        #endregion Constructors

        #region Methods

        public static string GetSettingsFilePath()
        {
            var path = EnvironmentUtility.CommonApplicationDataPath;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return Path.Combine(path, PlatformSettingsFilename);
        }

        public static string GetLogFilePath(string processName)
        {
            var path = EnvironmentUtility.CommonApplicationDataPath;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return Path.Combine(path, string.Format(PlatformLogFilename, processName));
        }

        public void Reload()
        {
            try
            {
                // Values start from the defaults before the file is read.
                LoadDefaultValues();
                Serializer.Deserialize(GetSettingsFilePath(), this);
            }
            catch (SettingsFileException exc)
            {
                JetLogger.Instance.Log(exc);
                throw new CorruptSettingsFileBackedUpAndReplacedException(ReplaceCorruptSettings(), GetSettingsFilePath(), exc);
            }
            finally
            {
                OriginalSettings = Instance.MemberwiseClone() as PlatformSettings;
            }
        }

        public void Save()
        {
            var settingsPath = GetSettingsFilePath();

            // This reads as "file missing, or (file not in use and settings changed)", because &&
            // binds tighter than ||; a missing file is therefore written without consulting
            // OriginalSettings.
            if (!File.Exists(settingsPath) || !FileUtility.FileIsInUse(settingsPath) && !OriginalSettings.Equals(Instance))
                Serializer.Serialize(settingsPath, this);
        }

        /// <summary>
        /// Only PlatformEnvironmentTarget and Logging, the [Serialize] properties, take part;
        /// TenantId, ClientId, Secret and OrganizationId never affect equality or the change check
        /// in Save.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            var other = (PlatformSettings)obj;

            if (PlatformEnvironmentTarget != other.PlatformEnvironmentTarget)
                return false;

            if (Logging != other.Logging)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return PlatformEnvironmentTarget.GetHashCode() +
                   Logging.GetHashCode();
        }

        private void LoadDefaultValues()
        {
            PlatformEnvironmentTarget = "Production";
            Logging = false;
        }

        private string ReplaceCorruptSettings()
        {
            // The backup goes under ApplicationDataPath, while the settings file lives under
            // CommonApplicationDataPath; an older backup is deleted first because File.Move fails
            // when the destination already exists.
            var corruptSettingsFileName = Path.Combine(EnvironmentUtility.ApplicationDataPath, "Corrupt PlatformConfig.xml");

            if (File.Exists(corruptSettingsFileName))
                File.Delete(corruptSettingsFileName);

            File.Move(GetSettingsFilePath(), corruptSettingsFileName);

            LoadDefaultValues();
            // The original file was just moved away, so Save writes the defaults unconditionally,
            // even before OriginalSettings has been set on first load.
            Save();

            return corruptSettingsFileName;
        }

        #endregion Methods
    }

}
