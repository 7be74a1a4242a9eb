/*
 * Holds the identifiers and column names of the friendly-name mapping tables as string values, one
 * nested class per table with its columns under Fields. The Tables enum repeats the group,
 * table-map and field-map identifiers in Description attributes, so an enum member can be turned
 * back into the same text as the matching Id.
 */
using System.ComponentModel;

namespace Telrirex.Data.Ado
{
	internal static class FriendlyNameTables
	{
		internal static class JetFriendlyPhysicalGroup
		{
			public static string Id = @"JETFPG";

			public static class Fields
			{
				public const string FriendlyPhysicalGroup = @"FPG";
				public const string JetName = @"JETNAME";
			}
		}

		internal static class JetTableMap
		{
			public static string Id = @"JETTMAP";

			public static class Fields
			{
				public const string FriendlyPhysicalGroup = @"FPG";
				public const string TableFriendlyName = @"TFN";
				public const string TablePhysicalName = @"TPN";
				public const string TableTechnicalName = @"TTN";
			}
		}

		internal static class JetFieldMap
		{
			public static string Id = @"JETFMAP";

			public static class Fields
			{
				public const string FriendlyPhysicalGroup = @"FPG";
				public const string TablePhysicalName = @"TPN";
				public const string FieldFriendlyName = @"FFN";
				public const string FieldPhysicalName = @"FPN";
				public const string FieldTechnicalName = @"FTN";
			}
		}

		/// <summary>
		/// Its ValuePhysicalName and ValueFriendlyName columns, VPN and VFN, are the names
		/// HandleValueCaptionsRequested reads as literals from each row of a value caption table.
		/// </summary>
		internal static class JetValueMap
		{
			public static string Id = @"JETVMAP";

			public static class Fields
			{
				public const string FriendlyPhysicalGroup = @"FPG";
				public const string TablePhysicalName = @"TPN";
				public const string FieldPhysicalName = @"FPN";
				public const string ValuePhysicalName = @"VPN";
				public const string ValueFriendlyName = @"VFN";
			}
		}

		/// <summary>
		/// Each Description text must stay equal to the Id of the class it stands for.
		/// </summary>
		internal enum Tables
		{
			[Description(@"JETFPG")]
			GroupTable,
			[Description(@"JETTMAP")]
			TableMapTable,
			[Description(@"JETFMAP")]
			FieldMapTable
		}
	}
}
