using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GartaDex;
using static Telrirex.Data.Shared.Nav.Resources.NavResources;

namespace Telrirex.Data.Shared.Nav;

/// <summary>
/// A Business Central Language Module - Used for Captions.
/// </summary>
internal class NavLanguageModule
{
    // Default value for saving the following settings
    public const string DefaultClosingDatePrefix = "C";
    public const string DefaultBooleanOptionString = "No,Yes";
    public const string DefaultDateFormulaUnitString = "C,D,WD,W,M,Q,Y";

    public static readonly DateTime BlankDateValue = new(1753, 1, 1);

    public const string LanguageModuleExtension = ".flm";

    // NAV blank date = 1753-01-01.
    // Should remain hardcoded, NOT refactored or dynamically derived.
    public const string DefaultBlankDate = "1/1/1753";
    private const string StxFilename = "fin.stx";

    // User specific settings.
    private string myClosingDatePrefix;
    private string myBooleanOptionString;
    private string myDateFormulaUnitString;

    // Backing values, call TableCaptions and FieldCaptions to get
    // the first time Lazy initialization
    private Dictionary<int, string> myTableCaptions;

    private LargeDictionary<int, LargeDictionary<int, string>>
        myFieldCaptions;

    private LargeDictionary<int, LargeDictionary<int, string>>
        myOptionStringCaptions;

    // Language module settings

    public string ClosingDatePrefix
    {
        get
        {
            // A null or empty value, including one never set by the stx file, falls back to the
            // default.
            if (string.IsNullOrEmpty(myClosingDatePrefix))
            {
                return DefaultClosingDatePrefix;
            }

            return myClosingDatePrefix;
        }
        private set => myClosingDatePrefix = value;
    }

    public string BooleanOptionString
    {
        get
        {
            if (string.IsNullOrEmpty(myBooleanOptionString))
            {
                return DefaultBooleanOptionString;
            }

            return myBooleanOptionString;
        }
        private set => myBooleanOptionString = value;
    }

    public string DateFormulaUnitString
    {
        get
        {
            if (string.IsNullOrEmpty(myDateFormulaUnitString))
            {
                return DefaultDateFormulaUnitString;
            }

            return myDateFormulaUnitString;
        }
        private set => myDateFormulaUnitString = value;
    }

    public Encoding OemEncoding { get; }
    public NavLanguageInfo Language { get; private set; }

    private Dictionary<int, string> TableCaptions =>
        myTableCaptions ?? (myTableCaptions = new Dictionary<int, string>());

    private LargeDictionary<int, LargeDictionary<int, string>>
        FieldCaptions =>
        myFieldCaptions ?? (myFieldCaptions =
            new LargeDictionary<int, LargeDictionary<int, string>>());

    private LargeDictionary<int, LargeDictionary<int, string>>
        OptionStringCaptions =>
        myOptionStringCaptions ??
        (myOptionStringCaptions =
            new LargeDictionary<int, LargeDictionary<int, string>>());

    /// <summary>Default constructor</summary>
    public NavLanguageModule(Stream lmStream, Stream stxStream,
        NavLanguageInfo language)
    {
        Language = language;

        // With NoLoadLanguage nothing is read and OemEncoding stays null, so every caption lookup
        // returns null and the settings return their defaults.
        if (!language.Equals(NavLanguageInfo.NoLoadLanguage))
        {
            OemEncoding = GetOEMEncoding(language.LCID);
            ReadLanguageModule(lmStream);
            ReadStx(stxStream);
        }
    }

