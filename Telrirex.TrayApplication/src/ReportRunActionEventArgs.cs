/*
 * Carries one ReportRunAction as event data; the value is set in the constructor and cannot change
 * afterwards.
 */
using System;
using Telrirex.TrayApplication.ViewModels;

namespace Telrirex.TrayApplication
{
    internal class ReportRunActionEventArgs : EventArgs
    {
        #region Properties

        public ReportRunAction ReportRunAction { get; }

        #endregion

        #region Constructors

        public ReportRunActionEventArgs(ReportRunAction reportRunAction)
        {
            ReportRunAction = reportRunAction;
        }

        #endregion
    }
}
