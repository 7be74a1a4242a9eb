/*
 * Internal enums for logging, field and lookup value types, relative date filters, hierarchy and
 * level kinds, and thresholds, plus a search-result interface and the public ReportOpenType.
 */
using System;

namespace Telrirex.Services.Shared.Models
{
	/// <summary>
	/// Generic over the type of Id; Id is read-only while Name and Description are settable.
	/// </summary>
	internal interface ISearchResult<T>
	{
		T Id { get; }
		string Name { get; set; }
		string Description { get; set; }
	}

	[Serializable]
	internal enum LoggingLevel
	{
		Normal,
		Verbose,
	}

	[Serializable]
	internal enum FieldType
	{
		Date,
		Number,
		String,
	}

	[Serializable]
	internal enum LookupValueType
	{
		String,
		Numeric,
		Date,
		// Names the service tier (Telrirex.Services) uses.
		Table
	}

	[Serializable]
	internal enum RelativeDateFilterType
	{
		Today,
		ThisWeek,
		ThisMonth,
		ThisQuarter,
		ThisHalfYear,
		ThisYear,
		Yesterday,
		PriorWeek,
		PriorMonth,
		PriorQuarter,
		PriorHalfYear,
		PriorYear
	}

	[Serializable]
	internal enum HierarchyType
	{
		Attribute,
		User,
		ParentChild
	}

	/// <summary>
	/// Every Time* value has the Time bit (4) set, e.g. TimeMonths 132 = 128 + 4. Date has no
	/// explicit value, so it takes 4101, one past TimeUndefined.
	/// </summary>
	[Serializable]
	internal enum LevelType
	{
		Unknown = -1,
		Time = 4,
		TimeYears = 20,
		TimeHalfYears = 36,
		TimeQuarters = 68,
		TimeMonths = 132,
		TimeWeeks = 260,
		TimeDays = 516,
		TimeHours = 772,
		TimeMinutes = 1028,
		TimeSeconds = 2052,
		TimeUndefined = 4100,
		// Names the service tier (Telrirex.Services) uses.
		Date
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	internal enum ThresholdType
	{
		Value,
		Percentage
	}

	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum ReportOpenType
	{
		Ask,
		ExcelOnline,
		Download,
		// Names the web app (PririNor.Web) uses.
		Link,
		AsPreviousClient
	}
}
