using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Functions;

namespace Telrirex.Jfx.ViewModels
{
	/// <summary>
	/// A function edited in the function wizard: its name and arguments, and the formula they make.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal abstract class FunctionViewModel : ViewModelBase
	{
		public JetFunctionNames Name { get; }

		public ObservableCollection<ArgumentViewModel> Arguments { get; }

		/// <summary>
		/// "=NAME(arg1,arg2,...)" with the arguments as written, trailing empty ones left out.
		/// </summary>
		public string Formula
		{
			get
			{
				var args = Arguments.Select(a => Convert.ToString(a.Value, CultureInfo.InvariantCulture) ?? string.Empty).ToList();
				while (args.Count > 0 && args[args.Count - 1].Length == 0)
					args.RemoveAt(args.Count - 1);
				return "=" + Name + "(" + string.Join(",", args) + ")";
			}
		}

		protected FunctionViewModel(JetFunctionNames name, object[] args)
		{
			Name = name;
			Arguments = new ObservableCollection<ArgumentViewModel>((args ?? new object[0]).Select(arg => new ArgumentViewModel(arg)));
		}

		/// <summary>
		/// The view model of a parsed function; GL goes to the NAV general ledger model.
		/// </summary>
		public static FunctionViewModel Create(JetFunctionNames name, object[] args)
		{
			switch (name)
			{
				case JetFunctionNames.NF: return new NFViewModel(args);
				case JetFunctionNames.NL: return new NLViewModel(args);
				case JetFunctionNames.NP: return new NPViewModel(args);
				default: return new NavGLViewModel(args);
			}
		}
	}

	[Obfuscation(Exclude = true)]
	internal class NLViewModel : FunctionViewModel
	{
		public NLViewModel(object[] args) : base(JetFunctionNames.NL, args)
		{
		}

		/// <summary>
		/// Fixes the first ("what") argument to the quoted Lookup tag, so the wizard only builds lookups.
		/// </summary>
		public void RestrictWhatArgumentToLookup()
		{
			if (Arguments.Count == 0)
				Arguments.Add(new ArgumentViewModel(null));

			Arguments[0].Value = "\"" + TagResources.Lookup + "\"";
			Arguments[0].IsReadOnly = true;
		}
	}

	[Obfuscation(Exclude = true)]
	internal class NFViewModel : FunctionViewModel
	{
		public NFViewModel(object[] args) : base(JetFunctionNames.NF, args)
		{
		}
	}

	[Obfuscation(Exclude = true)]
	internal class NPViewModel : FunctionViewModel
	{
		public NPViewModel(object[] args) : base(JetFunctionNames.NP, args)
		{
		}
	}

	[Obfuscation(Exclude = true)]
	internal class NavGLViewModel : FunctionViewModel
	{
		public NavGLViewModel(object[] args) : base(JetFunctionNames.GL, args)
		{
		}
	}

	[Obfuscation(Exclude = true)]
	internal class GpGLViewModel : FunctionViewModel
	{
		public GpGLViewModel(object[] args) : base(JetFunctionNames.GL, args)
		{
		}
	}
}
