/*
 * Collects the cells users fill in on report sheets and keys each by labels from the sheet, so
 * values can be written as XML or restored after a sheet is rebuilt. Row 1 tags columns and column
 * A tags rows as KeyName, Key or Data. Each cell where a Data row meets a Data column gets a key
 * with one field per Key column and one per Key row. UserDataCellCollection keeps load order for
 * enumeration plus a lookup by key, and rejects duplicate keys. RestoreTo reloads a sheet and
 * copies stored cells onto cells with equal keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Excel
{
    internal class UserData
    {
        /// <summary>
        /// Holds the tag positions found on one sheet. KeyNameRow and KeyNameColumn stay 0 until
        /// found, since sheet rows and columns start at 1. Each list is created on first access.
        /// </summary>
        private class UserDataInfo
        {
            private List<int> myKeyRows;
            private List<int> myKeyColumns;
            private List<int> myDataRows;
            private List<int> myDataColumns;

            public string SheetName
            {
                get; private set;
            }

            public int KeyNameRow
            {
                get; set;
            }

            public int KeyNameColumn
            {
                get; set;
            }

            public List<int> KeyRows
            {
                get { return myKeyRows ?? (myKeyRows = new List<int>()); }
            }

            public List<int> KeyColumns
            {
                get { return myKeyColumns ?? (myKeyColumns = new List<int>()); }
            }

            public List<int> DataRows
            {
                get { return myDataRows ?? (myDataRows = new List<int>()); }
            }

            public List<int> DataColumns
            {
                get { return myDataColumns ?? (myDataColumns = new List<int>()); }
            }

            public UserDataInfo(string sheetName)
            {
                if (sheetName == null)
                    throw new ArgumentNullException(nameof(sheetName));

                // After the null check above, this only rejects the empty string.
                if (string.IsNullOrEmpty(sheetName))
                    throw new ArgumentException("The user data sheet name cannot be empty.");

                SheetName = sheetName;
            }
        }

        public UserDataCellCollection DataCells
        {
            get; private set;
        }

        /// <summary>
        /// The constructor is private, so instances come only from LoadFrom, which has already
        /// checked the layout. A repeated key throws from the collection constructor.
        /// </summary>
        private UserData(IEnumerable<UserDataCell> dataCells)
        {
            DataCells = new UserDataCellCollection(dataCells);
        }

        /// <summary>
        /// All report sheets feed a single list, so a key repeated across two sheets is rejected as
        /// a duplicate.
        /// </summary>
        public static UserData LoadFrom(JetWorkbook workbook)
        {
            if (workbook == null)
                throw new ArgumentNullException("workbook");

            var dataCells = new List<UserDataCell>();
            foreach (JetWorksheet worksheet in workbook.ReportSheets)
            {
                LoadDataCells(worksheet, dataCells);
            }
            return new UserData(dataCells);
        }

        public static UserData LoadFrom(JetWorksheet worksheet)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");

            var dataCells = new List<UserDataCell>();
            LoadDataCells(worksheet, dataCells);
            return new UserData(dataCells);
        }

        /// <summary>
        /// Finds tag positions (columns, then rows), verifies them, and then builds cells column by
        /// column. For example, data rows 4 and 5 with data columns 3 and 4 add C4, C5, D4, D5 in
        /// that order.
        /// </summary>
        private static void LoadDataCells(JetWorksheet worksheet, List<UserDataCell> dataCells)
        {
            var info = new UserDataInfo(worksheet.Name);
            // Positions found in this array are later used both as array indices and as sheet
            // coordinates in worksheet.Cell.
            var values = worksheet.UsedRange.ValueList;
            LoadUserDataColumns(values, info);
            LoadUserDataRows(values, info);
            VerifyTags(info);

            for (var i = 0; i < info.DataColumns.Count; i++)
            {
                for (var j = 0; j < info.DataRows.Count; j++)
                {
                    var key = new UserDataKey();
                    var dataCell = worksheet.Cell(info.DataRows[j], info.DataColumns[i]);
                    // Column key fields are added before row key fields. If the same name appears
                    // in both, VerifyKeyField throws on the second one.
                    LoadColumnKeyFields(values, dataCell, info, key);
                    LoadRowKeyFields(values, dataCell, info, key);

                    dataCells.Add(new UserDataCell(key, dataCell));
                }
            }
        }

        /// <summary>
        /// XmlKeyElement is also the tag that marks Key rows and columns in the two loaders, so
        /// renaming it changes both the XML output and tag recognition.
        /// </summary>
        public const string XmlUploadElement = "Upload";
        public const string XmlVersionAttribute = "Version";
        public const string XmlUpdateElement = "Update";
        public const string XmlValueElement = "Value";

        public const string XmlKeyElement = "Key";
        public const string XmlNameAttribute = "Name";

        /// <summary>
        /// Example: key row 3 with KeyNameColumn 2 and data cell E7 takes the name from B3 and the
        /// value from E3. It records B3's absolute address, which a later duplicate-name message
        /// cites.
        /// </summary>
        private static void LoadRowKeyFields(object[,] values, IJetRange dataCell, UserDataInfo info, UserDataKey key)
        {
            for (var i = 0; i < info.KeyRows.Count; i++)
            {
                var keyRow = info.KeyRows[i];
                var keyFieldName = Convert.ToString(values[keyRow, info.KeyNameColumn]);
                object keyFieldValue = values[keyRow, dataCell.Column];
                VerifyKeyField(keyFieldName, dataCell, key, keyRow, info.KeyNameColumn);
                var keyFieldCell = dataCell.Parent.ReplicationCell(keyRow, info.KeyNameColumn);
                key.Fields.Add(keyFieldName, keyFieldValue, keyFieldCell.GetAddress(AddressMode.Absolute, false));
            }
        }

        /// <summary>
        /// Example: KeyNameRow 2 with key column 3 and data cell E7 takes the name from C2 and the
        /// value from C7, and records C2's address.
        /// </summary>
        private static void LoadColumnKeyFields(object[,] values, IJetRange dataCell, UserDataInfo info, UserDataKey key)
        {            
            for (var i = 0; i < info.KeyColumns.Count; i++)
            {
                var keyColumn = info.KeyColumns[i];
                var keyFieldName = Convert.ToString(values[info.KeyNameRow, keyColumn]);
                object keyFieldValue = values[dataCell.Row, keyColumn];
                VerifyKeyField(keyFieldName, dataCell, key, info.KeyNameRow, keyColumn);
                var keyFieldCell = dataCell.Parent.ReplicationCell(info.KeyNameRow, keyColumn);
                key.Fields.Add(keyFieldName, keyFieldValue, keyFieldCell.GetAddress(AddressMode.Absolute, false));
            }
        }

        /// <summary>
        /// Each tag is tested separately, so one column can be both Key and Data, and a second
        /// KeyName column throws. A1 is read by both loaders, so a KeyName tag there sets
        /// KeyNameColumn and KeyNameRow to 1.
        /// </summary>
        private static void LoadUserDataColumns(object[,] values, UserDataInfo info)
        {
            // GetUpperBound combined with a loop from 1 inclusive walks a 1-based array.
            var columnCount = values.GetUpperBound(1);
            for (var column = 1; column <= columnCount; column++)
            {
                var tagValue = Convert.ToString(values[1, column]);
                if (JetTags.ValueContainsTag(tagValue, "KeyName"))
                {
                    if (info.KeyNameColumn != 0)
                    {
                        throw new UserDataException(info.SheetName, StringResources.UserDataMultipleKeyNameColumnsMessage);
                    }
                    info.KeyNameColumn = column;
                }
                if (JetTags.ValueContainsTag(tagValue, XmlKeyElement))
                {
                    info.KeyColumns.Add(column);
                }
                if (JetTags.ValueContainsTag(tagValue, "Data"))
                {
                    info.DataColumns.Add(column);
                }
            }
        }

        private static void LoadUserDataRows(object[,] values, UserDataInfo info)
        {
            var rowCount = values.GetUpperBound(0);
            for (var row = 1; row <= rowCount; row++)
            {
                var tagValue = Convert.ToString(values[row, 1]);
                if (JetTags.ValueContainsTag(tagValue, "KeyName"))
                {
                    if (info.KeyNameRow != 0)
                    {
                        throw new UserDataException(info.SheetName, StringResources.UserDataMultipleKeyNameRowsMessage);
                    }
                    info.KeyNameRow = row;
                }
                if (JetTags.ValueContainsTag(tagValue, XmlKeyElement))
                {
                    info.KeyRows.Add(row);
                }
                if (JetTags.ValueContainsTag(tagValue, "Data"))
                {
                    info.DataRows.Add(row);
                }
            }
        }

        /// <summary>
        /// A sheet with no Data row and no Data column passes and yields no cells. Otherwise every
        /// check must hold, and the first failing one chooses the message; for example, a Data row
        /// with no Data column throws the missing-data-column message.
        /// </summary>
        private static void VerifyTags(UserDataInfo info)
        {
            if (info.DataRows.Count > 0 || info.DataColumns.Count > 0)
            {
                if (info.KeyRows.Count > 0 && info.KeyNameColumn == 0)
                {
                    throw new UserDataException(info.SheetName, StringResources.UserDataMissingKeyNameColumnMessage);
                }
                if (info.KeyColumns.Count > 0 && info.KeyNameRow == 0)
                {
                    throw new UserDataException(info.SheetName, StringResources.UserDataMissingKeyNameRowMessage);
                }
                if (info.KeyRows.Count == 0 && info.KeyColumns.Count == 0)
                {
                    throw new UserDataException(info.SheetName, StringResources.UserDataMissingKeyMessage);
                }
                if (info.DataRows.Count == 0)
                {
                    throw new UserDataException(info.SheetName, StringResources.UserDataMissingDataRowMessage);
                }
                if (info.DataColumns.Count == 0)
                {
                    throw new UserDataException(info.SheetName, StringResources.UserDataMissingDataColumnMessage);
                }
            }
        }

        /// <summary>
        /// Throws when a name cell is null or empty, citing the cell's relative address. It also
        /// throws when the key already has that name, citing the earlier and current absolute
        /// addresses.
        /// </summary>
        private static void VerifyKeyField(string keyFieldName, IJetRange dataCell, UserDataKey key, int keyRow, int keyColumn)
        {
            var worksheet = dataCell.Parent;
            if (string.IsNullOrEmpty(keyFieldName))
            {
                var trace = worksheet.ReplicationCell(keyRow, keyColumn);
                var message = string.Format(StringResources.UserDataMissingKeyNameMessage, trace.GetAddress(AddressMode.Relative, false));
                throw new UserDataException(worksheet.Name, message);
            }
            UserDataKey.KeyField existingKey;
            if (key.Fields.TryFindKeyField(keyFieldName, out existingKey))
            {
                var trace = worksheet.ReplicationCell(keyRow, keyColumn);
                var message = string.Format(StringResources.UserDataDuplicateKeyNameMessage, keyFieldName, existingKey.Address, trace.GetAddress(AddressMode.Absolute, false));
                throw new UserDataException(worksheet.Name, message);
            }
        }

        /// <summary>
        /// Reads the layout fresh from the target sheet, so cells are matched by key rather than by
        /// position. Every data cell is unlocked, even one with no match, and unmatched cells keep
        /// their values. The finally block re-protects the sheet only if Unprotect reported that it
        /// was protected, and it does so even when LoadFrom throws.
        /// </summary>
        public void RestoreTo(JetWorksheet worksheet)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            
            var protectedSheet = worksheet.Unprotect();
            try
            {
                var dataCells = LoadFrom(worksheet).DataCells;
                foreach (var dataCell in dataCells)
                {
                    dataCell.Range.Unlock();
                    JetRange range;
                    if (DataCells.TryFindRange(dataCell.Key, out range))
                    {
                        // The stored range from DataCells is the one Copy is called on, and the
                        // freshly loaded cell is passed to it.
                        range.Copy(dataCell.Range);
                    }
                }
            }
            finally
            {
                if (protectedSheet)
                {
                    worksheet.Protect();
                }
            }
        }

        /// <summary>
        /// Writes one Update element per cell in load order, containing the key's XML and then a
        /// Value element. No enclosing element is written here.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            foreach (var dataCell in DataCells)
            {
                writer.WriteStartElement(XmlUpdateElement);
                dataCell.Key.WriteXml(writer);
                var dataCellAsString = dataCell.Range.ValueString;
                var dataCellValue = dataCell.Range.Value;
                // DateTime values replace ValueString with DateUtility.DateTimeToString using a
                // null culture.
                if (dataCellValue is DateTime)
                {
                    var dataCellAsDate = (DateTime) dataCellValue;
                    dataCellAsString = DateUtility.DateTimeToString(dataCellAsDate, (CultureInfo)null);
                }
                
                writer.WriteElementString(XmlValueElement, dataCellAsString);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Enumerates the sequence exactly as given, and answers key lookups through a dictionary
        /// that uses UserDataKey's own Equals and GetHashCode.
        /// </summary>
        public class UserDataCellCollection : IEnumerable<UserDataCell>
        {
            private Dictionary<UserDataKey, JetRange> DataCellDictionary
            {
                get;
                set;
            }

            private IEnumerable<UserDataCell> DataCellList
            {
                get;
                set;
            }

            public int Count
            {
                get
                {
                    // This equals the number of cells, since the constructor throws on any
                    // repeated key.
                    return DataCellDictionary.Count;
                }
            }

            public UserDataCellCollection(IEnumerable<UserDataCell> dataCells)
            {
                // The sequence is stored as given and enumerated again by GetEnumerator, so a lazy
                // sequence is evaluated on each enumeration.
                DataCellList = dataCells ?? throw new ArgumentNullException("dataCells");
                
                DataCellDictionary = new Dictionary<UserDataKey, JetRange>();
                foreach (var dataCell in dataCells)
                {
                    // On a repeat, key holds the earlier cell's range, and the message cites both
                    // absolute addresses and the key's fields.
                    if (DataCellDictionary.TryGetValue(dataCell.Key, out var key))
                    {
                        var sheetName = dataCell.Range.Parent.Name;
                        var message = string.Format(StringResources.UserDataDuplicateKeyMessage, Environment.NewLine, key.GetAddress(AddressMode.Absolute, false), dataCell.Range.GetAddress(AddressMode.Absolute, false), dataCell.Key.Fields);
                        throw new UserDataException(sheetName, message);
                    }
                    DataCellDictionary.Add(dataCell.Key, dataCell.Range);
                }
            }

            public bool TryFindRange(UserDataKey key, out JetRange range)
            {
                return DataCellDictionary.TryGetValue(key, out range);
            }

            public IEnumerator<UserDataCell> GetEnumerator()
            {
                return DataCellList.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
