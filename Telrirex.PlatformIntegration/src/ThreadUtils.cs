/*
 * Runs a callback that needs a single-threaded apartment, either inline or on a new STA thread
 * driven by a WPF dispatcher, and hands its result back through a task.
 */
namespace Telrirex.PlatformIntegration
{
   using System.Diagnostics.CodeAnalysis;
   using System.Threading;
   using System.Threading.Tasks;
   using System.Windows.Threading;

   [SuppressMessage("Microsoft.Maintainability", "CA1515:ConsiderMakingPublicTypesInternal", Justification = "Todo")]
   internal static class ThreadUtils
   {
      public static Task<TResult> RunInStaThread<TResult>(System.Func<Task<TResult>> callback)
      {
         // On an STA caller the callback runs synchronously here, so an exception thrown before
         // its first await reaches the caller directly.
         return Thread.CurrentThread.GetApartmentState() == ApartmentState.STA
             ? callback()
             : RunInNewStaThread(callback);
      }

      public static Task<TResult> RunInNewStaThread<TResult>(System.Func<Task<TResult>> callback)
      {
         var tcs = new TaskCompletionSource<TResult>();

         // This is a foreground thread, so it keeps the process alive until its dispatcher shuts
         // down.
         Thread thread = new Thread(() =>
         {
            /* Changed from Dispatcher.CurrentDispatcher.Invoke to Dispatcher.CurrentDispatcher.InvokeAsync
            * The bug if Invoke is still being performed we started kill Dispatcher which will throw exception

            https://dotnet.microsoft.com/download/dotnet-framework-runtime/net48
            */
            var dispatcher = Dispatcher.CurrentDispatcher;
            dispatcher.InvokeAsync(async () =>
            {
               try
               {
                  // Awaits inside the callback resume on this dispatcher, which is why the loop
                  // must keep running until the callback finishes.
                  var result = await callback();
                  tcs.SetResult(result);
               }
               catch (System.Exception error)
               {
                  tcs.SetException(error);
               }

               // Shutdown is requested only after the task is completed, at Background priority,
               // so queued higher-priority work still runs first; Dispatcher.Run then returns and
               // the thread ends.
               dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
            });

            Dispatcher.Run();
         });
         thread.SetApartmentState(ApartmentState.STA);
         thread.Start();

         return tcs.Task;
      }
   }
}
