/*
 * Supplies a query validator for given settings, and valid table and field names chosen by target
 * connector type name.
 */
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface IQueryValidatorProvider
    {
        IQueryValidator GetValidator(SettingsBase settings);

        string GetValidTableName(string tableName, string targetConnectorTypeName);

        string GetValidTargetFieldName(string fieldName, string targetConnectorTypeName);
    }
}
