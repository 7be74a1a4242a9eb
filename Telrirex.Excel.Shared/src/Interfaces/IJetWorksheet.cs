using System;
using System.Collections.Generic;
using GartaDex;

namespace Telrirex.Excel.Shared.Interfaces
{
    internal interface IJetWorksheet : IDisposable
    {
        #region New Methods

        /// <summary>
        /// Gets or sets the name of the <see cref="IJetWorksheet"/>.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the replication cell at the given row and column
        /// </summary>
        IJetRange ReplicationCell(int row, int column);

        /// <summary>
        /// Gets the cells range object.
        /// </summary>
        IJetRange Cells { get; }

        /// <summary>
        /// Duplicates the sheet in the collection.
        /// </summary>
        /// <param name="sheetName">Name of the duplicate sheet.</param>
        IJetWorksheet Duplicate(string sheetName);

        /// <summary>
        /// Adds the tage to the range.
        /// </summary>
        /// <param name="tag">The tag to add to the range.</param>
        /// <param name="translate">Whether or not the tag should be translated.</param>
        /// <param name="markAsJetWorksheet">Whether or not the containing sheet should be examined to
        /// see if it is a valid JetWorksheet.  This is used when adding the value tag which will mark
        /// the sheet as a valid JetWorksheet.</param>
        /// <param name="values">The values to be added to the tag.</param>
        void AddTag(string tag, bool translate, bool markAsJetWorksheet, params string[] values);

        /// <summary>
        /// Adds the tage to the range.
        /// </summary>
        /// <param name="tag">The tag to add to the range.</param>
        /// <param name="translate">Whether or not the tag should be translated.</param>
        /// <param name="values">The values to be added to the tag.</param>
        void AddTag(string tag, bool translate, params string[] values);

        /// <summary>
        /// Adds the tage to the range.
        /// </summary>
        /// <param name="tag">The tag to add to the range.</param>
        /// <param name="values">The values to be added to the tag.</param>
        void AddTag(string tag, params string[] values);

        /// <summary>
        /// Removes the tag value at the given index and returns it.
        /// </summary>
        string RemoveTagValue(int index, string tag);

        /// <summary>
        /// Removes the specified tag from the range.
        /// </summary>
        /// <param name="tag">The tag to be removed.</param>
        void RemoveTag(string tag);

        /// <summary>
        /// Gets the values of the given tag.
        /// </summary>
        /// <param name="tag">The tag to retrieve the values for.</param>
        /// <returns>The values of the tag.</returns>
        string[] GetTagValues(string tag);

        /// <summary>
        /// Gets whether or not the specified meta tag exists.
        /// </summary>
        /// <param name="tag">The tag to check for.</param>
        /// <returns><see lanword="true"/> if the tag is defined on the range; <see langword="false"/>
        /// otherwise.</returns>
        bool ContainsTag(string tag);

        /// <summary>
        /// Gets the parent workbook that this worksheet is in.
        /// </summary>
        IJetWorkbook Parent { get; }

        /// <summary>
        /// Returns a Range containing the rectangle and subranges between the given fromCell and toCell.
        /// </summary>
        IJetRange GetReplicationRange( IJetRange fromCell, IJetRange toCell );

        /// <summary>
        /// Gets a specific replication range
        /// </summary>
        /// <param name="address">Address of the range</param>
        /// <example>a1:a1,c4:c4,a1:a1</example>
        IJetRange GetReplicationRange(string address);

        /// <summary>
        /// Used range for this worksheet
        /// </summary>
        IJetRange UsedRange { get; }

        /// <summary>
        /// Checks if this <see cref="IJetWorksheet"/> is in dashboard mode.
        /// To be considered in dashboard mode, a sheet must have "&lt;&lt;+Auto&gt;&gt;" on A1 of the JetFormulaSheet.
        /// </summary>
        bool IsInDashboardMode();

        /// <summary>
        /// Activates the <see cref="IJetWorksheet"/>.
        /// </summary>
        void Activate();

