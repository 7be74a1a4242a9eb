using System.Data;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// Extension methods for a db type.
   /// </summary>
   public static class DbTypeExtensions
   {
      /// <summary>
      /// Determines if this DB type represents a date and time data type.
      /// </summary>
      /// <param name="dbType">The DBType to test.</param>
      /// <returns>True if this is a date and time data type.</returns>
      public static bool IsDateTime(this DbType dbType)
      {
         // DbType.Date and DbType.Time are not included, so fields of those types return false.
         return (dbType == DbType.DateTime) ||
                (dbType == DbType.DateTime2) ||
                (dbType == DbType.DateTimeOffset);
      }

      /// <summary>
      /// Determines if this DB type represents a string data type.
      /// </summary>
      /// <param name="dbType">The DBType to test.</param>
      /// <returns>True if this is a string data type.</returns>
      public static bool IsString(this DbType dbType)
      {
         switch (dbType)
         {
            // The fixed-length Unicode type StringFixedLength is in this list, so it returns
            // true.
            case DbType.AnsiStringFixedLength:
            case DbType.StringFixedLength:
            case DbType.AnsiString:
            case DbType.String:
               return true;
            default:
               return false;
         }
      }
   }
}
