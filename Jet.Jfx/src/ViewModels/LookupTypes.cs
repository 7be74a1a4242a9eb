using System.Reflection;

namespace Telrirex.Jfx.ViewModels
{
	/// <summary>
	/// The kind of lookup an argument of a function offers; it picks the lookup template.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum LookupTypes
	{
		None,
		DimensionFilter,
		Filter,
		MultiCompany,
		NonMeasure,
		Table,
		Field,
		NumericField,
		FlowFilterField,
		Company,
		Binary,
		FlowField,
		Slicers,
		Boolean,
		Codeunit,
		CodeunitFunction,
		Measure,
		BudgetValue,
		DataView,
		Date,
		SingleDate,
		LinkTable,
		LinkFilter,
		FilterField,
		Keyword,
		DataSource,
		Key,
		BudgetDimension
	}
}