    /// <summary>
    /// Retrieves the default locale ID from the stx file.
    /// Falls back to the current culture if the file does not contain it.
    /// </summary>
    /// <param name="navClientDirectory">Filepath to navClient</param>
    /// <param name="lcid">(OUTPUT) The default locale ID.</param>
    /// <returns>False if the stx file does not exist else true.</returns>
    public static bool TryGetDefaultLocaleId(string navClientDirectory,
        out int lcid)
    {
        lcid = 0;
        string stxFilename =
            Path.Combine(navClientDirectory, StxFilename);

        if (!File.Exists(stxFilename))
        {
            return false;
        }

        using (TextReader text = File.OpenText(stxFilename))
        {
            string scan = text.ReadLine();

            while (scan != null)
            {
                if (scan.StartsWith("00007-00002-080-0: "))
                {
                    // A trailing "//" comment is cut off before parsing. int.Parse throws if what
                    // remains is not a plain number.
                    scan = scan.Contains("//")
                        ? scan.Substring(0, scan.IndexOf("//"))
                        : scan;
                    lcid = int.Parse(
                        scan.Substring("00007-00002-080-0: ".Length).Trim());
                    return true;
                }

                scan = text.ReadLine();
            }
        }

        // No locale key in the file still counts as success, using the current culture's LCID.
        // False is returned only when the file is missing.
        lcid = CultureInfo.CurrentCulture.CompareInfo.LCID;

        return true;
    }

    public static NavLanguageModule Load(string navClientDirectory,
        string languageModuleDirectory, NavLanguageInfo language)
    {
        Stream stxStream = null;
        Stream lmStream = null;

        if (!language.Equals(NavLanguageInfo.NoLoadLanguage))
        {
            try
            {
                lmStream = OpenLanguageModule(navClientDirectory,
                    languageModuleDirectory, language.Code);

                // A module file on disk overrides the built-in resource of the same language code.
                if (lmStream == null)
                {
                    // Default to loading the built in language module.
                    lmStream = OpenDefaultLanguageModule(language.Code);
                }


                stxStream = OpenStxFile(navClientDirectory,
                    language.Code, out string _);
            }
            catch (Exception)
            {
                // The constructor has not taken ownership yet, so any stream opened before the
                // failure is closed here before rethrowing.
                if (lmStream != null)
                {
                    lmStream.Close();
                }

                if (stxStream != null)
                {
                    stxStream.Close();
                }

                throw;
            }
        }

        // Either stream may be null. A missing module or stx file just leaves those captions empty
        // rather than failing.
        return new NavLanguageModule(lmStream, stxStream, language);
    }

    /// <summary>
    /// Open the Language Module from one of 2 Sources. <para />
    /// First the user may be using a custom Language Module Directory. <para />
    /// Second the Language Code Sub Directory Under navClient. <para />
    /// </summary>
    private static Stream OpenLanguageModule(string navClientDirectory,
        string languageModuleDirectory, string languageCode)
    {
        // With no custom directory, the module is looked up in the language-code subfolder of the
        // client directory, the same folder that holds fin.stx.
        if (string.IsNullOrEmpty(languageModuleDirectory))
        {
            languageModuleDirectory =
                Path.Combine(navClientDirectory, languageCode);
        }

        // The language code becomes the file name. For example, "ENU" gives "ENU.flm".
        string languageModuleFilename =
            Path.ChangeExtension(languageCode, LanguageModuleExtension);
        string languageModulePath =
            Path.Combine(languageModuleDirectory, languageModuleFilename);

        if (File.Exists(languageModulePath))
        {
            return File.Open(languageModulePath, FileMode.Open,
                FileAccess.Read, FileShare.Read);
        }

        return null;
    }

    /// <summary>Attempt to load a built in language module.</summary>
    /// <param name="languageCode">If its a part of the build res's then return
    /// a stream for it.</param>
    /// <returns>Null if the language module is not part of the build
    /// resources else a binary stream that can be parsed.</returns>
    private static Stream OpenDefaultLanguageModule(string languageCode)
    {
        Stream lmStream = null;

        // The resource is looked up by the language code itself. Anything not stored as a byte
        // array counts as absent.
        if (ResourceManager.GetObject(languageCode) is byte[] moduleByteData)
        {
            lmStream = new MemoryStream(moduleByteData);
        }

        return lmStream;
    }

