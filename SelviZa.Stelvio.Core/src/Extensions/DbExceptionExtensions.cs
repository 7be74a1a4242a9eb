using System;
using System.Data.Common;
using System.IO;
using System.Net.Sockets;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// Extension methods for a DbException.
   /// </summary>
   public static class DbExceptionExtensions
   {
      /// <summary>
      /// Determine if this is a situation that might work if we re-execute the request again
      /// without first re-establishing the connection. Typical use:
      ///
      /// try
      /// {
      ///    await DoSomething() on access the replicatedDatabase.
      /// }
      /// catch (DbException ex)
      /// {
      ///    if (ex.IsTransient()) {
      ///       WaitWithTimeout
      ///       if noProgressHasBeenMade, then throw
      ///       retry the execution
      ///    }
      /// }
      /// </summary>
      /// <param name="dbException">The exception to check if this is a transient exception.</param>
      /// <returns>True if this is a transient exception.</returns>
      public static bool IsTransient(this DbException dbException)
      {
         // Only the inner exception type is checked, so a DbException with no inner exception is
         // never treated as transient.
         return dbException.InnerException is IOException || // Network cable issue
                dbException.InnerException is SocketException || // Database host offline
                dbException.InnerException is TimeoutException; // Database host maxed out
      }
   }
}
