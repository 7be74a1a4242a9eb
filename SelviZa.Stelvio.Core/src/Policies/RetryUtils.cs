namespace SelviZa.Stelvio.Core.Policies
{
    using System;
    using Polly;

    public static class RetryUtils
    {
        /// <summary>
        /// Defines a base polly policy builder that matches all exceptions except those that indicate that the operation should not be retried e.g. OperationCanceledException
        /// </summary>
        public static PolicyBuilder ForMostExceptions => Policy.Handle<Exception>(ex => !(ex is OperationCanceledException || ex is RetryAbandonException));

        /// <summary>
        /// Defines a base polly policy builder that matches all exceptions except those that indicate that the operation should not be retried e.g. OperationCanceledException That match the predicate
        /// </summary>
        public static PolicyBuilder ForMostExceptionsUsePredicate(Func<Exception, bool> exceptionPredicate) => Policy.Handle<Exception>(ex => !(ex is OperationCanceledException || ex is RetryAbandonException) && exceptionPredicate.Invoke(ex));
    }
}