    private static Stream OpenStxFile(string navClientDirectory,
        string languageCode, out string stxPath)
    {
        string languageCodeSubDirectoryPath =
            Path.Combine(navClientDirectory, languageCode);
        stxPath = Path.Combine(languageCodeSubDirectoryPath, StxFilename);

        if (File.Exists(stxPath))
        {
            return File.Open(stxPath, FileMode.Open, FileAccess.Read,
                FileShare.Read);
        }

        return null;
    }

    /// <summary>
    /// Get a table caption by table number
    /// </summary>
    /// <param name="tableNumber">Numeric id for the table (includes offset)</param>
    /// <returns>Table Caption</returns>
    public string GetTableCaption(int tableNumber)
    {
        TableCaptions.TryGetValue(tableNumber, out string result);
        return result;
    }

    /// <summary>Get a field caption by table and field number.</summary>
    /// <param name="tableNumber">Numeric id for the table (includes offset).
    /// </param>
    /// <param name="fieldNumber">Numeric Id for the field.</param>
    /// <returns>Field Caption</returns>
    public string GetFieldCaption(int tableNumber, int fieldNumber)
    {
        string result = null;

        FieldCaptions.TryGetValue(tableNumber, out LargeDictionary<int, string> tableFieldCaptions);
        // Stays null when the table has no field captions at all.
        tableFieldCaptions?.TryGetValue(fieldNumber, out result);

        return result;
    }

    public string GetOptionStringCaption(int tableNumber, int fieldNumber)
    {
        string result = null;

        OptionStringCaptions.TryGetValue(tableNumber, out LargeDictionary<int, string> tableOptionCaptions);
        // Stays null when the table has no option string captions at all.
        tableOptionCaptions?.TryGetValue(fieldNumber, out result);

        return result;
    }

    public string ParseDateFormulaValue(string value)
    {
        string[] units = DateFormulaUnitString.Split(',');

        foreach (int unit in Enum.GetValues(typeof(NavDateFormulaUnits)))
        {
            // Each enum value is used both as the character to find and as a 1-based index into
            // units. Enum values must therefore run from 1 up to the number of comma-separated
            // units, or the index goes out of range. With the default string, value 2 maps to "D".
            value = value.Replace(Convert.ToString((char)unit),
                units[unit - 1]);
        }

        return value;
    }

    /// <summary>Helper to create an OEM encoding based on lcid.</summary>
    /// <param name="lcid">LCID</param>
    /// <returns>OEM Based Encoding</returns>
    private Encoding GetOEMEncoding(int lcid)
    {
        // Captions are decoded with the OEM code page of the language's culture. An LCID that .NET
        // does not know throws CultureNotFoundException.
        return Encoding.GetEncoding(new CultureInfo(lcid).TextInfo.OEMCodePage);
    }

    // Table Captions

    /// <summary>
    /// Add a Table Caption if not already present in the Dictionary
    /// </summary>
    /// <param name="tableNumber">Numberic Table ID (includes offset)</param>
    /// <param name="caption">Table Caption.</param>
    private void AddTableCaption(int tableNumber, string caption)
    {
        // The first caption wins. The language module is read before the stx file, so its captions
        // take precedence over stx captions for the same key.
        if (!TableCaptions.ContainsKey(tableNumber))
        {
            TableCaptions.Add(tableNumber, caption);
        }
    }

    // Field Captions

    /// <summary>Add a Table Field Caption if not already in the dictionary.</summary>
    /// <param name="tableNumber">Numeric ID (includes offset) for the table.</param>
    /// <param name="fieldNumber">Numeric Id for the table field.</param>
    /// <param name="caption">Field Caption</param>
    private void AddFieldCaption(int tableNumber,
        int fieldNumber, string caption)
    {
        // Make sure the table caption dictionary exists.
        FieldCaptions.TryAdd(tableNumber,
            () => new LargeDictionary<int, string>(),
            fieldCaptions =>
            {
                // Add a field caption.
                fieldCaptions.TryAdd(fieldNumber, () => caption);
            });
    }

