using System;
using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// Extends the QueryField class.
   /// </summary>
   public static class QueryFieldExtensions
   {
      /// <summary>
      /// Returns the target name of the field with fallback to source name when the target name is not specified.
      /// </summary>
      /// <param name="queryField">The query field.</param>
      public static string GetActualTargetName(this QueryField queryField)
      {
         if (queryField == null)
            throw new ArgumentNullException("queryField");

         // A blank or whitespace target name falls back to the source name; the target name is
         // returned without trimming.
         return !string.IsNullOrWhiteSpace(queryField.TargetName) ? queryField.TargetName : queryField.SourceName;
      }

      /// <summary>
      /// Returns the output field based on the query and source table.
      /// </summary>
      /// <param name="queryField">The query field.</param>
      /// <param name="sourceTable">Source table field resides in.</param>
      public static Field GetOutputField(this QueryField queryField, Table sourceTable)
      {
         // Type, nullability and AdditionalProperties come from the source field, and only the
         // name is changed to the target name.
         Field sourceField = sourceTable.GetFieldByName(queryField.SourceName);

         return new Field(queryField.GetActualTargetName(), sourceField.DataType)
         {
            Nullable = sourceField.Nullable,
            AdditionalProperties = sourceField.AdditionalProperties
         };
      }
   }
}