        /// <summary>
        /// Deletes the sheet
        /// </summary>
        void Delete();

        /// <summary>
        /// Deletes the auto columns in the worksheet.
        /// </summary>
        void DeleteAutoColumns();

        /// <summary>
        /// Deletes auto hidden areas in the worksheet.
        /// </summary>
        void DeleteAutoHidden();

        /// <summary>
        /// Deletes the auto pictures.
        /// </summary>
        void DeleteAutoPictures();

        /// <summary>
        /// Deletes the auto rows in the worksheet.
        /// </summary>
        void DeleteAutoRows();

        /// <summary>
        /// Deletes the reserved range from the <see cref="IJetWorksheet"/>.
        /// </summary>
        void DeleteReservedRange();

        /// <param name="jetTablesOnly">boolean which if true will only remove tables that are marked as Jet tables
        /// <example>tableTag=tablename.JetTable</example></param>
        void DeleteTables(bool jetTablesOnly);

        /// <summary>
        /// Gets if the auto filters exist in the worksheet.
        /// </summary>
        bool AutoFiltersExist { get; }

        /// <summary>
        /// Gets all of the pivot table names in the worksheet.
        /// </summary>
        IEnumerable<string> GetPivotTableNames(string connectionName = "");

        /// <summary>
        /// Updates all pivot tables in the sheet.
        /// </summary>
        void UpdatePivotTables(bool throwException = true, bool supportsCubes = false);

        /// <summary>
        /// Gets the pivot cache index for the given pivot table name.
        /// </summary>
        /// <param name="pivotTableName">the name of the pivot table to find the cache index of.</param>
        /// <returns>Returns the index of the cachr <see langword="-1"/> if the cache does not exist</returns>
        int GetPivotCacheIndex(string pivotTableName);

        /// <summary>
        /// Gets a list of ranges containing all pivot tables.
        /// </summary>
        IJetRange[] GetPivotTableRanges();

        /// <summary>
        /// Checks if there is a JetOptions sheet in the workbook that contains the workbook of this function
        /// </summary>
        bool HasReportOptions();

        /// <summary>
        /// Tells whether the sheet is marked as user data.
        /// </summary>
        bool HasUserData();

        /// <summary>
        /// Gets the collection of worksheet names scoped to a particular worksheet
        /// </summary>
        IJetNamedRangeCollection Names { get; }

        /// <summary>
        /// Adds a table to a worksheet
        /// </summary>
        IJetListObject AddTable(string address, string name);

        /// <summary>
        /// Determines if the current sheet has a Table
        /// </summary>
        bool HasTable { get; }

        /// <summary>
        /// Determines if the worksheet has a PivotTable attached to the worksheet.
        /// </summary>
        bool HasLocalPivotTables { get; }

        /// <summary>
        /// Groups all the rows by the level specified (all rows AT the level specified will be visible and rows ABOVE the level will be hidden)
        /// </summary>
        void CollapseOutline(int visibleLevel);

        /// <summary>
        /// Determines whether the current worksheet contains the Jet "BreakAllExternalLinks" tag
        /// </summary>
        /// <returns>True if the tag is found, false otherwise.</returns>
        bool ContainsBreakLinksTag();

        /// <summary>
        /// Determines if the current workbook contains any of the given functions.
        /// </summary>
        bool ContainsFormulas(params string[] functionNames);

        /// <summary>
        /// Gets all charts in the current worksheet.
        /// </summary>
        IEnumerable<IJetChart> GetCharts();

        /// <summary>
        /// Saves the worksheet as an HTML file
        /// </summary>
        /// <param name="path">The target path to save the file</param>
        void SaveAsHtml(string path);

        /// <summary>
        /// Saves the worksheet as an CSV file
        /// </summary>
        /// <param name="path">The target path to save the file</param>
        void SaveAsCsv(string path);

        /// <summary>
        /// Saves the worksheet as an CSV file
        /// </summary>
        /// <param name="path">The target path to save the file</param>
        void SavePivotTableAsCsv(string path);

