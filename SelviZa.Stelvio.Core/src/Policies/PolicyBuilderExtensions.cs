namespace SelviZa.Stelvio.Core.Policies
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Polly;
    using Polly.Retry;

    public static class PolicyBuilderExtensions
    {
        /// <summary>
        /// Constructs an async retry policy with the given settings and a synchronous retry notification.
        /// </summary>
        /// <param name="policyBuilder"></param>
        /// <param name="settings">The retry policy settings</param>
        /// <param name="onRetry">An optional notification that the policy is going to retry</param>
        /// <returns>An async retry policy</returns>
        public static AsyncRetryPolicy FromSettings(this PolicyBuilder policyBuilder, RetryPolicySettings settings, Action<Exception, TimeSpan, int, Context> onRetry = null)
        {
            // A no-op callback is used when none is given, so Polly always receives a non-null
            // delegate.
            onRetry ??= (_, __, ___, ____) => {};

            // A missing RetryCount becomes 0, so the policy does not retry. A missing WaitTime
            // becomes TimeSpan.Zero, so retries happen with no delay. The wait is the same for
            // every attempt.
            return policyBuilder.WaitAndRetryAsync
            (
                settings.RetryCount.GetValueOrDefault(),
                _ => settings.WaitTime.GetValueOrDefault(),
                onRetry
            );
        }

        /// <summary>
        /// Constructs a retry policy with the given settings.
        /// </summary>
        /// <param name="policyBuilder"></param>
        /// <param name="settings">The retry policy settings</param>
        /// <param name="onRetry">An optional asynchronous notification that the policy is going to retry</param>
        /// <returns>An async retry policy</returns>
        public static AsyncRetryPolicy FromSettingsAsync(this PolicyBuilder policyBuilder, RetryPolicySettings settings, Func<Exception, TimeSpan, int, Context, Task> onRetry = null)
        {
            // The async variant awaits the callback before each wait, so a slow callback delays
            // the retry.
            onRetry ??= (_, __, ___, ____) => Task.CompletedTask;

            return policyBuilder.WaitAndRetryAsync
            (
                settings.RetryCount.GetValueOrDefault(),
                _ => settings.WaitTime.GetValueOrDefault(),
                onRetry
            );
        }
    }
}
