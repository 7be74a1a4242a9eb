/*
 * Declares conversion of target table and field names, plus bool checks of indexes, queries and
 * fields against tables; each check gives details through an out error string or a FieldValidation
 * list.
 */
using System.Collections.Generic;

using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Connectors
{
    public interface IQueryValidator
    {
        string GetValidTableName(string tableName);

        string GetValidTargetFieldName(string fieldName);

        bool IsIndexValid(Index index, Table table, out string error);

        bool TablesValidation(IList<Query> queries, IList<Table> tables, out List<FieldValidation> fieldsValidation);

        bool FieldsValidation(Query query, Table table, out List<FieldValidation> fieldsValidation);

        bool IsQueryValid(Query query, Table table, out List<FieldValidation> fieldsValidation);
    }
}
