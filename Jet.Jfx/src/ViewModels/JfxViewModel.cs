using System.Reflection;
using GartaDex;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;

namespace Telrirex.Jfx.ViewModels
{
	/// <summary>
	/// The function wizard: the function being built, for a cell or for a sheet, and the formula text
	/// the user confirms.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class JfxViewModel : ViewModelBase
	{
		private FunctionViewModel myFunction;
		private string myFormula;

		/// <summary>
		/// The cell the function goes into; null when the caller takes the formula itself.
		/// </summary>
		public JetRange Cell { get; }

		public IJetWorksheet Sheet { get; }

		public FunctionViewModel Function => myFunction;

		public string Formula
		{
			get => myFormula;
			set
			{
				if (myFormula != value)
				{
					myFormula = value;
					OnPropertyChanged();
				}
			}
		}

		public JfxViewModel(JetRange cell)
		{
			Cell = cell;
		}

		public JfxViewModel(IJetWorksheet sheet, FunctionViewModel function)
		{
			Sheet = sheet;
			SetMainFunction(function);
		}

		public void SetMainFunction(FunctionViewModel function)
		{
			myFunction = function;
			Formula = function?.Formula;
			OnPropertyChanged(nameof(Function));
		}

		/// <summary>
		/// Writes the formula into the cell: in place of the characters start to end of its local
		/// formula when the function was found there, else as the whole formula.
		/// </summary>
		public void Apply(int functionStartIndex, int functionEndIndex)
		{
			if (Cell == null || string.IsNullOrEmpty(Formula))
				return;

			string existing = Cell.FormulaLocalString ?? string.Empty;
			if (functionEndIndex > functionStartIndex && functionEndIndex <= existing.Length)
				Cell.FormulaLocal = existing.Substring(0, functionStartIndex) + Formula.TrimStart('=') + existing.Substring(functionEndIndex);
			else
				Cell.FormulaLocal = Formula;
		}
	}
}
