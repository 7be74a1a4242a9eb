using System.Collections.Generic;
using Telrirex.Data.Nav.CFront;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// This interface represents a Jet C-Front Native client class object. It is used by
    /// the .NET managed wrapper class to enfore the interface that the Jet C-Front DLL provides.
    /// </summary>
    internal interface IJetFront
    {
        /// <summary>
        /// Gets the current company in an open database session.
        /// </summary>
        string CurrentCompany { get; }

        /// <summary>
        /// Turns off Native NAV error popup windows when using C-Front.
        /// MUST BE CALLED BEFORE ANY OTHER METHODS.
        /// </summary>
        bool HideErrors { get; set; }

        /// <summary>
        /// Gets version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Calculates the value of a flowfield within a record.
        /// </summary>
        /// <param name="hTable">The handle of an open table with <paramref name="fieldNumber"/>.</param>
        /// <param name="hRec">The handle of an open record with <paramref name="fieldNumber"/>.</param>
        /// <param name="fieldNumber">The number of the flowfield in <paramref name="hTable"/>.</param>
        void CalculateFlowField(int hTable, int hRec, int fieldNumber);

        /// <summary>
        /// Closes the active company in an open database session.
        /// </summary>
        void CloseCompany();

        /// <summary>
        /// Closes an open database session and frees the memory associated with it.
        /// </summary>
        void CloseDatabase();

        /// <summary>
        /// Closes an open table and frees the memory associated with it.
        /// </summary>
        /// <param name="hTable">The handle of the open table to close.</param>
        void CloseTable(int hTable);

        /// <summary>
        /// Copies the contents of a record structure into another record structure.
        /// </summary>
        /// <param name="hTable">The handle of an open table with <paramref name="hRec"/>.</param>
        /// <param name="hRec">The handle of a record structure to copy.</param>
        /// <returns>The handle of the copy of <paramref name="hRec"/>.</returns>
        int CopyRecord(int hTable, int hRec);

        /// <summary>
        /// Counts the total number of records in an open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <returns>The count of records in an open table.</returns>
        int CountRecords(int hTable);

        /// <summary>
        /// Evaluates <paramref name="fieldValue"/> against <paramref name="filter"/>.
        /// </summary>
        /// <param name="tableNumber">The C/AL pointer number of a NAV table.</param>
        /// <param name="fieldNumber">The field number of a NAV field in <paramref name="tableNumber"/>.</param>
        /// <param name="fieldValue">A NAV field value.</param>
        /// <param name="filter">A NAV filter string.</param>
        bool FilterMatchesValue(int tableNumber, int fieldNumber, object fieldValue, string filter);

        /// <summary>
        /// Finds the first record in a record set of an open table.
        /// The record set is defined by the filters set on the open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="hRec">The handle of a return code.</param>
        /// <returns>True or false.</returns>
        bool FindFirstRecord(int hTable, int hRec);

        /// <summary>
        /// Finds the last record in a record set of an open table.
        /// The record set is defined by the filters set on the open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="hRec">The handle of a return code.</param>
        /// <returns>True or false.</returns>
        bool FindLastRecord(int hTable, int hRec);

        /// <summary>
        /// Finds the next record in a record set of an open table.
        /// The record set is defined by the filters set on the open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="hRec">The handle of a return code.</param>
        /// <returns>True or false.</returns>
        bool FindNextRecord(int hTable, int hRec);

        /// <summary>
        /// Finds the previous record in a record set of an open table.
        /// The record set is defined by the filters set on the open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="hRec">The handle of a return code.</param>
        /// <returns>True or false.</returns>
        bool FindPreviousRecord(int hTable, int hRec);

        /// <summary>
        /// Finds the current record in a record set of an open table.
        /// The record set is defined by the filters set on the open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="hRec">The handle of a return code.</param>
        /// <returns>True or false.</returns>
        bool FindRecord(int hTable, int hRec);

        /// <summary>
        /// Finds a record in a record set of an open table by record number.
        /// The record set is defined by the filters set on the open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="hRec">The handle of a return code.</param>
        /// <param name="recordNumber">The position of a record within a record set
        /// defined by the filters on <paramref name="hTable"/>. The table must be
        /// sorted using its current key.</param>
        /// <returns>True or false.</returns>
        bool FindRecord(int hTable, int hRec, int recordNumber);

        /// <summary>
        /// Finds the first record within a record set of a table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="hRec">The handle of a return code.</param>
        /// <returns>True or false.</returns>
        bool FindRecordSet(int hTable, int hRec);

        /// <summary>
        /// Returns the handle for a record to the .NET garbage collector.
        /// </summary>
        /// <param name="hRec">The handle of a NAV record.</param>
        void FreeRecord(int hRec);

        /// <summary>
        /// Returns an array of the companies in a NAV SQL database.
        /// </summary>
        string[] GetCompanies();

        /// <summary>
        /// Returns the index key of a record.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        int[] GetCurrentKey(int hTable);

        /// <summary>
        /// Returns a dictionary of code, code caption values for Dimension tables like
        /// Global Dimension 1, Global Dimension 2, etc.
        /// </summary>
        /// <param name="dimTable">The table number we are querying the values for. </param>
        /// <param name="codeField">The field number of the code field that is passed to both the code table and our out dictionary</param>
        /// <param name="codeCaptionField">The field number of the caption field that is retreived from the code table and passed to our out dictionary</param>
        /// <returns>A dictionary object containing dimension table code/caption key value pairs.</returns>
        IEnumerable<KeyValuePair<string, string>> GetDimCodes(int dimTable, int codeField, int codeCaptionField);
        
        /// <summary>
        /// Returns the value of a field within a NAV record.
        /// </summary>
        /// <param name="hTable">The handle of an open table with <paramref name="fieldNumber"/>.</param>
        /// <param name="hRec">The handle of an open record with <paramref name="fieldNumber"/>.</param>
        /// <param name="fieldNumber">The number of a field to return.</param>
        object GetFieldData(int hTable, int hRec, int fieldNumber);

        /// <summary>
        /// Returns a NAV field option string.
        /// </summary>
        /// <param name="tableNumber">The C/AL pointer number of a NAV table.</param>
        /// <param name="fieldNumber">The field number of a NAV field in <paramref name="tableNumber"/>.</param>
        string GetFieldOptionString(int tableNumber, int fieldNumber);

        /// <summary>
        /// Returns the next index key of a record.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="currentKey">The value of the current key of a record.</param>
        int[] GetNextKey(int hTable, int[] currentKey);

        /// <summary>
        /// Returns the primary index key of a record.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        int[] GetPrimaryKey(int hTable);

        /// <summary>
        /// Returns a summed index key of a record.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="key">The value of a summed index key of a record.</param>
        int[] GetSumIndexFields(int hTable, int[] key);

        /// <summary>
        /// Returns a view of the records and fields of an open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="useFieldNames">Determines whether the view should list
        /// the field numbers or names.</param>
        string GetTableView(int hTable, bool useFieldNames);

        /// <summary>
        /// Sets the current company to <paramref name="company"/>.
        /// </summary>
        /// <param name="company">The name of company to make the current company.</param>
        void OpenCompany(string company);

        /// <summary>
        /// Opens a database session for a local database.
        /// </summary>
        /// <param name="database">The network path to a local database file and its filename.</param>
        /// <param name="netType">The NAV connection type to use.</param>
        /// <param name="cacheSize">The size of the NAV local cache.</param>
        /// <param name="commitCache">Determines whether the local cache is committed at end of session.</param>
        /// <param name="windowsAuthentication">Determines whether Windows user authentication is used.
        /// If <see langword="false"/>, then a custom user and password must be provided.</param>
        /// <param name="userId">The Windows or custom user ID used to open a connection to the
        /// database.</param>
        /// <param name="password">The password of <paramref name="userId"/>.</param>
        void OpenLocalConnection(string database, NavisionNetType netType, int cacheSize,
            bool commitCache, bool windowsAuthentication, string userId, string password);

        /// <summary>
        /// Opens a database session for a native database.
        /// </summary>
        /// <param name="serverName">The SQL Server instance name containing a native
        /// database.</param>
        /// <param name="netType">The type of NAV connection to use.</param>
        /// <param name="cacheSize">The size of the NAV local cache.</param>
        /// <param name="commitCache">Determines whether the local cache is committed at end of session.</param>
        /// <param name="windowsAuthentication">Determines whether Windows user authentication is used.
        /// If <see langword="false"/>, then a custom user and password must be provided.</param>
        /// <param name="userId">The Windows or custom user ID used to open a connection to the
        /// database.</param>
        /// <param name="password">The password of <paramref name="userId"/>.</param>
        void OpenNativeConnection(string serverName, NavisionNetType netType, int cacheSize,
            bool commitCache, bool windowsAuthentication, string userId, string password);

        /// <summary>
        /// Opens a database session for a SQL Server database.
        /// </summary>
        /// <param name="serverName">The SQL Server instance name containing
        /// <paramref name="database"/>.</param>
        /// <param name="database">The database containing native NAV company tables.</param>
        /// <param name="netType">The type of NAV connection to use.</param>
        /// <param name="cacheSize">The size of the NAV local cache.</param>
        /// <param name="commitCache">Determines whether the local cache is committed at end of session.</param>
        /// <param name="windowsAuthentication">Determines whether Windows user authentication is used.
        /// If <see langword="false"/>, then a custom user and password must be provided.</param>
        /// <param name="userId">The Windows or custom user ID used to open a connection to the
        /// database.</param>
        /// <param name="password">The password of <paramref name="userId"/>.</param>
        void OpenSqlConnection(string serverName, string database, NavisionNetType netType, int cacheSize,
            bool commitCache, bool windowsAuthentication, string userId, string password);

        /// <summary>
        /// Opens a record structure from an open table.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        int OpenRecord(int hTable);

        /// <summary>
        /// Opens a NAV table and returns its handle.
        /// </summary>
        /// <param name="tableNumber">A NAV table number.</param>
        int OpenTable(int tableNumber);

        /// <summary>
        /// Sets the index key of a record set.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="key">The value of the index key of the record set.</param>
        /// <remarks>Using the key on a SetCurrentKey function call will
        /// significantly affect the performance of the invoking program.
        /// </remarks>
        void SetCurrentKey(int hTable, int[] key);

        /// <summary>
        /// Sets the value of a NAV record field.
        /// </summary>
        /// <param name="hTable">The handle of an open table with <paramref name="fieldNumber"/>.</param>
        /// <param name="hRec">The handle of an open record with <paramref name="fieldNumber"/>.</param>
        /// <param name="fieldNumber">The number of the field with a value to set.</param>
        /// <param name="data">A valid value for the data type of <paramref name="fieldNumber"/>.</param>
        void SetFieldData(int hTable, int hRec, int fieldNumber, object data);
        
        /// <summary>
        /// Sets the value of a NAV Text (or other string) record field.
        /// </summary>
        /// <param name="hTable">The handle of an open table with <paramref name="fieldNumber"/>.</param>
        /// <param name="hRec">The handle of an open record with <paramref name="fieldNumber"/>.</param>
        /// <param name="fieldNumber">The number of the field with a value to set.</param>
        /// <param name="data">A valid value for the data type of <paramref name="fieldNumber"/>.</param>
        void SetFieldData(int hTable, int hRec, int fieldNumber, string data);

        /// <summary>
        /// Sets the value of a NAV field filter.
        /// </summary>
        /// <param name="hTable">The handle of an open table with <paramref name="fieldNumber"/>.</param>
        /// <param name="fieldNumber">The number of a field to set the filter of.</param>
        /// <param name="value">A valid NAV field filter string.</param>
        void SetFilter(int hTable, int fieldNumber, string value);

        /// <summary>
        /// Sets the path and executable file name of the NAV client application.
        /// </summary>
        /// <param name="clientDirectory">The network path to the NAV client application.</param>
        /// <param name="clientExeName">The filename and extension of the NAV client application.</param>
        void SetNavisionPath(string clientDirectory, string clientExeName);

        /// <summary>
        /// Sets a view for a table. This is saved to the database and is visible to
        /// open sessions of the NAV Windows client.
        /// </summary>
        /// <param name="hTable">The handle of an open table.</param>
        /// <param name="view">The view to set.</param>
        void SetTableView(int hTable, string view);

        /// <summary>
        /// Calculates the sum of all values in a field.
        /// </summary>
        /// <param name="hTable">The handle of an open table with <paramref name="fieldNumber"/>.</param>
        /// <param name="fieldNumber">The number of a valid numeric type field.</param>
        double SumFieldByIndex(int hTable, int fieldNumber);
        
        /// <summary>
        /// Disposes all other global objects and memory resources created (i.e. ends an active object connection to this DLL)
        /// </summary>
        void Dispose();
    }
}