    private void AddOptionStringCaption(int tableNumber, int fieldNumber,
        string caption)
    {
        OptionStringCaptions.TryAdd(tableNumber,
            () => new LargeDictionary<int, string>(),
            tableOptionCaptions =>
            {
                tableOptionCaptions.TryAdd(fieldNumber, () => caption);
            });
    }

    /// <summary>
    /// Read the settings from the stx file.
    /// This gets user specific settings like closing date formatting.
    /// </summary>
    /// <param name="stxStream">Stream for the language module fin.stx</param>
    private void ReadStx(Stream stxStream)
    {
        if (stxStream == null)
        {
            return;
        }

        // Disposing the reader also closes the stx stream.
        using (var rdr = new StreamReader(stxStream, OemEncoding))
        {
            ScanStxForCaptions(rdr);
        }
    }

    /// <summary>
    /// For each line in the Stx File check if it contains a table caption
    /// or a field caption.
    /// </summary>
    /// <param name="stxReader">
    /// Stream reader connected to the stx file.
    /// </param>
    private void ScanStxForCaptions(StreamReader stxReader)
    {
        // optionStr is carried from line to line so that continuation lines can extend it. It is
        // reset only when a caption line has a type below "2".
        string optionStr = string.Empty;

        string line = stxReader.ReadLine();

        while (line != null)
        {
            // The settings scans run on every line, independent of the caption handling, so a line
            // may feed both.
            ScanForClosingDatePrefix(line);
            ScanForBooleanOptionString(line);
            ScanForDateFormulaUnits(line);

            if (GetStxCaption(line, out int table, out int field,
                    out string caption, ref optionStr))
            {
                if (string.IsNullOrEmpty(optionStr))
                {
                    // This is a Table or Field Caption
                    if (field <= 0)
                    {
                        AddTableCaption(table, caption);
                    }
                    else
                    {
                        AddFieldCaption(table, field, caption);
                    }
                }
                else if (!optionStr.EndsWith(@"\"))
                {
                    AddOptionStringCaption(table, field, optionStr);
                }
            }

            line = stxReader.ReadLine();
        }
    }

    /// <summary>
    /// Stx lines have a fairly consistent format.
    /// TableCaption[6-10]FieldNumber[2]=Caption
    /// </summary>
    private bool GetStxCaption(string line, out int table,
        out int field, out string caption, ref string optionStr)
    {
        field = 0;
        caption = string.Empty;

        table = GetStxTableNumber(line);

        if (table <= 0)
        {
            return false;
        }

        if (StxLineContainsCaption(line))
        {
            field = GetStxFieldNumber(line);
            // The caption starts after the fixed 19-character key. Characters 6-7 are "00", 8 is
            // the line type, and 9-10 are the field number.
            caption = line.Substring(19);
            optionStr = GetStxOptionString(line, caption, optionStr);
        }

        return true;
    }

    private bool StxLineContainsCaption(string line)
    {
        // Lines shorter than 8 characters, or without "00" at 6-7, still count as a table match
        // but set no caption and leave optionStr unchanged.
        return line.Length >= 8 && line.Substring(6, 2) == "00";
    }

    private int GetStxTableNumber(string line)
    {
        if (line.Length > 5)
        {
            string tableNumber = line.Substring(0, 5);

            // Looking for tables in the range of 01901 thru 01999.
            if (tableNumber.CompareTo("01901") >= 0
                && tableNumber.CompareTo("01999") <= 0)
            {
                // Get the rest of the Id
                // this costs more but ensures the correct
                // number is always assigned.
                if (int.TryParse(tableNumber.Substring(3, 2), out int tbl))
                {
                    // Only the last two digits of the five-digit prefix are kept. For example,
                    // "01905" gives 5, which becomes 2000000005, the same offset table numbers
                    // used by GetTableCaption callers.
                    return 2000000000 + tbl;
                }
            }
        }

        return 0;
    }

    private int GetStxFieldNumber(string line)
    {
        if (line.Length >= 11)
        {
            _ = int.TryParse(line.Substring(9, 2), out int value);
            return value;
        }

        return 0;
    }

    private string GetStxOptionString(string line, string caption,
        string optionStr)
    {
        if (line.Length >= 9)
        {
            string value = line.Substring(8, 1);

            if (value == "2")
            {
                return caption;
            }

            if (value.CompareTo("2") > 0)
            {
                // A type above "2" continues the previous option string. Its last character (the
                // trailing backslash) is dropped and this line's caption is appended. optionStr
                // must not be empty here, or Substring throws.
                return optionStr.Substring(0, optionStr.Length - 1) + caption;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// In a closing date, we have a closing date prefix. This way the
    /// consumer knows that the date being represented is a closing date
    /// This is useful when dealing with dates on a calendar.
    /// </summary>
    /// <param name="line">Line in the stx file that contains the
    /// closing date prefix.</param>
    private void ScanForClosingDatePrefix(string line)
    {
        if (line.StartsWith("00046-00004-010-1:"))
        {
            // The key is 18 characters, followed by two separator characters. Only the single
            // character at index 20 is taken as the prefix.
            const int startIndex = 18 + 2;

            if (line.Length > startIndex)
            {
                ClosingDatePrefix = line.Substring(startIndex, 1);
            }
        }
    }

    /// <summary>
    /// Boolean option strings are basically a true false equivelant.
    /// A field formatted as option strings with two choices offers true/false
    /// semantics enabling filtering by true values rather than enumerated
    /// values.
    /// </summary>
    /// <param name="line">Line in the stx file that contains the
    /// false,true value.</param>
    private void ScanForBooleanOptionString(string line)
    {
        if (line.StartsWith("00133-01000-010-1:"))
        {
            // The value starts one character after the 18-character key and runs to the end of the
            // line, for example "No,Yes".
            const int startIndex = 18 + 1;

            if (line.Length > startIndex)
            {
                BooleanOptionString = line.Substring(startIndex);
            }
        }
    }

    /// <summary>
    /// Date Formula Units are the enumerated unit types for date formulars.
    /// </summary>
    /// <param name="line">Line in the stx file that contains the date
    /// formula units.</param>
    private void ScanForDateFormulaUnits(string line)
    {
        if (line.StartsWith("00046-00020-030-1:"))
        {
            // As with the boolean string, the whole rest of the line is kept. It must hold as many
            // comma-separated units as NavDateFormulaUnits has values.
            const int startIndex = 18 + 1;

            if (line.Length > startIndex)
            {
                DateFormulaUnitString = line.Substring(startIndex);
            }
        }
    }

    /// <summary>
    /// Read a nav language module, which contains localized strings both
    /// for the languge code and other represenations like "D" for day.
    /// </summary>
    /// <param name="lmStream">
    /// The stream connected to the 'flm' file.
    /// </param>
    private void ReadLanguageModule(Stream lmStream)
    {
        if (lmStream == null)
        {
            return;
        }

        // The whole module is held in memory. The (int) cast limits it to 2 GB, and a single Read
        // call is trusted to fill the buffer.
        var bytes = new byte[lmStream.Length];

        try
        {
            _ = lmStream.Read(bytes, 0, (int)lmStream.Length);
        }
        finally
        {
            // The module stream is always closed here, even if Read throws, so Load hands
            // ownership of it over for good.
            lmStream.Close();
        }

        ScanLanguageModuleForCaptions(bytes);
    }

    /// <summary>
    /// Scan the bytes of a language module file and dissect the contents.
    /// The fields will be ranked as followed.
    /// Byte 0 - 96 - Header is skipped.
    /// Tables Stored with type 84. (T)
    /// Table Attributes Stored with type 80. (P)
    /// Fields Stored with type 70. (F)
    /// </summary>
    /// <param name="bytes">
    /// Contents of a fin/modx.flm from Business Central.
    /// </param>
    private void ScanLanguageModuleForCaptions(byte[] bytes)
    {
        // The first 96 bytes are header. Each pass handles one tag run and its caption, and the
        // increment moves past the caption's terminator.
        for (int pos = 96; pos < bytes.Length; pos++)
        {
            // For each field type scan line until its exhausted.
            bool isLineScannable = GetLanguageModuleCaption(bytes, ref pos, out int tableNumber, out int fieldNumber, out int attribute);

            // Find the end of the caption. Zero terminated string.
            int startIndex = pos + 1;

            // This always runs, even for records that are not wanted, so that pos skips the
            // zero-terminated caption text. It stops on the terminator, and the outer loop's pos++
            // then steps past it.
            for (pos++; pos < bytes.Length && bytes[pos] != 0; pos++)
            {
                // Intentionally blank loop.
            }

            if (isLineScannable == false)
            {
                continue;
            }

            // Stash the caption.
            var caption = OemEncoding.GetString(bytes, startIndex,
                pos - startIndex);

            // The same 8629 attribute carries both table and field captions. A field number of
            // zero or less means the caption belongs to the table itself.
            switch (attribute)
            {
                case 8629:
                    // Table Caption
                    if (fieldNumber <= 0)
                    {
                        AddTableCaption(tableNumber, caption);
                        break;
                    }

                    AddFieldCaption(tableNumber, fieldNumber, caption);
                    break;

                case 8632:
                    // Option Strings
                    AddOptionStringCaption(tableNumber, fieldNumber, caption);
                    break;

                default:
                    // Not valid for captions.
                    break;
            }
        }
    }

    /// <summary>
    /// Scan the bytes of a language module file and dissect the caption,
    /// field number and attribute.
    /// 
    ///   Find +8629%00 Caption for Data Item
    ///   Find +8632%00 Option String
    ///   Find +8630%00 Object Caption
    ///   Find +8633%00 Alphabet
    /// </summary>
    /// <param name="bytes">
    /// Contents of a language module file.
    /// </param>
    /// <param name="pos">
    /// Position in the byte array to start looking for a caption. The consumer
    /// of this method will call this multiple times depending on the value of
    /// the return.
    /// </param>
    /// <param name="table">
    /// Data Item Table Number.
    /// </param>
    /// <param name="field">Field Number in Data Item.</param>
    /// <param name="attribute">
    /// Attribute Number - 8629 - Caption
    /// Attribute Number - 8632 - Option String
    /// Attribute Number - 8630 - Object Caption
    /// Attribute Number - 8633 - Alphabet
    /// </param>
    /// <returns>
    /// true - if this line is scannable
    /// false - all scannable parts of the row have been consumed and span the
    /// next row.
    /// </returns>
    private bool GetLanguageModuleCaption(byte[] bytes, ref int pos,
        out int table, out int field, out int attribute)
    {
        bool isLineScannable = false;
        table = field = attribute = 0;

        // Each record is a 1-byte tag and a 4-byte int in machine byte order. A zero byte ends the
        // tag run and marks the start of the caption, so on exit pos sits on that zero byte. The
        // Length - 1 bound stops at the last byte. ToInt32 still throws if fewer than 4 bytes
        // follow a tag.
        while (pos < bytes.Length - 1 && bytes[pos] != 0)
        {
            switch (bytes[pos])
            {
                // Table Number
                case 84:
                    table = BitConverter.ToInt32(bytes, pos + 1);
                    break;
                // Table Field Number
                case 70:
                    field = BitConverter.ToInt32(bytes, pos + 1);
                    break;
                // Table Field Attribute
                case 80:
                    attribute = BitConverter.ToInt32(bytes, pos + 1);
                    break;
                default:
                    // Its a line type which is not calcable!
                    // Stop calculating going to the next row.
                    isLineScannable = true;
                    break;
            }

            // 1 byte type followed by 4 byte int = 5 additional bytes.
            pos += 5;
        }

        // Returns true only when every tag in the run was 84, 70 or 80. Any other tag makes the
        // whole caption be skipped by the caller.
        return !isLineScannable;
    }
}
