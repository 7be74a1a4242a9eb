using OfficeOpenXml;
using System;
using System.Linq;
using GartaDex;
using PririNor.Models;
using GartaDex.Resources;

namespace PririNor.Extensions
{
	internal static class ExcelWorksheetExtensions
	{
		/// <summary>
		/// When the formulas on the sheet start with a jet_ReferenceSheetName, returns the sheet name it references.
		/// Primarily used with jet_SingleValue
		/// </summary>
		/// <param name="excelWorksheet"></param>
		/// <returns></returns>
		public static string GetShadowSheetName(this ExcelWorksheet excelWorksheet)
		{
			if (excelWorksheet == null)
			{
				throw new ArgumentNullException(nameof(excelWorksheet));
			}

			string[] tags = JetTags.GetTagValues(excelWorksheet.Cells[1, 1].Text, "Formulas");
			string shadowSheetName = null;

			if (tags.Length == 2)
			{
				shadowSheetName = tags[0];
			}
			else if (tags.Length == 3)
			{
				shadowSheetName = tags[1];
			}

			return shadowSheetName;
		}

		/// <summary>
		/// Returns true if Sheet is a jet_Stack or jet_Table, as determined by cell A1, row 1 or column 1 having a data tag.
		/// </summary>
		/// <param name="worksheet"></param>
		/// <returns></returns>
		public static bool HasUserDataTags(this ExcelWorksheet worksheet)
		{
			if (worksheet == null)
			{
				throw new ArgumentNullException(nameof(worksheet));
			}

			// Both jet_Stacks and jet_Tables have jet_formatType tags in A1 with (optional) jet_User_Data tag.

			if (worksheet.Dimension != null)
			{
				bool a1ContainsTag = JetTags.ValueContainsTag(worksheet.Cells[1, 1].Value.ExtractString(), "UserData");

				if (!a1ContainsTag)
				{
					// Scans row 1 from B1 to the last used column. A1 was already checked above,
					// so it is not scanned again.
					bool row1ContainesTag = worksheet.Cells[1, 2, 1, worksheet.Dimension.End.Column]
						.Any(c => JetTags.ValueContainsTag(c.Value.ExtractString(), "Data"));

					if (!row1ContainesTag)
					{
						// Scans column 1 from A2 down to the last used row. A 1-row sheet gives a
						// reversed range here.
						return worksheet.Cells[2, 1, worksheet.Dimension.End.Row, 1]
							.Any(c => JetTags.ValueContainsTag(c.Value.ExtractString(), "Data"));
					}
				}

				// Has tages either in A1 or somewhere in Row1
				return true;
				
			}

			// Worksheet is empty
			return false;
		}

		/// <summary>
		/// Determines if the worksheet has a tag.
		/// </summary>
		/// <param name="excelWorksheet"></param>
		/// <param name="tag"></param>
		/// <returns></returns>
		public static bool ContainsTag(this ExcelWorksheet excelWorksheet, string tag)
		{
			if (excelWorksheet == null)
			{
				throw new ArgumentNullException(nameof(excelWorksheet));
			}

			if (tag == null)
			{
				throw new ArgumentNullException(nameof(tag));
			}

			// Only cell A1 is read, so tags placed anywhere else on the sheet are not seen.
			return JetTags.ValueContainsTag(excelWorksheet.Cells[1, 1].Value.ExtractString(), tag);
		}
	}
}
