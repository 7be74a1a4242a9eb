using System;
using System.Diagnostics;


namespace GartaDex
{
	/// <summary>
	/// Provides extensions to the stopwatch class.
	/// </summary>
	internal static class StopwatchExtensions
    {
        /// <summary>
        /// Gets the total number of seconds elapsed in a stopwatch.
        /// </summary>
        public static int GetSecondsAsInt(this Stopwatch stopwatch)
        {
            if (stopwatch == null)
                throw new ArgumentNullException("stopwatch");

            try
            {
                var span = stopwatch.Elapsed;
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // value: 1.5 s gives 2, and 2.5 s also gives 2.
                return Convert.ToInt32(span.TotalSeconds);
            }
            catch
            {
                // Reached when the elapsed seconds fall outside the int range and the conversion
                // overflows.
                return -1;
            }
        }
    }
}
