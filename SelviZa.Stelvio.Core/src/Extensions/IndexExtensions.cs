using System;
using System.Collections.Generic;
using System.Linq;
using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// Extension methods for an index.
   /// </summary>
   public static class IndexExtensions
   {
      /// <summary>
      /// Creates a copy of the specified index.
      /// </summary>
      /// <param name="index">The source index.</param>
      /// <param name="tableName">The name of the table associated to the new index (used to generate a new name).</param>
      /// <param name="newFields">The new indexed fields to associate with the new index.</param>
      public static Index CreateCopy(this Index index, string tableName, IEnumerable<IndexField> newFields)
      {
         // Example: a unique index "Name" on table "Orders" becomes "UX_Orders_Name"; a non-unique
         // one becomes "IX_Orders_Name".
         string prefix = index.Unique ? "UX" : "IX";
         string indexName = prefix + "_" + tableName + "_" + index.Name;

         // AdditionalProperties is shared by reference with the source index, not copied.
         return new Index(indexName)
         {
            Unique = index.Unique,
            AdditionalProperties = index.AdditionalProperties,
            Fields = newFields.ToList()
         };
      }

      /// <summary>
      /// Returns an enumerable collection of the table fields that belong to this index.
      /// </summary>
      /// <param name="indexFields">The index fields.</param>
      /// <param name="fields">The table fields.</param>
      /// <returns>The index fields.</returns>
      public static IEnumerable<Field> GetFields(this IEnumerable<IndexField> indexFields, List<Field> fields)
      {
         // The lookup is deferred, so a missing field throws when the result is enumerated, not
         // when this method is called.
         return indexFields
                .Select(indexField =>
                {
                   // Field names match ignoring case, and SingleOrDefault throws if two table
                   // fields differ only by case.
                   Field tableField = fields.SingleOrDefault(f =>
                      f.FieldName.Equals(indexField.FieldName, StringComparison.OrdinalIgnoreCase));

                   if (tableField == null)
                      throw new InvalidOperationException($"Index field with the name {indexField.FieldName} is not found in the fields list.");

                   return tableField;
                });
      }
   }
}
