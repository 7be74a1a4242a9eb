using SelviZa.Stelvio.Core.Replication;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// Extension methods for Field.
   /// </summary>
   public static class FieldExtensions
   {
      /// <summary>
      /// Converts a Field to an IndexField.
      /// </summary>
      /// <param name="field">The field to convert.</param>
      public static IndexField ToIndexField(this Field field)
      {
         // The index field always sorts ascending and has no length limit.
         return new IndexField(field.FieldName, SortOrder.Ascending, null);
      }
   }
}
