using Polly;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// This class fills gaps in .NET REST API, to support cancellation tokens etc
   /// Once these features are added to the framework, this poly-fill class can be retired.
   /// </summary>
   public static class PolyFillExtensions
   {
      /// <summary>
      /// Copies a stream to a destination stream, returning early with a cancellation
      /// exception when the cancellation token is signalled.
      /// </summary>
      /// <param name="stream">The Stream to copy to a destination stream.</param>
      /// <param name="destination">The destination Stream.</param>
      /// <param name="cancellationToken">The Cancellation Token.</param>
      public static async Task CopyToAsync(
         this Stream stream,
         Stream destination,
         CancellationToken cancellationToken)
      {
         // The copy itself gets no token; after cancellation this returns early while the copy may
         // still run on in the background.
         Task cancelTask = cancellationToken.ToTask();
         Task workTask = stream.CopyToAsync(destination);

         Task finishedTask = await Task.WhenAny(cancelTask, workTask);
         if (finishedTask == cancelTask)
         {
            cancellationToken.ThrowIfCancellationRequested();
         }

         await workTask;
      }

      /// <summary>
      /// Wrap a stream with a StreamReader and open the stream with UTF8.
      /// </summary>
      /// <param name="stream">The Stream to a data source.</param>
      /// <param name="leaveOpen">Whether to leave the stream open when complete.</param>
      public static StreamReader CreateStreamReader(this Stream stream, bool leaveOpen = false)
      {
         // The encoding is detected from a byte order mark and falls back to UTF8, with a
         // 1024-byte buffer.
         return new StreamReader(
            stream,
            System.Text.Encoding.UTF8,
            true,
            1024,
            leaveOpen);
      }

      /// <summary>
      /// Return the content as a stream on HTTP. This implementation is supporting cancellation.
      /// One potential flaw of this approach is memory leaks if the Stream isn't properly disposed.
      /// </summary>
      public static async Task<Stream> ReadAsStreamAsync(this HttpContent content, CancellationToken cancellationToken)
      {
         // Cancellation only stops the wait. If the read finishes later, the stream it returns is
         // never disposed.
         Task cancelTask = cancellationToken.ToTask();
         Task<Stream> readTask = content.ReadAsStreamAsync();

         Task finishedTask = await Task.WhenAny(cancelTask, readTask);
         if (finishedTask == cancelTask)
         {
            cancellationToken.ThrowIfCancellationRequested();
         }

         return await readTask;
      }

      /// <summary>
      /// Returns the content as a String on HTTP. This implementation is supporting cancellation.
      /// </summary>
      public static async Task<string> ReadAsStringAsync(this HttpContent content, CancellationToken cancellationToken)
      {
         Task cancelTask = cancellationToken.ToTask();
         Task<string> readTask = content.ReadAsStringAsync();

         Task finishedTask = await Task.WhenAny(cancelTask, readTask);
         if (finishedTask == cancelTask)
         {
            cancellationToken.ThrowIfCancellationRequested();
         }

         return await readTask;
      }

      /// <summary>
      /// Allow a CancellationToken to be waitable as a task.
      /// </summary>
      /// <param name="cancelToken">The CancelToken to convert.</param>
      public static Task ToTask(this CancellationToken cancelToken)
      {
         // This task never completes if the token is never cancelled, and the registration is not
         // disposed.
         var tcs = new TaskCompletionSource<object>();
         if (cancelToken.IsCancellationRequested)
         {
            tcs.SetCanceled();
         }
         else
         {
            // Registration runs the callback at once if the token is cancelled between the check
            // and this call.
            cancelToken.Register(() => tcs.SetCanceled());
         }
         return tcs.Task;
      }
   }
}
