/*
 * Expands a sheet replicator by evaluating its cell and reading the array result from
 * ExecutionContext.LastResult. The first element renames the current sheet, and each further
 * element adds a copy of the sheet with the replicator cell set to that element. The copies are
 * placed after the original, before the sheet that originally followed it. The method returns the
 * names of all resulting sheets in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PririNor.EPPlus;
using PririNor.Extensions;
using PririNor.Models;
using GartaDex;
using GartaDex.Resources;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;

namespace PririNor.Engine
{
    internal class SheetReplicationManager
    {
        private ExcelWorksheet Worksheet { get; }

        public SheetReplicationManager(ExcelWorksheet worksheet)
        {
            Worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        public List<string> ExpandReplicator(ReplicatorModel replicator)
        {
            // Circular references are allowed so that evaluation can go ahead. Only an object[]
            // result counts, and any other result gives zero iterations.
            ExcelCalculationOption option = new ExcelCalculationOption { AllowCirculareReferences = true };
            Worksheet.Cells[replicator.Row, replicator.Column].CalculateUtil(option, false);
            object[] results = ExecutionContext.Instance.LastResult as object[];
            int iterations = results?.Count() ?? 0;
            
            if (iterations == 0)
            {
                // With no results the sheet is mapped onto its own name, and an empty list is
                // returned.
                ExecutionContext.Instance.ReportManager.AddSheetMapping(Worksheet.Name, Worksheet.Name);

                return new List<string>();
            }

            string nextEffectiveName = string.Empty;

            if (Worksheet.Workbook.Worksheets.Count > Worksheet.Index)
            {
                nextEffectiveName = Worksheet.Workbook.Worksheets[Worksheet.Index + 1].Name;
            }

            string newSheetName = ExcelUtility.GetValidSheetName(results[0].ExtractString(), name => false);

            if (!Worksheet.Name.IsEquivalentTo(newSheetName))
            {
                Worksheet.Name = ExecutionContext.Instance.GetSheetName(newSheetName);
            }

            List<string> newSheetNames = new List<string> { Worksheet.Name };

            for (int iteration = 1; iteration < iterations; iteration++)
            {
                newSheetName = ExecutionContext.Instance.GetSheetName(results[iteration].ExtractString());
                // Each copy starts from the current sheet. Its A1 cell is tagged "AutoSheet", and
                // its replicator cell is then overwritten with this iteration's value.
                ExcelWorksheet newWorksheet = Worksheet.Workbook.Worksheets.Add(newSheetName, Worksheet);
                var instanceCell = newWorksheet.Cells[1, 1];
                instanceCell.Value = JetTags.AddTag(instanceCell.Value?.ExtractString(), "AutoSheet", false);

                newWorksheet.Cells[replicator.Row, replicator.Column].Value = results[iteration].ExtractString();

                if (!string.IsNullOrEmpty(nextEffectiveName))
                {
                    // Each copy is moved before the sheet that followed the original, so the
                    // copies keep result order. For example, Sheet1 followed by Sheet2 with
                    // results a, b and c gives a, b, c, Sheet2.
                    Worksheet.Workbook.Worksheets.MoveBefore(newWorksheet.Name, nextEffectiveName);
                }

                newSheetNames.Add(newWorksheet.Name);   
            }

            return newSheetNames;
        }
    }
}
