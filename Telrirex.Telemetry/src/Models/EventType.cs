/*
 * Lists the event kinds that event models pass to the EventModelBase constructor, and declares
 * ISessionEvent, which session-bound events such as WindowEvent implement.
 */
using System;

namespace Telrirex.Telemetry.Models
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum EventType
    {
        /// <summary>
        /// No values are assigned, so members count up from 0 in the order declared; inserting or
        /// reordering a member renumbers every later one.
        /// </summary>
        SystemInfo,
        Click,
        Run,
        Function,
        Window,
        Error,
        DataSource,
        Setting,
        BrowserInfo,
        CompatibilityReport,
        DataVisual,
        Refresh,
        Session,
        User,
        Detail,
        Conversion,
        ReportOptionLookup,
        DragDrop
    }

    internal interface ISessionEvent
    {
        Guid SessionId { get; set; }
    }
}
