/*
 * Searches depth-first through the cells a formula references until a cell satisfies the
 * predicate, returning that cell through an out parameter. References come from range operands and
 * from the formula operand of NP or NL "Eval" calls, which are expanded into individual cells.
 * VisitedCells is cleared on each Follow call to stop cycles. Cache keeps every cell's first
 * result across calls on the same instance, and a later result for that cell never replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;

using Telrirex.Functions;
using PririNor.EPPlus;
using PririNor.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Conversion
{
	/// <summary>
	/// The reference graph is a directed graph consisting of:
	/// 
	///		1. Source->Target
	///		2. Source depends on Target
	///		
	///	So, for example, if 
	///		P!A1 --> =P!A2+P!A3+Q!B1
	///		Q!B1 --> =Q!B2+Q!B3+Z!L5
	///		
	///		Source		Target
	///		P!A1		P!A2, P!A3, Q!B1
	///		Q!B1		Q!B2, Q!B3, Z!L5
	///
	/// 
	/// The ReferenceGraphFollower takes the formula at a particular cell (Source) and follows the cells
	/// it references, directly or indirectly, until it finds a cell that matches the predicate.
	///		
	///	Basically
	///			Follow(Source) if found = true
	///			otherwise = false
	/// </summary>
	internal class ReferenceGraphFollower
	{
		/// <summary>
		/// In an NP or NL Eval call the tokens are the name start, the "Eval" text, a separator and
		/// then the formula operand at index 3.
		/// </summary>
		private const int NpEvalFormulaTokenIndex = 3;

		ExcelWorkbook Workbook { get; }
		private Dictionary<CellModel, Tuple<bool, CellModel>> Cache { get; } = new Dictionary<CellModel, Tuple<bool, CellModel>>();
		private ISet<CellModel> VisitedCells { get; } = new HashSet<CellModel>();

		Predicate<ExcelRange> Predicate { get; }
		public ReferenceGraphFollower(ExcelWorkbook workbook, Predicate<ExcelRange> predicate)
		{
			Workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
			Predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
		}
		public bool Follow(string formula, CellModel cell, out CellModel matchingCell)
		{
			if (cell is null)
				throw new ArgumentNullException(nameof(cell));

			// Only the visited set is reset here. Cached results from earlier Follow calls are
			// still used.
			VisitedCells.Clear();
			return FollowHelper(formula, cell, out matchingCell);
		}
		private bool FollowHelper(string formula, CellModel cell, out CellModel matchingCell)
		{
			var worksheet = Workbook.Worksheets[cell.SheetName];
			matchingCell = null;

			if (worksheet is null)
				return CacheResults(false, cell);

			//************************************************
			// Guard Circular Reference 
			//************************************************
			if (VisitedCells.Contains(cell))
				return CacheResults(false, cell);

			VisitedCells.Add(cell);

			//************************************************
			// Call Predicate on the current cell
			//************************************************
			if (Predicate(worksheet.Cells[cell.Row, cell.Column]) == true)
			{
				matchingCell = cell;
				return CacheResults(isMatch: true, cell, matchingCell);
			}

			if (Cache.TryGetValue(cell, out var cachedEntry))
			{
				if (cachedEntry.Item1)
					matchingCell = cachedEntry.Item2;
				
				return cachedEntry.Item1;
			}

			//************************************************
			// Follow all cells referenced by the formula
			//************************************************
			foreach (var nextCell in ParseNextNodes(formula, cell.SheetName))
			{			
				var nextSheet = Workbook.Worksheets[nextCell.SheetName];
				if (nextSheet != null)
				{
					var nextFormula = nextSheet.Cells[nextCell.Row, nextCell.Column].Formula;
					if (FollowHelper(nextFormula, nextCell, out matchingCell))
						return CacheResults(isMatch: true, cell, matchingCell);
				}
			}

			return CacheResults(false, cell);
		}
		private bool CacheResults(bool isMatch, CellModel currentCell, CellModel matchingCell = null)
		{
			if (Cache.ContainsKey(currentCell) == false)
				Cache.Add(currentCell, new Tuple<bool, CellModel>(isMatch, matchingCell));

			return isMatch;
		}
		/// <summary>
		/// Collects each cell named by range operands and by NP or NL Eval formula operands. A
		/// missing or empty formula yields an empty set.
		/// </summary>
		private ISet<CellModel> ParseNextNodes(string formula, string sheetName)
		{
			var cells = new HashSet<CellModel>();

			if (string.IsNullOrEmpty(formula))
				return cells;

			formula = formula.StartsWith("=") ? formula : "=" + formula;

			var tokens = new FunctionTokenizer(formula);
         for (int i = 0; i < tokens.Count; i++)
         {
            var token = tokens[i];
				if (token.Subtype == FunctionTokenSubtype.Range)
            {
					if (TryParseAsRange(sheetName, token.Value, out var rangeCells))
						cells.AddRange(rangeCells);
				}
				else if(token.Type == FunctionTokenType.Function
					 && token.Subtype == FunctionTokenSubtype.Start
					 && TryGetNpEvalReference(tokens.Skip(i), sheetName, out var npEvalCells))
				{
					cells.AddRange(npEvalCells);
					// Together with the loop increment, the scan resumes five tokens later. This
					// means the Eval text, separator and formula operand at i+1 through i+3 are
					// not examined again.
					i += 4;
				}		
         }
         return cells;
      }
		/// <summary>
		/// Expands an address into individual cells. "A1:A3" with no sheet on sheet P gives P!A1,
		/// P!A2 and P!A3. An unknown sheet, an invalid range or any exception while parsing returns
		/// false.
		/// </summary>
		private bool TryParseAsRange(string sheetName, string formula, out IEnumerable<CellModel> cells)
		{
			try
			{
				var address = new ExcelAddress(formula);
				var workSheetName = EPPlusUtility.GetProperty(address.GetType(), address, "WorkSheet")?.ToString();
				var parsedWorkSheetName = string.IsNullOrEmpty(workSheetName) ? sheetName : workSheetName;
				var range = Workbook.Worksheets[parsedWorkSheetName]?.Cells?[address.Address];
				if (range != null && range.IsValidRowCol())
				{
					cells = (from c in range
							   select new CellModel(c.Worksheet.Name, c.Start.Row, c.Start.Column)).ToArray();

					return true;
				}
			}
			catch { }

			cells = default;
			return false;
		}
		private bool TryGetNpEvalReference(IEnumerable<FunctionToken> tokens, string sheetName, out IEnumerable<CellModel> cells)
		{
			if (IsNpEvalFunction(tokens))
			{
				var npEvalFormulaToken = tokens.ElementAt(NpEvalFormulaTokenIndex).Value;
				// A formula operand of "=B5" is parsed as "B5". Only an operand that parses as a
				// single address or range adds references.
				if (npEvalFormulaToken.StartsWith("="))
					npEvalFormulaToken = npEvalFormulaToken.Substring(1);

				return TryParseAsRange(sheetName, npEvalFormulaToken, out cells);
			}

			cells = null;
			return false;
		}
		bool IsNpEvalFunction(IEnumerable<FunctionToken> tokens)
		{
			var list = tokens.ToList();
			// At least four tokens are required so that the formula operand at index 3 exists.
			if (list.Count > 3)
			{
				var npToken = list[0];
				var evalArgument = list[1];
				var evalComma = list[2];

				if(npToken.Type == FunctionTokenType.Function && npToken.Subtype == FunctionTokenSubtype.Start)
				{
					if ("NP".Equals(npToken.Value, StringComparison.CurrentCultureIgnoreCase)
					 || "NL".Equals(npToken.Value, StringComparison.CurrentCultureIgnoreCase))
					{
						if (evalArgument.Type == FunctionTokenType.Operand && evalArgument.Subtype == FunctionTokenSubtype.Text
							&& evalArgument.Value.AreEqual("Eval")
							&& evalComma.Type == FunctionTokenType.Argument && evalComma.Subtype == FunctionTokenSubtype.Nothing)
						{
							// The separator must be exactly "," for the call to qualify.
							return evalComma.Value == ",";
						}
					}
				}
			}

			return false;
		}
	}
}
