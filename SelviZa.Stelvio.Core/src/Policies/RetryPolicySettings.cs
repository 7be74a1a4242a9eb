namespace SelviZa.Stelvio.Core.Policies
{
    using System;

    /// <summary>
    /// Both values are nullable. Unset values fall back to 0 retries and no wait in
    /// PolicyBuilderExtensions.
    /// </summary>
    public class RetryPolicySettings
    {
        /// <summary>
        /// Gets or sets the number of retries to try
        /// </summary>
        public int? RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of time to wait between each retry
        /// </summary>
        public TimeSpan? WaitTime { get; set; }
    }
}
