using GartaDex.Resources;
using System.Collections.Generic;

namespace Telrirex.Functions
{
	/// <summary>
	/// Contains information about what arguments should be passed to an NP function and what the different arguments mean
	/// </summary>
	internal class NPFunctionInfo : JetFunctionInfo
	{
		/// <summary>
		/// Type for date period arguments (for NP('DateFilter') and NP('Dates')) and their description
		/// </summary>
		public JetFunctionKeywordCollection DatePeriodTypeArguments { get; private set; } = null;

		/// <summary>
		/// Sets properties with function information such as name, description and arguments
		/// </summary>
		public NPFunctionInfo()
		{
			// Set name and description
			Name = JetFunctionNames.NP;
			Description = StringResources.NPDescription;

			// Set argument details for this function
			SetWhatArguments();
			// DatePeriodTypeArguments stays null until this call, so both keyword collections are
			// filled once construction finishes.
			SetDatePeriodTypeArguments();
		}

		/// <summary>
		/// Fills WhatArguments with the keywords accepted as the first argument of NP, such as
		/// 'Eval' or 'DateFilter', each paired with a tag and a description resource.
		/// </summary>
		private void SetWhatArguments()
		{
			// Create list of arguments and their description
			var args = new List<JetFunctionKeyword>
			{
				new JetFunctionKeyword("Eval", TagResources.Eval, StringResources.NPEvalDescription),
				new JetFunctionKeyword("DateFilter", TagResources.DateFilter, StringResources.NPDateFilterDescription),
				new JetFunctionKeyword("Union", TagResources.Union, StringResources.NPUnionDescription),
				new JetFunctionKeyword("Integers", TagResources.Integers, StringResources.NPIntegersDescription),
				new JetFunctionKeyword("Intersect", TagResources.Intersect, StringResources.NPIntersectDescription),
				new JetFunctionKeyword("Difference", TagResources.Difference, StringResources.NPDifferenceDescription),
				new JetFunctionKeyword("Format", TagResources.Format, StringResources.NPFormatDescription),
				new JetFunctionKeyword("Join", TagResources.Join, StringResources.NPJoinDescription),
				new JetFunctionKeyword("Split", TagResources.Split, StringResources.NPSplitDescription),
				new JetFunctionKeyword("Codeunit", TagResources.Codeunit, StringResources.NPCodeunitDescription),
				new JetFunctionKeyword("Companies", TagResources.Companies, StringResources.NPCompaniesDescription),
				new JetFunctionKeyword("Dates", TagResources.Dates, StringResources.NPDatesDescription),
				new JetFunctionKeyword("DataSources", TagResources.DataSources, StringResources.NPDataSourcesDescription),
				new JetFunctionKeyword("Language", TagResources.Language, StringResources.NPLanguageDescription),
				new JetFunctionKeyword("Formula", TagResources.Formula, StringResources.NPFormulaDescription),
				new JetFunctionKeyword("Slicer", TagResources.Slicer, StringResources.NPSlicerDescription),
			};

			// Create keyword collection
			WhatArguments = new JetFunctionKeywordCollection(StringResources.WhatCaption, args);
		}
		/// <summary>
		/// Only NP('DateFilter') and NP('Dates') take a period type, so this list is kept apart
		/// from the keywords in WhatArguments.
		/// </summary>
		private void SetDatePeriodTypeArguments()
		{
			// Each keyword's first value is the period name as written in a formula; its caption
			// and description come from string resources.
			var args = new List<JetFunctionKeyword>
			{
				new JetFunctionKeyword("Day", StringResources.DayCaption, StringResources.DayDescription),
				new JetFunctionKeyword("Week", StringResources.WeekCaption, StringResources.WeekDescription),
				new JetFunctionKeyword("Month", StringResources.MonthCaption, StringResources.MonthDescription),
				new JetFunctionKeyword("Quarter", StringResources.QuarterCaption, StringResources.QuarterDescription),
				new JetFunctionKeyword("Year", StringResources.YearCaption, StringResources.YearDescription),
			};

			// The private setter means callers can read this collection but only this class can
			// replace it.
			DatePeriodTypeArguments = new JetFunctionKeywordCollection(StringResources.PeriodTypeCaption, args);
		}
	}
}
