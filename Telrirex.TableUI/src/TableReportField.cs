using System.Reflection;

namespace Telrirex.TableUI
{
	/// <summary>
	/// One column of a table report: its header and what fills it. A normal field holds the field
	/// name, a formula field the formula (both strings); flow, link and link-sum fields hold a
	/// SpecialFieldInfo. Table is the table the field belongs to (none for a formula).
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class TableReportField
	{
		public TableReportField(object field, string header, TableReportFieldTypes type, string table = null)
		{
			Field = field;
			Header = header;
			Type = type;
			Table = table;
		}

		public object Field { get; private set; }

		public string Header { get; private set; }

		public TableReportFieldTypes Type { get; private set; }

		public string Table { get; private set; }
	}
}
