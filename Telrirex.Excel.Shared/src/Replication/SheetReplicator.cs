using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Telrirex.Excel.Shared.Replication
{
    /// <summary>
    /// Replicator that duplicates a worksheet multiple times based on column contents.
    /// </summary>
    internal class SheetReplicator : Replicator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetReplicator"/> class.
        /// </summary>
        /// <param name="formulaCell">The range containing the replicator formula.</param>
        /// <param name="reportCell">The optional new range to use for the replicator instead of the one created from
        /// the formulaCell.</param>
        public SheetReplicator(ITelrirexRange formulaCell, ITelrirexRange reportCell = null) : base(formulaCell)
        {
            // A supplied report cell replaces the one the base constructor derived from the
            // formula cell; passing null keeps the derived one.
            if (reportCell != null)
            {
                Cell = reportCell;
            }
        }

        /// <summary>
        /// Expands the sheets.
        /// </summary>
        /// <param name="values">The values that should be used in the replication.</param>
        public override void Expand(object[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // An empty list is not an error: no sheet is renamed and no copies are made.
            if (values.Length > 0)
            {
                ExpandReplicator(values);
            }
        }

        /// <summary>
        /// Gets the type of replicator as a <see cref="ReplicatorTypes"/> value.
        /// </summary>
        /// <value>The type of the replicator.</value>
        protected override ReplicatorTypes ReplicatorType => ReplicatorTypes.Sheets;

        // Expands the replicator.
        protected override void ExpandReplicator(object[] values)
        {
            // Kept in a local because Worksheet still names the first sheet after the rename, and
            // copies are chained off it.
            ITelrirexWorksheet originalWorksheet = Worksheet;

            List<string> addedSheets = new List<string>();
            using (ITelrirexWorksheetCollection worksheets = originalWorksheet.Parent.Worksheets)
            {
                // Change the name of the sheet to a valid value based on the first element in the array.

                try
                {
                    // Create unvalidate sheetname 
                    string unvalidatedSheetName = ConvertToString(values[0]);
                    // Create unique sheetname
                    string sheetName = ExcelUtility.GetValidSheetName(unvalidatedSheetName, 
                        name => !name.IsEquivalentTo(originalWorksheet.Name) && worksheets.Contains(name));
                    // The old name is captured before the rename so listeners can update anything
                    // that still refers to it.
                    string oldSheetName = originalWorksheet.Name;
                    // A COMException here leaves the original sheet under its old name, and
                    // expansion continues with the copies.
                    originalWorksheet.Name = sheetName;
                    Mediator.Instance.NotifyAction(MediatorNotifications.ChangeSheetName, oldSheetName,
                        sheetName);
                }
                catch (System.Runtime.InteropServices.COMException) //sheet name already existed
                {
                }

                // Each copy is made from the previous copy, so the sheets end up in the same order
                // as the values.
                ITelrirexWorksheet nextWorksheet = originalWorksheet; //The first iteration of duplication uses the original
                ITelrirexWorksheet lastWorksheet = null;
                // Starts at 1 because values[0] went to renaming the original sheet. A single
                // value therefore adds no sheets.
                for (int i = 1; i < values.Length; i++)
                {
                    // Duplicate the worksheet with the name in the values array.
                    try
                    {
                        // A failed copy stops the whole expansion; sheets already added stay in
                        // the workbook and no expanded notice is sent.
                        lastWorksheet = nextWorksheet.Duplicate(ConvertToString(values[i]));
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        throw new BelroTiaException(string.Format(StringResources.SheetsCannotExpandMessage,
                            Worksheet.Name, Cell.GetAddress()), e);
                    }

                    //dispose the old sheet as we don't need THAT reference anymore
                    if (nextWorksheet != originalWorksheet)
                    {
                        // The original sheet is never disposed here, because the caller still owns
                        // it through Worksheet.
                        nextWorksheet.Dispose();
                    }

                    nextWorksheet = lastWorksheet;

                    // Tag the new worksheet so it will be auto-deleted (we don't want to leave this stuff out there).
                    lastWorksheet.AddTag("AutoSheet", false, false);
                    // The name is read back from the sheet rather than taken from the value, since
                    // Duplicate may adjust it.
                    addedSheets.Add(lastWorksheet.Name);

                    // Place the proper formula value in the new worksheet.
                    using (ITelrirexRange cell = lastWorksheet.ReplicationCell(Cell.Row, Cell.Column))
                    {
                        // Writes the value as a formula at the same row and column as the
                        // replicator cell, so each copy computes for its own value.
                        cell.Formula = ExcelUtility.ConvertToFormula(values[i]);
                    }
                }
                // Only the last copy is still undisposed here; the earlier ones were released as
                // the loop moved on.
                lastWorksheet?.Dispose();
            }

            // If there were added sheets, notify that we want to calculate them.
            if (addedSheets.Count > 0)
            {
                // Point takes X as the column and Y as the row, so column comes first.
                Point point = new Point(Cell.Column, Cell.Row);
                Mediator.Instance.NotifyAction(MediatorNotifications.CopySheet, Worksheet.Name,
                    addedSheets.ToArray(), point);
            }
        }

        // Converts the object into a string
        private string ConvertToString(object value)
        {
            if (value is DateTime time)
            {
                // Dates go through DateUtility so sheet names do not follow Convert.ToString's
                // culture formatting.
                return DateUtility.DateToString(time, (CultureInfo)null);
            }
            else
            {
                // A null value gives an empty string.
                return Convert.ToString(value);
            }
        }
    }
}
