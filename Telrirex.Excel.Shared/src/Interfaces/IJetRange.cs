using System;
using System.Collections.Generic;
using System.Drawing;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Excel.Shared.Models;
using GartaDex;

// ReSharper disable InconsistentNaming
namespace Telrirex.Excel.Shared.Interfaces
{
    /// <summary>
    /// Wraps a spreadsheet range; callers must dispose every range they obtain, including ones
    /// returned from members.
    /// </summary>
    internal interface IJetRange : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the range at the given area.
        /// </summary>
        IJetRange this[int row, int column, bool @unchecked = false] { get; }

        /// <summary>
        /// Gets the number of cells in the range.
        /// </summary>
        long Count { get; }

        /// <summary>
        /// Gets the parent worksheet for the range.
        /// </summary>
        IJetWorksheet Parent { get; }

        /// <summary>
        /// Gets the first row of the range.
        /// </summary>
        int Row { get; }

        /// <summary>
        /// Gets or sets the number format for the cell.
        /// </summary>
        string NumberFormat { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Gets the formula as a string
        /// </summary>
        string FormulaString { get; }

        /// <summary>
        /// Gets the local formulas as a multi-dimensional array.
        /// </summary>
        object[,] FormulaLocalList { get; }

        /// <summary>
        /// Gets the First Column
        /// </summary>
        int Column { get; }
        #endregion

        /// <summary>
        /// Gets the address of the specified range.
        /// </summary>
        /// <param name="addressMode">
        /// Whether address should be "normal" A1 style or RowColumn mode. Default is 'normal' mode
        /// </param>
        /// <param name="external">
        /// Whether address should be external to document. Default is false
        /// </param>
        string GetAddress(AddressMode addressMode = AddressMode.Absolute, bool external = false);

        /// <summary>
        /// Returns true if this range intersects any of the given ranges.
        /// </summary>
        bool IntersectsAnyRange(params IJetRange[] ranges);

        #region Modifier Methods
        /// <summary>
        /// Gets whether or not the cell is a part of a merged cell.
        /// </summary>
        bool IsMergedCell { get; }

        /// <summary>
        /// Copies the range to the clipboard.
        /// </summary>
        void Copy();

        /// <summary>
        /// Copies the range to the specified <see cref="IJetRange"/>
        /// </summary>
        void Copy(IJetRange destination);

        /// <summary>
        /// Version number of the host application.
        /// </summary>
        int ApplicationVersion { get; }

        void DeleteConditionalFormatting();

        void PasteSpecialMergeConditionalFormatting();

        /// <summary>
        /// Adds the a tag string to the cell and then each tag value to the range.
        /// </summary>
        void AddTag(string tag, params string[] values);

        /// <summary>
        /// Adds the a tag string to the cell and then each tag value to the range.
        /// Sorts the given tag values if translate is true. Tag values will be sorted in array order if translate is false.
        /// Tag values will not be sorted if only one tag value is sent, regardless of value of translate.
        /// </summary>
        void AddTag(string tag, bool translate, params string[] values);

        /// <summary>
        /// Returns false instead of throwing when the formulas cannot be written.
        /// </summary>
        bool TrySetFormulaList(object[,] formulas, bool useLocal, bool useFallback);

        object Formula { set; }

        object FormulaLocal { set; }

        /// <summary>
        /// Two-dimensional formula array covering the range.
        /// </summary>
        object[,] FormulaList { get; }

        string FormulaLocalString { get; }

        object[,] ValueList { get; }

        string ValueString { get; }
        #endregion

        #region replication methods

        /// <summary>
        /// Inserts cells to the right of the range during replication.
        /// </summary>
        void InsertRight();

        void InsertDown();

        IJetRange EntireReplicationRow { get; }

        IJetRange EntireReplicationColumn { get; }

        IJetRange ReplicationRows { get; }

        IJetRange ReplicationColumns { get; }

        /// <summary>
        /// Returns the range shifted by the given row and column offset, for replication.
        /// </summary>
        IJetRange ReplicationOffset(int row, int column);

        IJetRange MergeArea { get; }

        IEnumerable<IJetRange> ReplicationCells { get; }

        #endregion

        #region auditing methods

        bool ContainsConditionalFormat { get; }

        int LastRow { get; }

        int LastColumn { get; }

        IJetRange DirectPrecedents { get; }

        IJetRange DirectDependents { get; }

        /// <summary>
        /// Quickly find ranges that start with the given tags.  This function will exclude
        /// any ranges that contain formulas and start with <see cref="TagResources.StartRowFunction"/>.
        /// It should be used when determining row auto tags.  It uses Range.Find and includes an optimization
        /// for finding tags starting with a tag (i.e &lt;&lt;+Hide&gt;&gt;).
        /// </summary>
        /// <param name="searchDirection">Determine the direction to search for the ranges to examine.</param>
        /// <param name="formulaStartTags">Array of tags which can be contained within start functions.
        /// Only ranges which start with any of the given array tags are returned.</param>
        /// <returns>An IEnumerable or ranges containing formulas which start with the tags
        /// which are given in the formulaStartTags array.</returns>
        IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, params string[] formulaStartTags);

