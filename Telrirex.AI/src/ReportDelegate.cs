using Telrirex.Excel;
using System;
using System.Linq;

namespace Telrirex.AI
{
    /// <summary>
    /// Delegate type to call to run reports evaluation.
    /// </summary>
    /// <param name="purgeCache">Whether to purge the cache.</param>
    /// <param name="restoreUserData">Whether to restore user data from temporary files.</param>
    /// <param name="publish">Whether to copy from workbooks folder to temp folder.</param>
    /// <param name="deleteAutoHidden">Whether to delete auto-hidden columns.</param>
    /// <param name="scheduled">Whether this is a run scheduled as a result of an onchange event rather than explicit report run order.</param>
    /// <param name="canceled">Output parameter.  True if report run has been cancelled by user.</param>
    public delegate void ReportDelegate(bool purgeCache, bool restoreUserData, bool publish, bool deleteAutoHidden, bool scheduled, out bool canceled);
}
