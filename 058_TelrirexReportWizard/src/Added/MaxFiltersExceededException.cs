using System;
using GartaDex;

namespace Telrirex.ReportWizard
{
    /// <summary>
    /// Thrown when a report would get more filters than a report allows.
    /// </summary>
    [Serializable]
    internal class MaxFiltersExceededException : BelroTiaException
    {
        public MaxFiltersExceededException()
        {
        }
    }
}