        /// <summary>
        /// Quickly find ranges that start with the given tags. All ranges in the given range to the right or
        /// below of the given after row/column will be examined.  Only ranges with containing formulas are returned
        /// (a tag may not be the first formula if indented functions are used).
        /// It should be used when determining row auto tags.  It uses Range.Find and includes an optimization
        /// for finding tags starting with a tag (i.e &lt;&lt;+Hide&gt;&gt;).
        /// </summary>
        /// <param name="searchDirection">Determine the direction to search for the ranges to examine.</param>
        /// <param name="afterRow"> The row after which ranges will be examined for containing selections.</param>
        /// <param name="afterColumn">The column after which ranges will be examined for containing selections.</param>
        /// <param name="inDesignMode">Should only be used in design mode.  This determines whether or
        /// not to find ranges excluding Start Row tags.</param>
        /// <param name="formulaStartTags">Array of tags which can be contained within start functions.
        /// Only formulas which start with any of the given array tags are returned.</param>
        /// <returns>An IEnumerable or ranges containing formulas which start with the tags
        /// which are given in the formulaStartTags array.</returns>
        IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, int afterRow, int afterColumn,
            bool inDesignMode, params string[] formulaStartTags);

        /// <summary>
        /// Quickly find ranges that start with the given tags. All ranges in the given range to the right or
        /// below of the given after row/column will be examined.  Only ranges with containing formulas are returned
        /// (a tag may not be the first formula if indented functions are used).
        /// It should be used when determining row auto tags.  It uses Range.Find and includes an optimization
        /// for finding tags starting with a tag (i.e &lt;&lt;+Hide&gt;&gt;).
        /// </summary>
        /// <param name="searchDirection">Determine the direction to search for the ranges to examine.</param>
        /// <param name="afterRow"> The row after which ranges will be examined for containing selections.</param>
        /// <param name="afterColumn">The column after which ranges will be examined for containing selections.</param>
        /// <param name="formulaStartTags">Array of tags which can be contained within start functions.
        /// Only formulas which start with any of the given array tags are returned.</param>
        /// <returns>An IEnumerable or ranges containing formulas which start with the tags
        /// which are given in the formulaStartTags array.</returns>
        IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, int afterRow, int afterColumn,
            params string[] formulaStartTags);

        /// <summary>
        /// Quickly find ranges that start with the given tags.  This function will exclude
        /// any ranges that contain formulas and start with <see cref="TagResources.StartRowFunction"/>.
        /// It should be used when determining row auto tags.  It uses Range.Find and includes an optimization
        /// for finding tags starting with a tag (i.e &lt;&lt;+Hide&gt;&gt;).
        /// </summary>
        /// <param name="searchDirection">Determine the direction to search for the ranges to examine.</param>
        /// <param name="inDesignMode">Should only be used in design mode.  This determines whether or
        /// not to find ranges excluding Start Row tags.</param>
        /// <param name="formulaStartTags">Array of tags which can be contained within start functions.
        /// Only formulas which start with any of the given array tags are returned.</param>
        /// <returns>An IEnumerable or ranges containing formulas which start with the tags
        /// which are given in the formulaStartTags array.</returns>
        IEnumerable<IJetRange> FastFindStartsWith(SearchDirection searchDirection, bool inDesignMode,
            params string[] formulaStartTags);

        /// <summary>
        /// Returns the first cell with an error that uses one of the named functions, checked
        /// against the formula sheet.
        /// </summary>
        IJetRange FindFirstError(IJetWorksheet formulaSheet, params string[] functionNames);

        /// <summary>
        /// Tells whether all, none or some of the cells hold formulas.
        /// </summary>
        RangeHasFormula HasFormula { get; }
        #endregion

        #region Cover methods

        void Activate();
        /// <summary>
        /// Applies one of the predefined number formats.
        /// </summary>
        void SetNumberFormat(NumberFormats format);
        void Calculate();
        bool ContainsTag(string tag);
        bool ContainsTag(string tag, bool conditional);
        bool CellContainsFormulas(params string[] functionNames);
        IEnumerable<IJetRange> FastFindContains(SearchDirection searchDirection, params string[] searchStrings);

        /// <summary>
        /// Dirties the range.
        /// </summary>
        void Dirty();

        double FontSize { get; }

        Color FontColor { get; set; }

        bool Bold { get; set; }

        bool Italic { get; set; }

        Color BackgroundColor { get; set; }

        double OutlineLevel { get; set; }

        /// <summary>
        /// Null when the range has no single indent level.
        /// </summary>
        int? IndentLevel { get; }

        void SetIndentLevel(int level);

        HorizontalAlignments HorizontalAlignment { get; set; }

        void SetFontSize(double fontSize);

        /// <summary>
        /// Sets a border with the default weight and color.
        /// </summary>
        void SetBorder(BorderIndex border, BorderStyle style);

        void SetBorder(BorderIndex border, BorderStyle style, BorderWeight weight);

        void SetBorder(BorderIndex border, BorderStyle style, BorderWeight weight, Color color);

        IEnumerable<BorderInfo> GetBorders();
        void ClearFindWhatParameter();
        void ReplaceAll(string toReplace, string replacement);
        bool Hidden { get; set; }

        bool ContainsFormulas(params string[] functionNames);

        void InsertAutoPicture(PictureInfo pictureInfo);
        #endregion
    }
}
