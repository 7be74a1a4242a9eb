/*
 * Wraps field and table metadata for query building and gives each wrapper a fresh GUID string Id,
 * so the same source field or table can appear more than once under separate ids. Each wrapper
 * copies the source's settings; QueryTable also starts with an empty QueryFields dictionary and an
 * empty JoinTables list.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Telrirex.Data.Ado {
	internal class QueryField : FieldInfo {
		public string Id { get; private set; }
		public string TableId { get; set; }
		
		public QueryField(FieldInfo field) : base(field.Name, field.Type, field.Class) {
			Id = Guid.NewGuid().ToString();
			CaseSensitive = field.CaseSensitive;
			Caption = field.Caption;
			IsCodeField = field.IsCodeField;
		}
	}

	internal class QueryTable : AdoTableInfo {
		public string Id { get; }
		public bool IsJoinTable { get; set; }
		public Dictionary<string, QueryField> QueryFields { get; }
		public List<string> JoinTables { get; }
		
		public QueryTable(AdoTableInfo table) : base(table.Name, table.Caption, table.Catalog, table.Schema, table.CaseSensitive, table.IsView, table.RecordCount) {
			Id = Guid.NewGuid().ToString();
			QueryFields = new Dictionary<string, QueryField>();
			JoinTables = new List<string>();
			Fields = table.Fields;
			PrimaryKey = table.PrimaryKey;
			Postfix = table.Postfix;
		}
		/// <summary>
		/// Returns true when the string is a QueryFields key or equals any field's Name by exact,
		/// case-sensitive comparison, so either an id or a field name is accepted.
		/// </summary>
		public bool ContainsField(string id) {
			return QueryFields.ContainsKey(id) || QueryFields.Any(f => f.Value.Name == id);
		} 
	}
}