        /// <summary>
        /// Saves the worksheet as an TXT file
        /// </summary>
        /// <param name="path">The target path to save the file</param>
        void SaveAsTxt(string path);

        /// <summary>
        /// Marks the sheet as a jetworksheet
        /// </summary>
        void MarkAsJetWorksheet(bool? wasValuesTagRemoved = null);

        /// <summary>
        /// Reads the report options defined for this sheet.
        /// </summary>
        ReportOptionCollection GetReportOptions();

        /// <summary>
        /// Gets the max column for a worksheet
        /// </summary>
        int MaxColumns { get; }

        /// <summary>
        /// Gets the max row for a worksheet
        /// </summary>
        int MaxRows { get; }

        /// <summary>
        /// Gets the picture cells in the worksheet.
        /// </summary>
        PictureCellCollection PictureCells { get; }

        /// <summary>
        /// Deletes the "Edit In Word" Template.
        /// </summary>
        void DeleteEditWordTemplate();

        /// <summary>
        /// Updates the Word Template.
        /// </summary>
        void UpdateWordTemplate();

        /// <summary>
        /// Opens the word template and returns a Word Application
        /// </summary>
        object OpenWordTemplate();

        /// <summary>
        /// Restores the manual page breaks.
        /// </summary>
        void RestoreManualPageBreaks();

        /// <summary>
        /// Displays the page breaks.
        /// </summary>
        bool DisplayPageBreaks { get; set; }

        /// <summary>
        /// Determines if the worksheet has manual page breaks marked.
        /// </summary>
        /// <returns><c>true</c> if tagged, <c>false</c> otherwise.</returns>
        bool ManualPageBreaksMarked();

        /// <summary>
        /// True if the sheet is protected
        /// </summary>
        bool IsProtected { get; }

        /// <summary>
        /// Protects the sheet.
        /// </summary>
        void Protect();

        /// <summary>
        /// Returns whether the sheet was unprotected.
        /// </summary>
        bool Unprotect();

        /// <summary>
        /// Should the worksheet be made visible or hidden (very hidden)
        /// </summary>
        void Hide(bool veryHidden);

        /// <summary>
        /// Makes a hidden sheet visible again.
        /// </summary>
        void Show();

        /// <summary>
        /// Gets whether or not the <see cref="IJetWorksheet"/> is visible.
        /// </summary>
        bool Visible { get; }
        /// <summary>
        /// Copies the UseLocal formulas from the current sheet to the apply formulas to the given sheet.
        /// </summary>
        bool TryCopyFormulasTo(IJetWorksheet sheet, bool useLocal, bool useFallback);

        /// <summary>
        /// Searches the whole sheet for the first error cell that uses one of the named functions.
        /// </summary>
        IJetRange FindFirstError(IJetWorksheet formulaSheet, params string[] functionNames);

        /// <summary>
        /// Evaluates the given formula as a VBA expression and returns the result.
        /// </summary>
        /// <param name="formula">The formula to evaluate.</param>
        object Evaluate(object formula);

        /// <summary>
        /// Saves this sheet's formulas into the given sheet.
        /// </summary>
        void SaveFormulasTo(IJetWorksheet sheet);
        
        /// <summary>
        /// When useLocal is true, saves the formulas in their local form.
        /// </summary>
        void SaveFormulasTo(IJetWorksheet sheet, bool useLocal);

        /// <summary>
        /// Inserts a value into the tag at the given index.
        /// </summary>
        void InsertTagValue(int index, string tag, string value);

        void RemoveDrilldownButton();

        void RemoveAutoFilters();

        /// <summary>
        /// Shows the areas that were hidden automatically.
        /// </summary>
        void AutoUnhide();
        
        /// <summary>
        /// Hides the areas tagged for automatic hiding.
        /// </summary>
        void AutoHide();

        /// <summary>
        /// Resizes the sheet to fit its content.
        /// </summary>
        void AutoFit();

        #endregion
    }
}
