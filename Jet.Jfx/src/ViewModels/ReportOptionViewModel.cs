/*
 * Edits one report option that lives as a row of worksheet cells. Each setter of Title, Value,
 * Tooltip and LookupFormula checks the new text through the validateFormula callback, writes it to
 * its backing cell only when it passes, and records or drops an error under that property's name
 * for INotifyDataErrorInfo. The constructors find the cells by column number within the row, and
 * the option-taking one also seeds the fields from an existing ReportOption. Remove either deletes
 * the row or blanks only this option's cells, and Dispose releases the row and the cell ranges
 * taken from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Telrirex.Excel;
using Telrirex.Excel.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Jfx.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class ReportOptionViewModel : ViewModelBase, INotifyDataErrorInfo, IDisposable
	{
		private string myTitle;
		private string myValue;
		private string myTooltip;
		private string myLookupFormula;
		/// <summary>
		/// Keyed by property name; an entry exists only while that property's latest value failed
		/// validation.
		/// </summary>
		private Dictionary<string, List<string>> Errors { get; } = new Dictionary<string, List<string>>();

		public string Title
		{
			get => myTitle;
			set
			{
				if (myTitle != value)
				{
					myTitle = value;

					// The field is already updated, so a rejected text stays visible while the
					// cell keeps its previous formula.
					if (ValidateFormula(value, true))
					{
						TitleRange.FormulaLocal = value;
						// CallerMemberName passes "Title" here, so only this property's entry is
						// cleared.
						RemoveError();
					}
					else
					{
						RegisterError();
					}

					OnPropertyChanged();
				}
			}
		}

		public string Value
		{
			get => myValue;
			set
			{
				if (myValue != value)
				{
					myValue = value;

					if (ValidateFormula(value, true))
					{
						// The cell receives the converted value, not the raw text; see
						// ConvertOptionValue.
						ValueRange.FormulaLocal = ConvertOptionValue(value);
						RemoveError();
					}
					else
					{
						RegisterError();
					}

					// Set on every change, valid or not; nothing in this class sets it back to
					// false.
					HasChanged = true;

					OnPropertyChanged();
				}
			}
		}

		public string Tooltip
		{
			get => myTooltip;
			set
			{
				if (myTooltip != value)
				{
					myTooltip = value;

					if (ValidateFormula(value, true))
					{
						// TooltipRange is null when no tooltip column was given, and then the text
						// is kept only in memory.
						if (TooltipRange != null)
							TooltipRange.FormulaLocal = value;
						RemoveError();
					}
					else
					{
						RegisterError();
					}

					OnPropertyChanged();
				}
			}
		}

		public string LookupFormula
		{
			get => myLookupFormula;
			set
			{
				if (myLookupFormula != value)
				{
					myLookupFormula = value;

					if (ValidateFormula(value, false))
					{
						if (LookupFormulaRange != null)
							LookupFormulaRange.Formula = value;
						RemoveError();
					}
					else
					{
						RegisterError();
					}

					OnPropertyChanged();
					// The caption depends on LookupFormula, so it is announced as well.
					OnPropertyChanged(nameof(LookupButtonCaption));
				}
			}
		}

		public string LookupButtonCaption => !string.IsNullOrEmpty(LookupFormula) ? StringResources.EditCaption : StringResources.AddCaption;
		/// <summary>
		/// Null when ValueRange is null.
		/// </summary>
		public string ValueReference => ValueRange?.GetAddress(AddressMode.Absolute, true);

		public JetRange LookupFormulaRange { get; }

		public string OriginalValueFormula { get; }

		public JetRange ValueRange { get; }
		public JetRange ValidationRange { get; }

		public string InvalidMessage { get; }

		public bool HasChanged { get; private set; }

		private JetRange TitleRange { get; }

		public bool IsNew { get; }

		private JetRange TooltipRange { get; }

		private JetRange RowRange { get; set; }

		private Func<string, bool, bool> ValidateFormula { get; }
		private Func<HashSet<int>> GetNonReportOptionColumns { get; }

		public ReportOptionViewModel()
		{
		}

		public ReportOptionViewModel(ReportOption option, JetRange row, int titleColumn, int valueColumn, int tooltipColumn, int lookupFormulaColumn, Func<string, bool, bool> validateFormula, Func<HashSet<int>> getNonReportOptionColumns)
			: this(row, titleColumn, valueColumn, tooltipColumn, lookupFormulaColumn, validateFormula, getNonReportOptionColumns)
		{
			// The chained constructor has already run, so a bad row or column is reported before a
			// null option.
			if (option == null) throw new ArgumentNullException(nameof(option));

			myTitle = option.Title;
			string optionValue = option.ValueRange?.ValueString;
			// DateTime values are formatted with DateTimeToString instead of taking ValueString.
			if (option.ValueRange?.Value is DateTime dateTime)
				optionValue = dateTime.DateTimeToString();
			myValue = optionValue;
			myTooltip = option.Tooltip;
			myLookupFormula = option.LookupRange?.FormulaString;

			// Keeps the value cell's local formula text as it was when loaded.
			OriginalValueFormula = option.ValueRange?.FormulaLocalString;
			ValidationRange = option.ValidationRange as JetRange;
			InvalidMessage = option.InvalidMessage;

			IsNew = false;
		}

		public ReportOptionViewModel(JetRange row, int titleColumn, int valueColumn, int tooltipColumn, int lookupFormulaColumn, Func<string, bool, bool> validateFormula, Func<HashSet<int>> getNonReportOptionColumns)
		{
			// Column 1 is excluded because ClearReportOptionCells treats it as the cell that
			// carries the Option tag.
			if (titleColumn < 2) throw new ArgumentOutOfRangeException(nameof(titleColumn));
			if (valueColumn < 2) throw new ArgumentOutOfRangeException(nameof(valueColumn));

			RowRange = row ?? throw new ArgumentNullException(nameof(row));
			ValidateFormula = validateFormula ?? throw new ArgumentNullException(nameof(validateFormula));
			GetNonReportOptionColumns = getNonReportOptionColumns ?? throw new ArgumentNullException(nameof(getNonReportOptionColumns));

			TitleRange = RowRange.Cells.FirstOrDefault(c => c.Column == titleColumn);
			if (TitleRange == null)
				throw new InvalidOperationException("No backing JetRange could be found for the Title.");

			ValueRange = RowRange.Cells.FirstOrDefault(c => c.Column == valueColumn);
			if (ValueRange == null)
				throw new InvalidOperationException("No backing JetRange could be found for the Value.");

			// A column number below 2 means the column is absent and leaves the range null.
			if (tooltipColumn >= 2)
				TooltipRange = RowRange.Cells.FirstOrDefault(c => c.Column == tooltipColumn);

			if (lookupFormulaColumn >= 2)
				LookupFormulaRange = RowRange.Cells.FirstOrDefault(c => c.Column == lookupFormulaColumn);

			IsNew = true;
		}

		public void Remove()
		{
			// formulas[1, v] reads the row's only row at column v. For example, if column 5 holds
			// "=A1", the row survives and only this option's cells are blanked. If the set is
			// empty, the row is always deleted.
			var otherColumns = GetNonReportOptionColumns();
			var formulas = RowRange.FormulaList;
			// if the row contains other non-report option values, we can only clear this report option's
			// cells and can't delete the row
			// FSA doesn't tell us if a column has a value, there might be a static formula.. check it's not empty
			if (otherColumns.Any(v => !string.IsNullOrEmpty(formulas[1, v]?.ToString())))
			{
				ClearReportOptionCells();
				return;
			}

			RowRange.Delete();
		}

		public object GetConvertedOptionValue() => ConvertOptionValue(Value);

		private void ClearReportOptionCells()
		{
			// The column-1 cell is disposed after its tag is removed.
			using (var titleCell = RowRange.Cells.FirstOrDefault(c => c.Column == 1))
			{
				titleCell?.RemoveTag("Option");
			}

			if (TitleRange != null)
				TitleRange.Formula = null;

			if (ValueRange != null)
				ValueRange.Formula = null;

			if (TooltipRange != null)
				TooltipRange.Formula = null;

			if (LookupFormulaRange != null)
				LookupFormulaRange.Formula = null;
		}

		/// <summary>
		/// Repeated invalid sets append the same message again; two bad Title values in a row leave
		/// two copies under "Title".
		/// </summary>
		private void RegisterError([CallerMemberName] string propertyName = null)
		{
			if (Errors.ContainsKey(propertyName))
				Errors[propertyName].Add(StringResources.InvalidReportOptionFormulaMessage);
			else
				Errors[propertyName] = new List<string> { StringResources.InvalidReportOptionFormulaMessage };
		}

		private void RemoveError([CallerMemberName] string propertyName = null)
		{
			if (Errors.ContainsKey(propertyName))
				Errors.Remove(propertyName);
		}

		/// <summary>
		/// Checks run in order: the True and False tags, then a leading "=" kept as text (e.g.
		/// "=SUM(A1:A2)" is returned unchanged), then ConvertToFormula for everything else. A null
		/// value is first treated as empty.
		/// </summary>
		private object ConvertOptionValue(string value)
		{
			value = value ?? string.Empty;

			if (TagResources.True.IsEquivalentTo(value))
				return true;

			if (TagResources.False.IsEquivalentTo(value))
				return false;

			// formulas need to stay strings
			if (value.StartsWith("="))
				return value;

			// FSA will automatically convert numbers and dates, but not DateTimes or TimeSpans
			return value.ConvertToFormula();
		}

		#region IDisposable

		protected bool Disposed { get; private set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes a second Dispose call do nothing.
			if (!Disposed)
			{
				if (disposing)
				{
					TitleRange?.Dispose();
					ValueRange?.Dispose();
					TooltipRange?.Dispose();
					LookupFormulaRange?.Dispose();
					RowRange?.Dispose();
				}
				Disposed = true;
			}
		}

		#endregion
		#region INotifyDataErrorInfo

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// Returns null for a property that has no recorded error.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if (!Errors.TryGetValue(propertyName, out List<string> errorsForName))
			{
				return null;
			}
			return errorsForName;
		}

		public bool HasErrors => Errors.Count > 0;

		#endregion
	}
}
