namespace Telrirex.Jfx.Views {
    /// <summary>
    /// Handler of DateLookupControl.LookupCompleted.
    /// </summary>
    internal delegate void DateLookupCompleteEventHandler(object sender, DateLookupCompleteEventArgs e);
}
