/*
 * Defines a family of settings-file exceptions that share an abstract base holding the path of the
 * file involved. Each concrete type fixes its own message, either a constant or a format string
 * filled from its arguments. Some types expose extra details through properties or Data entries.
 * Path and the typed properties have private setters, so they are fixed once the constructor runs.
 */
using System;
using System.Xml;

namespace GartaDex
{
    /// <summary>
    /// Base for every settings-file error. Its two constructors differ only in whether an inner
    /// exception is attached, and both store the path unchanged, null included.
    /// </summary>
    internal abstract class SettingsFileException : BelroTiaException
    {
        public string Path { get; private set; }

        protected SettingsFileException( string message, string path ) : base( message )
        {
            this.Path = path;
        }

        protected SettingsFileException( string message, string path, System.Exception innerException ) : base( message, innerException )
        {
            this.Path = path;
        }
    }

    internal class InvalidSettingTypeException : SettingsFileException
    {
        /// <summary>
        /// {0} receives the unrecognised type text; for example, typeString "Widget" gives the
        /// message Invalid setting type 'Widget'.
        /// </summary>
        private const string InvalidSettingTypeMessageFormat = "Invalid setting type '{0}'.";

        public string TypeString { get; private set; }

        public InvalidSettingTypeException( string typeString, string path ) : base( string.Format( InvalidSettingTypeMessageFormat, typeString ), path )
        {
            this.TypeString = typeString;
        }
    }

    internal class CorruptSettingsFileException : SettingsFileException
    {
        private const string CorruptSettingsFileMessageFormat = "The Jet settings file '{0}' is corrupt.";
        /// <summary>
        /// Used only when an XmlException is supplied: {0} is the path, {1} a newline and {2} the
        /// parser's message, so the XML error appears on its own line.
        /// </summary>
        private const string CorruptSettingsFileWithErrorMessageFormat = "The Jet settings file '{0}' is corrupt. The following error was reported:{1}{2}";
        public CorruptSettingsFileException( string path ) : base( string.Format( CorruptSettingsFileMessageFormat, path ), path )
        {
        }

        /// <summary>
        /// Lets the caller supply the full message text; the path is still kept separately in Path.
        /// </summary>
        public CorruptSettingsFileException( string message, string path ) : base( message, path )
        {
        }

        /// <summary>
        /// innerException must be non-null because its Message is read while the text is built; it
        /// is also kept as InnerException.
        /// </summary>
        public CorruptSettingsFileException( string path, XmlException innerException )
            : base( string.Format( CorruptSettingsFileWithErrorMessageFormat, path, System.Environment.NewLine, innerException.Message ), path, innerException )
        {
        }
    }

    internal class InvalidSettingValueException : SettingsFileException
    {
        /// <summary>
        /// The value comes first and the setting name second, so ("Size", "-1", path) yields: The
        /// value '-1' is not valid for the Size setting.
        /// </summary>
        private const string InvalidSettingValueMessageFormat = "The value '{0}' is not valid for the {1} setting.";

        public string SettingName { get; private set; }

        public string SettingValue { get; private set; }

        public InvalidSettingValueException( string settingName, string value, string path ) : base( string.Format( InvalidSettingValueMessageFormat, value, settingName ), path )
        {
            this.SettingName = settingName;
            this.SettingValue = value;
        }
    }

    internal class SettingsDirectoryNotFoundException : SettingsFileException
    {
        /// <summary>
        /// Fixed message that does not contain the path; read Path to learn which directory was
        /// involved.
        /// </summary>
        private const string SettingsDirectoryNotFoundMessage = "Settings could not be saved.  The specified directory does not exist.";

        public SettingsDirectoryNotFoundException( string path, System.Exception innerException ) : base( SettingsDirectoryNotFoundMessage, path, innerException )
        {
        }
    }

    internal class SettingsNotSavedException : SettingsFileException
    {
        /// <summary>
        /// Fixed text with no path in it; the cause is only available through InnerException.
        /// </summary>
        private const string SettingsNotSavedMessage = "Settings could not be saved.";

        public SettingsNotSavedException( string path, System.Exception innerException ) : base( SettingsNotSavedMessage, path, innerException )
        {
        }
    }

    internal class SettingsFileCannotBeAccessedException : SettingsFileException
    {
        private const string SettingsFileCannotBeAccessedMessage = "The settings file could not be accessed.";

        public SettingsFileCannotBeAccessedException( string path, System.Exception innerException ) : base( SettingsFileCannotBeAccessedMessage, path, innerException )
        {
        }
    }

    internal class CorruptSettingsFileBackedUpAndReplacedException : SettingsFileException
    {
        private const string SettingsFileReplacedMessage = "The corrupt settings file was backed up and replaced with default settings.";
        /// <summary>
        /// The backup location goes into Data while the replaced file's path goes into Path, so the
        /// two can hold different files.
        /// </summary>
        private const string BackedUpFilePathKey = "BackedUpFilePath";

        public string BackedUpFilePath => (string)this.Data[BackedUpFilePathKey];

        /// <summary>
        /// Named arguments keep path (the settings file) apart from backedUpFilePath (where the
        /// corrupt copy was saved), since both are plain strings.
        /// </summary>
        public CorruptSettingsFileBackedUpAndReplacedException( string backedUpFilePath, string path, Exception innerException )
            : base( message: SettingsFileReplacedMessage, path: path, innerException: innerException )
        {
            this.Data[BackedUpFilePathKey] = backedUpFilePath;
        }
    }
}
