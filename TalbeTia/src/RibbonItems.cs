/*
 * Bit flags naming ribbon commands, held in a long because several values exceed 32 bits. Each
 * member is a single distinct bit, so any set of commands fits in one value; for example, Design |
 * Refresh is 0x1 + 0x4 = 0x5. A flag is tested by masking it against the value.
 */
using System;

namespace TalbeTia
{
    [Flags]
    public enum RibbonItems : long
    {
        Design = 0x1,
        Report = 0x2,
        Refresh = 0x4,
        Unlock = 0x8,
        Unhide = 0x10,
        PurgeCache = 0x20,
        
        ReportOptions = 0x40,
        FunctionWizard = 0x80,
        ReportWizard = 0x100,
        TableBuilder = 0x400,
        Browser = 0x800,
        Snippets = 0x1000,
        PivotTable = 0x2000,
        Quote = 0x4000,
        Drilldown = 0x8000,
        CheckError = 0x10000,
        Schedule = 0x20000,
        UserData = 0x40000,
        Settings = 0x80000,
        DefaultDataSource = 0x200000,
        DefaultCompany = 0x400000,
        /// <summary>
        /// TestConnection is bit 44, between AccessReportsCenter (bit 43) and RunFromCache (bit
        /// 45), even though it is declared among the early items.
        /// </summary>
        TestConnection = 0x100000000000,

        ActivateTelrirexProfessional = 0x800000,
        Help = 0x1000000,

        Upload = 0x4000000,

        Financials = 0x8000000,
        JfxNL = 0x10000000,
        JfxNF = 0x20000000,
        JfxNP = 0x40000000,
        JfxGL = 0x80000000,
        /// <summary>
        /// RunInBackground is bit 32, the first value beyond the 32-bit range, which is why the
        /// enum is based on long.
        /// </summary>
        RunInBackground = 0x100000000,
        Run = 0x200000000,

        SaveInBudget = 0x400000000,
        ExportToWord = 0x800000000,

        SubmitToBudget = 0x1000000000,
        
        OpenTelrirexHub = 0x2000000000,
        StartTrial = 0x4000000000,

        BatchReportWizard = 0x8000000000,
        Login = 0x10000000000,
        LineosDocAssist = 0x20000000000,

        UploadReportsCenter = 0x40000000000,
        AccessReportsCenter = 0x80000000000,

        // The settings page's sub-menu entries and the desktop item.
        RunFromCache = 0x200000000000,
        FunctionsExpansion = 0x400000000000,
        RunExpansion = 0x800000000000,
        PublishExpansion = 0x1000000000000,
        DesktopVisibility = 0x2000000000000
    }
}
