/*
 * Adapts the OLE DB data source to FoxPro tables. It sets FoxPro's boolean literals, backtick
 * quoting, RTRIM trimming and date format on top of the literals the base class loads. It also
 * keeps memo-type fields out of generated sorting and DISTINCT, since FoxPro cannot sort or
 * compare them.
 */
using System; using System.Linq; using System.Collections.Generic; using System.Text.RegularExpressions; using Telrirex.Data.Shared; using Telrirex.Data.Shared.Ado; using GartaDex; using Telrirex.Services.Shared.Models; namespace Telrirex.Data.Ado {

    class FoxProDataSource : OleDataSource {
	public FoxProDataSource(AdoDataSourceInfo info)
	: base(info) {
	}
	
	protected override void LoadSchemaLiteralsFromDatabase(AdoDataSourceSchemaLiterals literals) {
		// The base values load first, so the assignments below override any literal it set.
		base.LoadSchemaLiteralsFromDatabase(literals);
		literals.DBTrue = ".T.";
		literals.DBFalse = ".F.";
		literals.QuotePrefix = "`";
		literals.QuoteSuffix = "`";
		literals.TrimFormatString = "RTRIM({0})";
		literals.DateFormat = "yyyy-MM-dd HH:mm:ss";
	}
	
	/// <summary>
	/// Each requested field not already in the sort list is added as ascending, unless the schema
	/// marks it as text or binary. Fields already present keep their existing sort direction.
	/// </summary>
	protected override void AppendSortFields(TableInfo table, SortFieldCollection sortFields, IList<string> fields, TableJoinCollection joinTables = null) {
		if (sortFields == null)
			sortFields = new SortFieldCollection();
	
		foreach (string fieldName in fields) {
			if (!sortFields.Contains(fieldName)) {
				// The indexer lookup assumes each name in fields exists in the table schema.
				FieldInfo field = table.Fields[fieldName];
				
				// FoxPro does not support sorting and comparison on memo fields
				if (!Schema.FieldIsText(field) && !Schema.FieldIsBinary(field))
					sortFields.Add(fieldName, SortTypes.Ascending);
			}
		}
	}
	
	protected override bool UseDistinct(TableInfo table, SortFieldCollection sortFields, List<string> fields, List<string> linkFields, TableJoinCollection joinTables = null) {
		// Any selected text field disables DISTINCT outright, before the base class is asked.
		if (fields.Select(fieldName => table.Fields[fieldName]).Any(field => Schema.FieldIsText(field)))
			return false;
		
		// A null join collection becomes an empty one before the base decision runs.
		if (joinTables == null)
			joinTables = new TableJoinCollection();
	
		return base.UseDistinct(table, sortFields, fields, linkFields, joinTables);
	}
}
 }
