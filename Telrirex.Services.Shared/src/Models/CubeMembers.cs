/*
 * Enums for reports, charts, data sources, schedules and visual settings, shared across the
 * service. Only the schedule frequency and conversion flag enums set explicit values, so every
 * other member's number is its position counted from zero. Adding names at the end keeps existing
 * numbers stable. Every enum here except NumberFormat is [Serializable].
 */
using System;

namespace Telrirex.Services.Shared.Models
{
	/// <summary>
	/// None is 0, so default(LegendPlacement) is None.
	/// </summary>
	[Serializable]
	public enum LegendPlacement
	{
		None,
		Bottom,
		Right,
		Left,
		Top,
	}

	/// <summary>
	/// Internal; the Web namespace declares a separate public SortDirection with the same members,
	/// so code importing both must qualify the name.
	/// </summary>
	[Serializable]
	internal enum SortDirection
	{
		Ascending,
		Descending,
	}

	[Serializable]
	public enum AxisRotation
	{
		Horizontal,
		Angled,
		Vertical,
		BestFit
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum ChartType
	{
		/// <summary>
		/// Resource keys follow ChartVisualType_ plus the member name, e.g. PieChart uses
		/// ChartVisualType_PieChart.
		/// </summary>
		[GartaDex.ResourceKey("ChartVisualType_PieChart")]
		PieChart,
		[GartaDex.ResourceKey("ChartVisualType_ColumnChart")]
		ColumnChart,
		[GartaDex.ResourceKey("ChartVisualType_LineChart")]
		LineChart,
		[GartaDex.ResourceKey("ChartVisualType_AreaChart")]
		AreaChart,
		[GartaDex.ResourceKey("ChartVisualType_DonutChart")]
		DonutChart,
		[GartaDex.ResourceKey("ChartVisualType_Slicer")]
		Slicer,
		[GartaDex.ResourceKey("ChartVisualType_BarChart")]
		BarChart,
		[GartaDex.ResourceKey("ChartVisualType_BubbleChart")]
		BubbleChart,
		[GartaDex.ResourceKey("ChartVisualType_ScatterChart")]
		ScatterChart,
		// Names the service tier (Telrirex.Services) uses.
		BubbleFinancial
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum DataSourceConfigurationType
	{
		Local,
		Centralized,
		Import,
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum DataSourceSettingsType
	{
		Local,
		Centralized,
		BelroTiaOnline,
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum IdentityType
	{
		[GartaDex.ResourceKey("IdentityType_User")]
		User,
		[GartaDex.ResourceKey("IdentityType_Group")]
		Group
	}

	public enum NumberFormat
	{
		Number,
		Currency,
		Percentage,
		Cube
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum PermissionType
	{
		FolderAdmin,
		ReportChangeOwner,
		// Names the service tier (Telrirex.Services) uses.
		AdministratorPrivilege,
		EditBudgets,
		Folders,
		Reports
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum RecurrenceType
	{
		Minutely,
		Hourly,
		Daily,
		Weekly,
		Monthly
	}

	/// <summary>
	/// NeverRun is 0 and so is the default; later members keep counting, e.g. Pending is 6 and
	/// TimedOut is 10.
	/// </summary>
	[Serializable]
	public enum ReportStatus
	{
		NeverRun,
		Started,
		Complete,
		Error,
		Cancelled,
		FatalError,
		// Names the service tier (Telrirex.Services) uses.
		Pending,
		RanOnPreset,

		// Names the web app (PririNor.Web) uses.
		Other,
		ScheduledTasksRequiringAttention,
		TimedOut
	}

	[Serializable]
	public enum ReportUploadSource
	{
		WebPortal,
		AddIn,
		File,
		UploadAsAdmin,
		Report
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum ReportUploadType
	{
		New,
		Copy,
		Overwrite,
		// Names the service tier (Telrirex.Services) uses.
		Rename
	}

	[Serializable]
	public enum ReportVersionStatus
	{
		Uploaded,
		Processing,
		Ready,
		Error,
		NameConflict,
		InvalidFile,
		// Names the service tier (Telrirex.Services) uses.
		Incompatible,
		AbortedValidation
	}

	[Serializable]
	public enum ScheduledTaskErrorStatus
	{
		NoError,
		InvalidCredentials,
		SmtpFailure,
		UnspecifiedFailure,
		M365EmailAuthenticationFailed,
		// Names the service tier (Telrirex.Services) uses.
		NoSmtpSettings,
		SwitchedOff
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum SecurityLevel
	{
		[GartaDex.ResourceKey("SecurityLevel_User")]
		User,
		[GartaDex.ResourceKey("SecurityLevel_Admin")]
		Admin,
		// Names the service tier (Telrirex.Services) uses.
		Developer
	}

	/// <summary>
	/// This is the friendly-name display format in IGpDataSourceContext and
	/// IWarehouseDataSourceContext; each member's resource key is SchemaObjectDisplayFormat_ plus
	/// its name.
	/// </summary>
	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum SchemaObjectDisplayFormat
	{
		[GartaDex.ResourceKey("SchemaObjectDisplayFormat_Caption")]
		Caption,
		[GartaDex.ResourceKey("SchemaObjectDisplayFormat_Name")]
		Name,
		[GartaDex.ResourceKey("SchemaObjectDisplayFormat_CaptionName")]
		CaptionName,
		[GartaDex.ResourceKey("SchemaObjectDisplayFormat_NameCaption")]
		NameCaption
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum MonthlyScheduleType
	{
		SpecificDay,
		LiteralDay
	}

	/// <summary>
	/// Sunday through Saturday take 0 to 6, the same numbering as System.DayOfWeek; Day is 7 and
	/// Weekday is 8.
	/// </summary>
	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum ScheduledTaskDayOfWeekType
	{
		Sunday,
		Monday,
		Tuesday,
		Wednesday,
		Thursday,
		Friday,
		Saturday,
		Day,
		Weekday
	}

	/// <summary>
	/// Values start at 1, so default(ScheduledTaskDayOfWeekFrequencyType), which is 0, names no
	/// member.
	/// </summary>
	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum ScheduledTaskDayOfWeekFrequencyType
	{
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4,
		Last = 5
	}

	[Serializable]
	public enum SharedCollectionStatus
	{
		None,
		Some,
		All
	}

	/// <summary>
	/// No access modifier, so this top-level enum is internal.
	/// </summary>
	[Serializable]
	enum MemberType
	{
		Dimension,
		Hierarchy,
		Level,
		Measure,
		// Names the service tier (Telrirex.Services) uses.
		Field,
		Descendant,
		Member
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum SlicerDisplayType
	{
		Buttons,
		DropdownList
	}

	[Serializable]
	internal enum MemberNumberFormat
	{
		GeneralNumber,
		Currency,
		Fixed,
		Standard,
		Percent,
		Scientific,
		YesNo,
		TrueFalse,
		OnOff,
		Custom
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum TargetValueDisplayType
	{
		Value,
		Variance,
		VariancePercentage,
		ValueVariancePercentage,
		VarianceVariancePercentage
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum UserReportAccessStatus
	{
		HasAccess,
		NoDataSourcePermissions,
		NoReportPermissions
	}

	/// <summary>
	/// Slicer here is 3 while ChartType.Slicer is 5, because the two enums number independently; a
	/// cast between them does not map by name.
	/// </summary>
	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum VisualType
	{
		Chart,
		Image,
		Text,
		Slicer,
		DataGrid,
		RangeSlicer,
		PerformanceTile,
		// Names the service tier (Telrirex.Services) uses.
		Pivot
	}

	[Serializable]
	internal enum QueryLimitType
	{
		Items,
		Percent,
	}

	/// <summary>
	/// [Flags] with values 1, 2 and 4, so members combine by bitwise OR: Normal | ConversionOnly is
	/// 5, and (value &amp; ReportOptions) != 0 tests one bit. Zero has no name.
	/// </summary>
	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	[Flags]
	public enum NimbusConversionOperationTypes {
		Normal = 1,
		ReportOptions = 1 << 1,
		ConversionOnly = 1 << 2
	}
}
