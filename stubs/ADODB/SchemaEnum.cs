// Stand-in for the ADODB COM interop assembly (Microsoft ActiveX Data Objects), which NuGet does not
// serve: only the schema rowset names the data sources ask for, with ADO's values.
namespace ADODB
{
    public enum SchemaEnum
    {
        adSchemaDBInfoLiterals = 2,
        adSchemaStatistics = 19,
        adSchemaTables = 20,
        adSchemaPrimaryKeys = 28
    }
}
