using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Telrirex.Excel
{
	internal class SheetReplicator : Replicator
	{
		public SheetReplicator(TelrirexRange formulaCell, TelrirexRange reportCell = null) : base(formulaCell)
		{
			if (reportCell != null)
			{
				Cell = reportCell;
			}
		}

		public override void Expand(object[] values)
		{
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			ExpandReplicator(values);
		}

		protected override ReplicatorTypes ReplicatorType => ReplicatorTypes.Sheets;

		/// <summary>
		/// The first value renames the template sheet; each further value becomes a copy placed
		/// after the previous one, so sheets follow the order of the values.
		/// </summary>
		protected override void ExpandReplicator(object[] values)
		{
			TelrirexWorksheet sheet = Worksheet;
			List<string> newSheetNames = new List<string>();
			using (var worksheets = sheet.Parent.Worksheets)
			{
				// rename the template sheet
				try
				{
					string oldSheetName = sheet.Name;
					// The validator treats a clash with the sheet's current name as free, so
					// renaming to the same name does not force a variant.
					string newSheetName = ExcelUtility.GetValidSheetName(ConvertToString(values[0]), (name) => !name.IsEquivalentTo(sheet.Name) && worksheets.Contains(name));
					sheet.Name = newSheetName;

					Mediator.Instance.NotifyAction(MediatorNotifications.ChangeSheetName, oldSheetName, newSheetName);
				}
				catch (COMException) { }
				

				// insert new sheets
				TelrirexWorksheet anchor = sheet;
				TelrirexWorksheet copy = null;
				for (int i = 1; i < values.Length; i++)
				{
					try
					{
						copy = anchor.Duplicate(ConvertToString(values[i]));
					}
					catch (COMException e)
					{
						throw new BelroTiaException(string.Format(StringResources.SheetsCannotExpandMessage, Worksheet.Name, Cell.GetAddress(AddressMode.Absolute, true)), e);
					}
					// except the FIRST (non-copy) allow the top level worksheet to 
					// be referenced during the replicator expansion.  After
					// the blank worksheet is copied we have to manually
					// update the worksheet references and clean up the disposed
					// objects.
					
					if (anchor != sheet)
					{
						anchor.Dispose();
					}
					anchor = copy;

					copy.AddTag("AutoSheet", false, false);
					newSheetNames.Add(copy.Name);

					// set the value in the replicator cell of the new sheet
					using (TelrirexRange cell = copy.Cell(Cell.Row, Cell.Column))
					{
						cell.Formula = ExcelUtility.ConvertToFormula(values[i]);
					}
				}

				if (copy != null)
				{
					copy.Dispose();
				}
			}

			// A single value produces no copies and therefore no notification.
			if (newSheetNames.Count > 0)
			{
				Point position = new Point(Cell.Column, Cell.Row);
				Mediator.Instance.NotifyAction(MediatorNotifications.CopySheet, Worksheet.Name, newSheetNames.ToArray(), position);
			}
		}

		private string ConvertToString(object value)
		{
			// Dates use their own string form so sheet names do not depend on Convert.ToString's
			// culture format.
			if (value is DateTime)
			{
				return ((DateTime)value).DateToString();
			}
			return Convert.ToString(value);
		}
	}
}
