using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Telrirex.Excel;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Jfx.ViewModels
{
	/// <summary>
	/// The options of the report's options sheet: one row each, tagged Option in column A, with its
	/// title, value, tooltip and lookup formula in the columns that row 1 tags Title, Value, Tooltip
	/// and Lookup. Edits go straight to the cells.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class ReportOptionsWindowViewModel : ViewModelBase, IDisposable
	{
		// Columns B to E, used when the sheet has no tagged column for a part of the option.
		private const int DefaultTitleColumn = 2;
		private const int DefaultValueColumn = 3;
		private const int DefaultLookupColumn = 4;
		private const int DefaultTooltipColumn = 5;

		private bool myEnabled = true;
		private int myTitleColumn;
		private int myValueColumn;
		private int myTooltipColumn;
		private int myLookupColumn;

		public ReportOptionMode Mode { get; }

		public bool IsRunMode => Mode == ReportOptionMode.Run;

		public bool IsSelectMode => Mode == ReportOptionMode.Select;

		public bool Enabled
		{
			get => myEnabled;
			set
			{
				if (myEnabled != value)
				{
					myEnabled = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// The sheet that holds the options; in Editor mode the active sheet when the report has none yet.
		/// </summary>
		public JetWorksheet OptionsSheet { get; }

		public ObservableCollection<ReportOptionViewModel> ReportOptions { get; } = new ObservableCollection<ReportOptionViewModel>();

		public ReportOptionsWindowViewModel(ReportOptionMode mode)
		{
			Mode = mode;
			var report = ExcelContext.Instance.Report;
			OptionsSheet = report?.GetReportOptionsSheet() as JetWorksheet;
			if (OptionsSheet == null && mode == ReportOptionMode.Editor)
				OptionsSheet = report?.ActiveWorksheet;

			if (OptionsSheet != null && mode != ReportOptionMode.DropDown)
				Load();

			ReportOptions.CollectionChanged += ReportOptions_CollectionChanged;
		}

		private void Load()
		{
			using (var options = OptionsSheet.GetReportOptions())
			{
				myTitleColumn = options.TitleColumn > 0 ? options.TitleColumn : DefaultTitleColumn;
				myValueColumn = options.ValueColumn > 0 ? options.ValueColumn : DefaultValueColumn;
				myLookupColumn = options.LookupColumn > 0 ? options.LookupColumn : DefaultLookupColumn;
				myTooltipColumn = options.TooltipColumn > 0 ? options.TooltipColumn : DefaultTooltipColumn;

				// The sheet lists the options bottom-up; the window shows them in sheet order.
				foreach (var option in options.OrderBy(o => o.Row))
				{
					ReportOptions.Add(new ReportOptionViewModel(option, GetRow(option.Row), myTitleColumn, myValueColumn, myTooltipColumn, myLookupColumn, ValidateFormula, GetNonReportOptionColumns));
				}
			}
		}

		private JetRange GetRow(int row)
		{
			using (var cell = OptionsSheet.Cell(row, 1))
			{
				return cell.EntireRow;
			}
		}

		/// <summary>
		/// A new option on the row below the last one (row 2 on an empty sheet), tagged Option, with
		/// the column tags of row 1 written where they are missing.
		/// </summary>
		public ReportOptionViewModel GetNewReportOption()
		{
			if (myTitleColumn == 0)
			{
				myTitleColumn = DefaultTitleColumn;
				myValueColumn = DefaultValueColumn;
				myLookupColumn = DefaultLookupColumn;
				myTooltipColumn = DefaultTooltipColumn;
			}

			using (var options = OptionsSheet.GetReportOptions())
			{
				TagColumn(options.TitleColumn, myTitleColumn, TagResources.Title);
				TagColumn(options.ValueColumn, myValueColumn, TagResources.Value);
				TagColumn(options.LookupColumn, myLookupColumn, TagResources.Lookup);
				TagColumn(options.TooltipColumn, myTooltipColumn, TagResources.Tooltip);

				int row = options.Count == 0 ? 2 : options.Max(o => o.Row) + 1;
				using (var tagCell = OptionsSheet.Cell(row, 1))
				{
					tagCell.AddTag(TagResources.Option);
				}
				return new ReportOptionViewModel(GetRow(row), myTitleColumn, myValueColumn, myTooltipColumn, myLookupColumn, ValidateFormula, GetNonReportOptionColumns);
			}
		}

		private void TagColumn(int taggedColumn, int column, string tag)
		{
			if (taggedColumn > 0)
				return;

			using (var cell = OptionsSheet.Cell(1, column))
			{
				cell.AddTag(tag);
			}
		}

		/// <summary>
		/// The used columns, after column A, that hold no part of an option.
		/// </summary>
		private HashSet<int> GetNonReportOptionColumns()
		{
			var optionColumns = new[] { 1, myTitleColumn, myValueColumn, myTooltipColumn, myLookupColumn };
			using (var used = OptionsSheet.UsedRange)
			{
				return new HashSet<int>(Enumerable.Range(1, used.LastColumn).Except(optionColumns));
			}
		}

		/// <summary>
		/// Empty text and plain values are valid; a formula is valid when it can be read with the
		/// host's local literals (local) or the invariant ones.
		/// </summary>
		public bool ValidateFormula(string formula, bool local)
		{
			if (string.IsNullOrEmpty(formula) || !formula.StartsWith("="))
				return true;

			try
			{
				if (local)
					ExcelContext.Instance.Application.ConvertFunction(formula);
				else
					new Functions.FunctionConverter(true, new Functions.FunctionLiterals(), null).Convert(formula);
				return true;
			}
			catch (BelroTiaException)
			{
				return false;
			}
		}

		private void ReportOptions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// An option removed from the window leaves the sheet too.
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (ReportOptionViewModel option in e.OldItems)
				{
					option.Remove();
					option.Dispose();
				}
			}
		}

		/// <summary>
		/// Closing a report run's options: OK is refused while an entry is invalid; a cancel puts the
		/// changed values back.
		/// </summary>
		public bool HandleClosingRunMode(bool ok)
		{
			if (ok)
				return !ReportOptions.Any(option => option.HasErrors);

			foreach (var option in ReportOptions.Where(option => option.HasChanged))
			{
				option.ValueRange.FormulaLocal = option.OriginalValueFormula;
			}
			return true;
		}

		/// <summary>
		/// New options that were left without a title and a value are taken off the sheet again.
		/// </summary>
		public void HandleClosing()
		{
			foreach (var option in ReportOptions.Where(option => option.IsNew && string.IsNullOrEmpty(option.Title) && string.IsNullOrEmpty(option.Value)).ToList())
			{
				ReportOptions.Remove(option);
			}
		}

		public void Dispose()
		{
			ReportOptions.CollectionChanged -= ReportOptions_CollectionChanged;
			foreach (var option in ReportOptions)
			{
				option.Dispose();
			}
			OptionsSheet?.Dispose();
		}
	}
}
