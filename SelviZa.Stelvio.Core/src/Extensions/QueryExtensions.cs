using System;
using System.Collections.Generic;
using System.Linq;
using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Extensions
{
   public static class QueryExtensions
   {
      private const string ERROR_FIELD_NOT_FOUND_IN_QUERY = "Field not found in query: {0}.";

      /// <summary>
      /// Returns the query field whose source name matches the specified field name (case-insensitive).
      /// </summary>
      /// <param name="query">The query to search.</param>
      /// <param name="fieldName">The field name to search for.</param>
      public static QueryField GetFieldBySourceName(this Query query, string fieldName)
      {
         if (query == null)
            throw new ArgumentNullException("query");

         QueryField queryField = query
                                     .Fields
                                     .Find(field => string.Equals(field.SourceName, fieldName, StringComparison.OrdinalIgnoreCase));

         if (queryField == null)
         {
            string message = string.Format(ERROR_FIELD_NOT_FOUND_IN_QUERY, fieldName);
            throw new ArgumentException(message);
         }

         return queryField;
      }

      /// <summary>
      /// Creates an ordered list of fields that are part of the file.
      /// </summary>
      /// <param name="query">The query to get the fields of.</param>
      /// <param name="sourceTable">The source table that contains the query.</param>
      /// <returns>The list of output fields.</returns>
      public static List<Field> GetFields(this Query query, Table sourceTable)
      {
         if (query == null)
            throw new ArgumentNullException("query");
         if (sourceTable == null)
            throw new ArgumentNullException("sourceTable");

         return query
                  .Fields
                  .Select(field => field.GetOutputField(sourceTable))
                  .ToList();
      }

      /// <summary>
      /// Returns a list of indices on the query output table.
      /// </summary>
      /// <param name="query">The query to get the indices of.</param>
      /// <param name="sourceTable">The source table that contains the query.</param>
      /// <returns>The list of indices.</returns>
      public static List<Index> GetIndices(this Query query, Table sourceTable)
      {
         if (query == null)
            throw new ArgumentNullException("query");
         if (sourceTable == null)
            throw new ArgumentNullException("sourceTable");

         // ToDictionary throws if two query fields share a source name, and source name matching
         // here is case-sensitive.
         var queryFieldLookupBySourceName = query.Fields.ToDictionary(x => x.SourceName);

         var result = new List<Index>();

         foreach (Index index in sourceTable.Indices)
         {
            // An index is carried over only if every one of its fields is in the query; a partial
            // match would create an index on missing columns.
            bool includeIndex =
               index.Fields.TrueForAll(
                  field => queryFieldLookupBySourceName.ContainsKey(field.FieldName));

            if (!includeIndex)
               continue;

            // Map index fields to the output query (if they named the field differently, we can no longer
            // use the source name)
            Index outputIndex =
               index.CreateCopy(
                  query.GetOutputTableName(),
                  index
                     .Fields
                     .Select(field => new IndexField(
                        queryFieldLookupBySourceName[field.FieldName].GetActualTargetName(),
                        field.SortOrder,
                        field.Length)));

            result.Add(outputIndex);
         }

         return result;
      }

      /// <summary>
      /// Creates the target file name.
      /// </summary>
      /// <param name="query">The query to get the target file name of.</param>
      public static string GetOutputTableName(this Query query)
      {
         if (query == null)
            throw new ArgumentNullException("query");

         // TargetName takes priority unless it is blank; example: TargetName "  " with TableName "
         // Orders " gives "Orders".
         string outputTableName = !string.IsNullOrWhiteSpace(query.TargetName)
                                     ? query.TargetName
                                     : query.TableName;

         return outputTableName.Trim();
      }

      /// <summary>
      /// Returns the primary key strings in the replicated query.
      /// </summary>
      /// <param name="query">The query to get the primary keys of.</param>
      /// <param name="sourceTable">The source table that contains the query.</param>
      public static List<PrimaryKeyField> GetPrimaryKeyFields(this Query query, Table sourceTable)
      {
         if (query == null)
            throw new ArgumentNullException("query");
         if (sourceTable == null)
            throw new ArgumentNullException("sourceTable");

         var queryFieldLookupBySourceName = query.Fields.ToDictionary(queryField => queryField.SourceName);

         // If any primary key field is left out of the query, the result is an empty list instead
         // of a partial key.
         bool isAllPrimaryKeyFieldsInQuery =
            sourceTable
               .PrimaryKey
               .TrueForAll(field => queryFieldLookupBySourceName.ContainsKey(field.FieldName));

         var primaryKeyFields = new List<PrimaryKeyField>();
         if (isAllPrimaryKeyFieldsInQuery)
         {
            string targetTableName = query.GetOutputTableName();

            foreach (PrimaryKeyField primaryKeyField in sourceTable.PrimaryKey)
            {
               QueryField queryField = queryFieldLookupBySourceName[primaryKeyField.FieldName];
               string targetFieldName = queryField.GetActualTargetName();
               // KeySequence and Name are copied over, while the table and field names are changed
               // to the output names.
               primaryKeyFields.Add(CopyPrimaryKeyField(primaryKeyField, targetTableName, targetFieldName));
            }
         }

         return primaryKeyFields;
      }

      /// <summary>
      /// Returns the fields in the source table that correspond to the query fields.
      /// </summary>
      /// <param name="query">The query to get the source fields of.</param>
      /// <param name="sourceTable">The source table that contains the query.</param>
      public static List<Field> GetSourceFields(this Query query, Table sourceTable)
      {
         if (query == null)
            throw new ArgumentNullException("query");
         if (sourceTable == null)
            throw new ArgumentNullException("sourceTable");

         return query
                  .Fields
                  .Select(field => sourceTable.GetFieldByName(field.SourceName))
                  .ToList();
      }

      private static PrimaryKeyField CopyPrimaryKeyField(PrimaryKeyField field, string tableName, string fieldName)
      {
         return new PrimaryKeyField
         {
            FieldName = fieldName,
            KeySequence = field.KeySequence,
            Name = field.Name,
            TableName = tableName
         };
      }
   }
}
