/*
 * Lists the actions offered for a report run, each tagged with a resource key for its caption, and
 * the states a run moves through.
 */
using GartaDex;

namespace Telrirex.TrayApplication.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ReportRunAction
    {
        /// <summary>
        /// Unlike the other members, Cancel uses the shared CancelCaption key rather than a
        /// ReportRunAction_ key.
        /// </summary>
        [ResourceKey("CancelCaption")]
        Cancel,
        [ResourceKey("ReportRunAction_Restart")]
        Restart,
        [ResourceKey("ReportRunAction_Open")]
        Open,
        [ResourceKey("ReportRunAction_Remove")]
        Remove,
        [ResourceKey("ReportRunAction_OpenFileLocation")]
        OpenFileLocation,
        [ResourceKey("ReportRunAction_ShowError")]
        ShowError,
    }

    /// <summary>
    /// Run states carry no resource keys, unlike the actions above.
    /// </summary>
    internal enum ReportRunStatus {
        Pending,
        Running,
        Completed,
        Stopped,
        Errored,
    }

}
