/*
 * Adapts an OLE DB data source by letting the base class read the schema literals from the
 * database and then replacing several of them with fixed values.
 */
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;

namespace Telrirex.Data.Ado
{
	internal class AccessDataSource : OleDataSource
	{
		public AccessDataSource(AdoDataSourceInfo info)
			: base(info, new OleDataSourceSchema((bool)info.CaseSensitiveSchema, false))
		{
		}

		protected override void LoadSchemaLiteralsFromDatabase(AdoDataSourceSchemaLiterals literals)
		{
			// Runs first so that the fixed assignments below take the place of whatever the
			// database reported.
			base.LoadSchemaLiteralsFromDatabase(literals);

			literals.DatePrefix = "#";
			literals.DateSuffix = "#";
			literals.DBTrue = "TRUE";
			literals.DBFalse = "FALSE";
			literals.TrimFormatString = "RTRIM({0})";
			literals.DateFormat = "yyyy-MM-dd HH:mm:ss";
			literals.ToUpperFunction = "UCASE";
		}
	}
}
