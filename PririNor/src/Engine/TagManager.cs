using System;
using System.Linq;

using PririNor.EPPlus;
using PririNor.Models;

using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;

using GartaDex;
using GartaDex.Resources;
using Telrirex.Functions;


namespace PririNor.Engine
{
   internal static class TagManager
   {
		//****************************************************************************************
		//	["Hide"] 
		//		Tag performs two functions:
		//		1. First Technique
		//			In row 1, the tag will cause the column to hide even when conditional hide is enabled.  
		//			In column A, the tag will cause the row to hide even when conditional hide is enabled.
		//
		//		2. Second Technique - Conditional Hide 
		//			In row 2, the tag will cause the column to hide when conditional hide is enabled.  
		//			In column B, the tag will cause the row to hide when conditional hide is enabled.
		//	
		//****************************************************************************************
      public static void ProcessHideTags(ExcelWorksheet worksheet, SheetModel model)
      {
			using (LogBuilder.BeginMethod(LogLevel.All, "TagManager", "ProcessHideTags"))
			{
				if (!ValidateArguments(worksheet, model))
				return;

				// Rows are processed before columns; each pass recalculates only its own tag row
				// or column, so the order does not change which cells are hidden.
				ProcessHideRows(worksheet, model);
				ProcessHideColumns(worksheet, model);
			}
      } 

      //****************************************************************************************
      //	AutoFit Columns whose cell in row 1 holds the Fit tag
      //****************************************************************************************
      public static void ProcessFitTags(ExcelWorksheet worksheet, SheetModel model)
      {
         using (LogBuilder.BeginMethod(LogLevel.All, "TagManager", "ProcessFitTags"))
         {
				// An empty sheet has a null Dimension, so there is nothing to scan and the method
				// returns without touching it.
				if (!ValidateArguments(worksheet, model))
					return;

				ExcelRange cell = null;
				// Only row 1 within the used column range is scanned, so a Fit tag placed outside
				// the used range is never seen.
				for (var column = worksheet.Dimension.Start.Column; column <= worksheet.Dimension.End.Column; ++column)
				{
					cell = worksheet.Cells[1, column];
					string tags = cell.Value.ExtractString();
					if (JetTags.ValueContainsTag(tags, "Fit"))
					{
						worksheet.Column(column).AutoFit();
					}
				}

         }
      }
      //****************************************************************************************
      //	Lock - When the A1 cell has the Lock tag
      //****************************************************************************************
      public static void ProcessLockTags(ExcelWorksheet worksheet)
      {
            // Only A1 is read, so a Lock tag anywhere else has no effect, and nothing here ever
            // unprotects a sheet.
            ExcelRange A1 = worksheet.Cells[1, 1];
            string tags = A1.Value.ExtractString();
            if (JetTags.ValueContainsTag(tags, "Lock"))
            {
               worksheet.Protection.IsProtected = true;
            }               
      }
      //****************************************************************************************
      // Helpers
      //****************************************************************************************
      static bool ValidateArguments(ExcelWorksheet worksheet, SheetModel model)
      {
			// Null arguments throw, while a sheet with no used range returns false so callers skip
			// it quietly.
			if (worksheet is null)
				throw new ArgumentNullException(nameof(worksheet));
			if (model is null)
				throw new ArgumentNullException(nameof(model));
			if (worksheet.Dimension is null) 
				return false;

			return true;
      }
		static void ProcessHideRows(ExcelWorksheet worksheet, SheetModel model)
      {
         using (LogBuilder.BeginMethod(LogLevel.All, "TagManager", "ProcessHideRows"))
         {
            // Circular references are allowed so that a tag formula that refers back to its own
            // row or column can still evaluate instead of failing the calculation.
            var exceloptions = new ExcelCalculationOption() { AllowCirculareReferences = true };
				var start = worksheet.Dimension.Start;
				var end = worksheet.Dimension.End;

            //***********************************************************************
            // Always evaluate in A column
            //***********************************************************************
				EPPlusUtility.CalculateUtil(worksheet.Cells[start.Row, 1, end.Row, 1], exceloptions);

            //***********************************************************************
            // Conditionally evaluate in B column if user sets property to true
            //***********************************************************************
            if (model.ConditionalHideRows)
				   EPPlusUtility.CalculateUtil(worksheet.Cells[start.Row, 2, end.Row, 2], exceloptions);

            //***********************************************************************
            // Loop through rows and set visibility
            //***********************************************************************
				for (int row = start.Row; row <= end.Row; ++row)
            {
               string evalString1 = worksheet.Cells[row, 1].Value.ExtractString();
					// A Hide tag in column A wins outright, so column B is read only for rows not
					// already hidden.
					if (JetTags.ValueContainsTag(evalString1, "Hide"))
					{
						worksheet.Row(row).Hidden = true;
					}
					else if (model.ConditionalHideRows)
					{
						string evalString2 = worksheet.Cells[row, 2].Value.ExtractString();
						// The conditional column must equal "Hide" as a whole value; unlike column
						// A, a tag contained in a longer value does not count.
						if (!string.IsNullOrEmpty(evalString2) && evalString2.AreEqual("Hide"))
						{
							worksheet.Row(row).Hidden = true;
						}
					}
            }
         }
      }
		static void ProcessHideColumns(ExcelWorksheet worksheet, SheetModel model)
      {
         using (LogBuilder.BeginMethod(LogLevel.All, "TagManager", "ProcessHideColumns"))
         {
            var exceloptions = new ExcelCalculationOption() { AllowCirculareReferences = true };
				var start = worksheet.Dimension.Start;
				var end = worksheet.Dimension.End;

            //***********************************************************************
            // Always evaluate in Row 1
            //***********************************************************************
				EPPlusUtility.CalculateUtil(worksheet.Cells[1, start.Column, 1, end.Column], exceloptions);

            //***********************************************************************
            // Conditionally evaluate in Row 2 if user sets property to true
            //***********************************************************************
            if (model.ConditionalHideColumns)
				   EPPlusUtility.CalculateUtil(worksheet.Cells[2, start.Column, 2, end.Column], exceloptions);

            //***********************************************************************
            // Loop through columns and set visibility
            //***********************************************************************
				for (int column = start.Column; column <= end.Column; ++column)
				{
					string evalString1 = worksheet.Cells[1, column].Value.ExtractString();
					if (JetTags.ValueContainsTag(evalString1, "Hide"))
					{
						worksheet.Column(column).Hidden = true;
					}
					else if (model.ConditionalHideColumns)
					{
						string evalString2 = worksheet.Cells[2, column].Value.ExtractString();
						// As with rows, row 2 hides a column only when its whole value equals
						// "Hide".
						if (!string.IsNullOrEmpty(evalString2) && evalString2.AreEqual("Hide"))
						{
							worksheet.Column(column).Hidden = true;
						}
					}
				}
         }
      }
   }
}
