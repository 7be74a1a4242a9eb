/*
 * Uses the OLE data source's literals but sets the trim format to RTRIM, so trimmed DB2 text
 * fields become RTRIM(field).
 */
using Telrirex.Data.Shared.Ado;

namespace Telrirex.Data.Ado
{
	internal class DB2DataSource : OleDataSource
	{
		#region Constructors

		public DB2DataSource(AdoDataSourceInfo info) : base(info) { }

		#endregion

		#region Overrides

		protected override void LoadSchemaLiteralsFromDatabase(AdoDataSourceSchemaLiterals literals)
		{
			base.LoadSchemaLiteralsFromDatabase(literals);

			literals.TrimFormatString = "RTRIM({0})";
		}

		#endregion
	}
}
