/*
 * Tokenizes one cell formula and walks the tokens with a single shared enumerator. Each top-level
 * function becomes a FunctionData, and ConvertFunction recurses into nested calls, turning each
 * one into argument text. Telrirex functions are built into FunctionModel or ReplicatorModel
 * objects, and events are raised along the way for data-source values, filter values, optimizable
 * formulas and every Telrirex function found. Formula, Tokens and TokenIndex are reset on each
 * Convert call and shared by the helpers, so conversions on one instance must not overlap.
 * BuildFormula works on the tokens of the most recent Convert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using OfficeOpenXml.FormulaParsing;

using PririNor.Extensions;
using PririNor.Models;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;


namespace PririNor.Conversion
{
	using Argument = String;
	using FunctionDataArguments = List<string>;


	internal class FormulaConverter
	{
		public event EventHandler<FormulaConversionEventArgs> OnFormulaConverted;
		public event EventHandler<FilterValueConversionEventArgs> OnDataSourceEqualsConverted;
		public event EventHandler<FilterValueConversionEventArgs> OnFiltersEqualsConverted;
		public event EventHandler<OptimizableFormulaFoundEventArgs> OnOptimizableFormulaFound;
		public event EventHandler<EventArgs> OnTelrirexFunctionFound;

		/// <summary>
		/// Applied to embedded "=" operands before they are tokenized for validation. The
		/// parameterless constructor passes them through unchanged.
		/// </summary>
		private Func<string, string> ConvertToInvariant { get; }

		private string Formula { get; set; }
		private IEnumerable<FunctionToken> Tokens { get; set; }
		/// <summary>
		/// Starts at -1 and is incremented by MoveNext before each advance, so it always equals the
		/// position of the enumerator's current token. For example, after the first MoveNext it is
		/// 0.
		/// </summary>
		private int TokenIndex { get; set; } = default;


		public FormulaConverter() : this(f => f) { }
		public FormulaConverter(Func<string, string> convertToInvariant)
		{
			ConvertToInvariant = convertToInvariant ?? throw new ArgumentNullException(nameof(convertToInvariant));
		}
		public FunctionModel Convert(string formula, string sheet, int row, int column)
		{
			if (string.IsNullOrEmpty(formula))
				throw new ArgumentNullException(nameof(formula));
			if (string.IsNullOrEmpty(sheet))
				throw new ArgumentNullException(nameof(sheet));
			if (row < 1)
				throw new ArgumentOutOfRangeException(nameof(row));
			if (column < 1)
				throw new ArgumentOutOfRangeException(nameof(column));

			// An input of "GL(1)" becomes "=GL(1)" before tokenizing.
			if (!formula.StartsWith("="))
				formula = formula.Insert(0, "=");
			
			//************************************************************************
			// Track state per conversion
			//************************************************************************
			Formula = formula;
			Tokens = new FunctionTokenizer(formula);
			TokenIndex = -1;


			var tokenEnumerator = Tokens.GetEnumerator();
			var hasContainingFunction = false;
			var functionDataStack = new List<FunctionData>();
			// At this level a Function token can only be a start. ConvertFunction consumes
			// everything through the matching stop, and this loop resumes after it.
			while (MoveNext(tokenEnumerator))
			{
				switch (tokenEnumerator.Current.Type)
				{
					case FunctionTokenType.Function:
						functionDataStack.Add(ConvertFunction(
							tokenEnumerator,
							isRoot: true,
							token => InitializeFunctionData(token, sheet, row, column)));
						break;

					// An operator outside every function, as in "=GL(...)*2", means the function
					// is part of a larger expression. That disables replication below.
					case FunctionTokenType.OperatorPrefix:
					case FunctionTokenType.OperatorInfix:
					case FunctionTokenType.OperatorPostfix:
						hasContainingFunction = true;
						break;
				}
			}

			FunctionModel function = null;
			// Every root Telrirex function is built so its events fire, but only the first built
			// model is returned.
			foreach (var functionData in functionDataStack.Where(fd => fd.IsTelrirexFunction))
			{
				var f = BuildFunction(functionData, allowReplication: !hasContainingFunction);
				if (function == null)
					function = f;
			}

			return function;
		}
		/// <summary>
		/// Relies on the Tokens of the last Convert call, so Convert must run first.
		/// </summary>
		public string BuildFormula(Dictionary<int, int> optimizedIds)
		{
			return Tokens.BuildFormula(optimizedIds);
		}
		/// <summary>
		/// Consumes tokens until the Stop matching the current function's Start and returns the
		/// collected data. It returns null if the tokens run out first. Because the enumerator is
		/// shared, the caller continues right after that Stop.
		/// </summary>
		private FunctionData ConvertFunction(IEnumerator<FunctionToken> tokenEnumerator, bool isRoot, Func<FunctionToken, FunctionData> buildFunctionData)
		{
			var functionData = buildFunctionData(tokenEnumerator.Current);
			FunctionToken previousToken = null;
			while (MoveNext(tokenEnumerator))
			{
				switch (tokenEnumerator.Current.Type)
				{
					case FunctionTokenType.Function:
						switch (tokenEnumerator.Current.Subtype)
						{
							case FunctionTokenSubtype.Start:
								// The nested Start's index, together with TokenIndex at the nested
								// Stop after the recursion, brackets the nested call. That slice
								// is added as one text argument whether or not this function is a
								// Telrirex function.
								var start = TokenIndex;
								var nestedFunctionData = ConvertFunction(tokenEnumerator, isRoot: false, buildFunctionData);
								functionData.AddArgument(GetNestedArgument(start, TokenIndex));
								break;

							case FunctionTokenSubtype.Stop:
								// Nested Telrirex functions are built right away with replication
								// disabled, since isRoot is false there; root ones are built by
								// Convert.
								if (functionData.IsTelrirexFunction && isRoot == false)
									BuildFunction(functionData, isRoot);
								return functionData;
						}
						break;

					case FunctionTokenType.Operand:
						// Only Telrirex functions collect operands. Once an argument starting
						// "Link=" has been added, later "=" operands are no longer validated.
						if (functionData.IsTelrirexFunction)
						{
							//Ensure that link formulas are validated for nested formulas like GL("A1","=..","Link=","=Product,col('A1:A11")
							if (tokenEnumerator.Current.Value.StartsWith("=") && !functionData.LinkEqualsHasBeenTokenized)
							{
								ExcelFormulaValidator.Validate(
									new FunctionTokenizer(ConvertToInvariant(tokenEnumerator.Current.Value)), out var canPrecedeTelrirexFunctions);
							}

							functionData.AddArgument(tokenEnumerator.Current.Value);
						}
						break;

					case FunctionTokenType.Argument:
						if (functionData.IsTelrirexFunction)
						{
							// A separator that directly follows another separator adds an empty
							// argument, so later arguments keep their positions. For F(a,,b) the
							// arguments are "a", "", "b". TryGetDataSourceArgument depends on this
							// positional layout.
							if (tokenEnumerator.Current.Subtype == FunctionTokenSubtype.Nothing)
							{
								if ((previousToken != null && previousToken.Type == FunctionTokenType.Argument && previousToken?.Subtype == FunctionTokenSubtype.Nothing)
									|| (previousToken != null && previousToken.Type == FunctionTokenType.Function && previousToken?.Subtype == FunctionTokenSubtype.Start))
								{
									functionData.AddArgument(string.Empty);
								}
							}
						}
						break;
				}

				previousToken = tokenEnumerator.Current;
			}
			// Reached only when the token stream ends before the matching Stop.
			return null;
		}
		/// <summary>
		/// Both filter events fire before the model is built, so they are raised even when
		/// BuildFunction returns null.
		/// </summary>
		private FunctionModel BuildFunction(FunctionData functionData, bool allowReplication)
		{
			if (functionData.TryGetDataSourceArgument(out var dataSourceArgument))
			{
				OnDataSourceEqualsConverted?.Invoke(
					this,
					new FilterValueConversionEventArgs
					{
						Value = dataSourceArgument,
						Sheet = functionData.Sheet,
						Row = functionData.Row,
						Column = functionData.Column
					});
			}
			if (functionData.TryGetFiltersEqualsArgument(out var filtersEqualsArgument))
			{
				OnFiltersEqualsConverted?.Invoke(
					this,
					new FilterValueConversionEventArgs
					{
						Value = filtersEqualsArgument,
						Sheet = functionData.Sheet,
						Row = functionData.Row,
						Column = functionData.Column
					});
			}
			var function = functionData.BuildFunction(allowReplication);

            if (function != null)
            {
                OnFormulaConverted?.Invoke(this, new FormulaConversionEventArgs
                {
                    Function = function
                });

                // The position of the function's name token is reported so that BuildFormula can
                // later be handed the ids of optimized functions.
                if (function.Optimized)
                {
                    OnOptimizableFormulaFound?.Invoke(this, new OptimizableFormulaFoundEventArgs
                    {
                        TokenPosition = functionData.NameToken.Position,
                        OptimizedFunctionId = function.Id
                    });
                }
            }
            return function;
        }
		/// <summary>
		/// Passed down through every recursion, so the event fires for nested Telrirex functions as
		/// well as root ones.
		/// </summary>
		private FunctionData InitializeFunctionData(FunctionToken token, string sheet, int row, int column)
		{
			var functionData = new FunctionData(token, sheet, row, column);
			if (functionData.IsTelrirexFunction)
				OnTelrirexFunctionFound?.Invoke(this, EventArgs.Empty);

			return functionData;
		}
		/// <summary>
		/// The count is inclusive of both ends: start 3 and end 7 takes the five tokens 3 through
		/// 7. Tokens is enumerated again from the beginning here.
		/// </summary>
		private string GetNestedArgument(int startIndex, int endIndex)
		{
			var formula = Tokens.Skip(startIndex).Take(endIndex - startIndex + 1).GetFormula(stripEndFunctionArgumentSeparators: true);
			return formula.Substring(1);
		}
		/// <summary>
		/// The index is incremented even when MoveNext returns false, which keeps it in step with
		/// the enumerator.
		/// </summary>
		private bool MoveNext(IEnumerator<FunctionToken> tokenEnumerator)
		{
			TokenIndex++;
			return tokenEnumerator.MoveNext();
		}

		public class FormulaConversionEventArgs : EventArgs
		{
			public FunctionModel Function { get; set; }
		}
		public class FilterValueConversionEventArgs : EventArgs
		{
			public string Value { get; set; }
			public string Sheet { get; set; }
			public int Row { get; set; }
			public int Column { get; set; }
		}
      public class OptimizableFormulaFoundEventArgs : EventArgs
      {
         public int TokenPosition { get; set; }
         public int OptimizedFunctionId { get; set; }
      }
      /// <summary>
      /// Holds one function call's name token, the cell it came from, and its collected arguments.
      /// </summary>
      class FunctionData
		{
			public bool IsTelrirexFunction { get; }
			private List<Argument> Arguments { get; } = new FunctionDataArguments();
			public FunctionToken NameToken { get; }
			public string Sheet { get; }
			public int Row { get; }
			public int Column { get; }
			public bool LinkEqualsHasBeenTokenized { get; set; } = false;
			public FunctionData(FunctionToken token, string sheet, int row, int column)
			{
				// Strips a bracketed digit run followed by "!" from the name, so "[1]!GL" becomes
				// "GL". The token itself is changed, so NameToken holds the stripped value.
				token.Value = new Shared.Regex("\\[[0-9]*\\]!").Replace(token.Value, string.Empty);
				NameToken = token;
				IsTelrirexFunction = TelrirexFunction.IsJetFunction(NameToken.Value);
				Sheet = sheet;
				Row = row;
				Column = column;

				// Non-Telrirex functions are validated as soon as they are met, so an unsupported
				// one throws during tokenizing rather than after.
				if (IsTelrirexFunction == false)
					ExcelFormulaValidator.Validate(NameToken, out var _);
			}
			public void AddArgument(Argument argument)
			{
				//Set flag to ensure that no additional invariant parsing is done if this is a link formula.
				if (argument.StartsWith("Link=", StringComparison.OrdinalIgnoreCase))
					LinkEqualsHasBeenTokenized = true;

				Arguments.Add(argument);
			}
         public bool TryGetDataSourceArgument(out Argument dataSourceArgument)
         {
            dataSourceArgument = string.Empty;
            // The value is the argument after the one SpecifiesDataSource matches. If no match has
            // a following argument, a GL call with more than 22 arguments falls back to index 22,
            // the twenty-third argument. An empty result counts as not found.
            var dataSourceIndex = Arguments.FindIndex(TelrirexFunction.SpecifiesDataSource);
            if (dataSourceIndex != -1 && dataSourceIndex + 1 < Arguments.Count)
					dataSourceArgument = Arguments[dataSourceIndex + 1];
				else if (this.NameToken.Value.Equals("GL", StringComparison.CurrentCultureIgnoreCase) && this.Arguments.Count > 22)
					dataSourceArgument = Arguments[22];

				return !string.IsNullOrEmpty(dataSourceArgument);
         }
         public bool TryGetFiltersEqualsArgument(out Argument filtersEqualsArgument)
         {
            filtersEqualsArgument = string.Empty;
            // The value is the argument after "Filters=". The method returns false when that is
            // the last argument or its successor is empty.
            var filtersEqualsIndex = Arguments.FindIndex(a => a.AreEqual("Filters="));
            if (filtersEqualsIndex != -1 && filtersEqualsIndex + 1 < Arguments.Count)
               filtersEqualsArgument = Arguments[filtersEqualsIndex + 1];

            return !string.IsNullOrEmpty(filtersEqualsArgument);
         }
         /// <summary>
         /// The first argument decides the model type, checked as Sheets, then Columns, then Rows,
         /// then Table. The three replicator tags also have their region parsed from the unquoted
         /// first argument. Any other first argument yields null.
         /// </summary>
         public FunctionModel BuildFunction(bool canReplicate)
			{
				FunctionType? functionType = default;
				int? replicatorRegion = default;
				var firstArgument = Arguments.FirstOrDefault() ?? string.Empty;
				if (TelrirexTags.StartsWith(firstArgument, "Sheets"))
				{
					replicatorRegion = TelrirexFunction.ParseReplicatorRegion(firstArgument.Unquote("\""));
					functionType = FunctionType.SheetReplicator;
				}
				else if (TelrirexTags.StartsWith(firstArgument, "Columns"))
				{
					replicatorRegion = TelrirexFunction.ParseReplicatorRegion(firstArgument.Unquote("\""));
					functionType = FunctionType.ColumnReplicator;
				}
				else if (TelrirexTags.StartsWith(firstArgument, "Rows"))
				{
					replicatorRegion = TelrirexFunction.ParseReplicatorRegion(firstArgument.Unquote("\""));
					functionType = FunctionType.RowReplicator;
				}
				else if (firstArgument.AreEqual("Table"))
				{
					functionType = FunctionType.Table;
				}

				if (functionType.HasValue)
				{
					// A Table tag always gives a plain FunctionModel. A Rows tag with a region and
					// canReplicate true gives a ReplicatorModel; with canReplicate false it gives
					// a FunctionModel typed RowReplicator.
					return (!canReplicate || !replicatorRegion.HasValue)
						? new FunctionModel { Type = functionType.Value, SheetName = Sheet, Row = Row, Column = Column }
						: new ReplicatorModel { Type = functionType.Value, Region = replicatorRegion.Value, SheetName = Sheet, Row = Row, Column = Column };
				}

				return null;
			}
		}
	}
}
