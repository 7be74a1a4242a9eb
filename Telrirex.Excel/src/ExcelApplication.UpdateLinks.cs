namespace Telrirex.Excel
{
    internal partial class ExcelApplication
    {
        /// <summary>
        /// Workbooks with links then open without asking whether to update them.
        /// </summary>
        public void DisableUpdateLinkDialog() => Application.AskToUpdateLinks = false;
    }
}
