// Stand-in for Excel-DNA's ExcelDna.Integration assembly, the host bridge of an Excel add-in, which
// these machines lack: only the types and members the solution calls. There is no Excel process here, so
// ExcelDnaUtil.Application is whatever application object the host (or a test) sets, and queued
// macros run at once on the calling thread.
using System;

namespace ExcelDna.Integration
{
    public delegate void ExcelAction();

    /// <summary>
    /// Error values Excel passes to and from worksheet functions.
    /// </summary>
    public enum ExcelError
    {
        ExcelErrorNull = 0,
        ExcelErrorDiv0 = 7,
        ExcelErrorValue = 15,
        ExcelErrorRef = 23,
        ExcelErrorName = 29,
        ExcelErrorNum = 36,
        ExcelErrorNA = 42,
        ExcelErrorGettingData = 43
    }

    public static class ExcelDnaUtil
    {
        /// <summary>
        /// The host's Excel application object.
        /// </summary>
        public static object Application { get; set; }
    }

    /// <summary>
    /// Calls into Excel's C API. There is no Excel process here: no function is calculating, so
    /// every call answers null.
    /// </summary>
    public static class XlCall
    {
        public const int xlfCaller = 89;
        public const int xlfReftext = 146;

        public static object Excel(int xlFunction, params object[] parameters)
        {
            return null;
        }
    }

    public static class ExcelAsyncUtil
    {
        public static void QueueAsMacro(ExcelAction action)
        {
            action();
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual string Category { get; set; }

        public virtual string HelpTopic { get; set; }

        public bool IsVolatile { get; set; }

        public bool IsMacroType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class ExcelArgumentAttribute : Attribute
    {
        public virtual string Name { get; set; }

        public virtual string Description { get; set; }
    }
}

namespace ExcelDna.Integration.Extensibility
{
    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1
    }
}

namespace ExcelDna.Integration.CustomUI
{
    using ExcelDna.Integration.Extensibility;

    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }

        string Tag { get; }
    }

    /// <summary>
    /// Base of a ribbon add-in: Excel asks it for the ribbon XML and tells it when it connects
    /// and disconnects.
    /// </summary>
    public class ExcelRibbon
    {
        public virtual string GetCustomUI(string RibbonID)
        {
            return null;
        }

        public virtual void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
        }
    }

    /// <summary>
    /// A task pane beside the workbook window holding a user control.
    /// </summary>
    public interface CustomTaskPane
    {
        bool Visible { get; set; }
    }

    /// <summary>
    /// Makes the task panes.
    /// </summary>
    public static class CustomTaskPaneFactory
    {
        public static CustomTaskPane CreateCustomTaskPane(object control, string title)
        {
            return new InMemoryTaskPane();
        }
    }

    /// <summary>
    /// There is no Excel window here, so a pane is only whether it shows.
    /// </summary>
    internal class InMemoryTaskPane : CustomTaskPane
    {
        public bool Visible { get; set; }
    }
}
