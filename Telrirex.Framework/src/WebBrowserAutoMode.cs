/*
 * Defines the automation run modes and the outcome kinds a run reports, as plain enums numbered
 * from zero in declaration order.
 */
using System;
using System.Reflection;

namespace Telrirex.Framework
{
    [Obfuscation(Exclude = true)]
    internal enum AutoPilotModes
    {
        Update,
        Values,
        Convert,
        SimpleWeb,
        Pdf,
        SimpleWebBySheet,
        Background,
        Csv,
        CsvFirstSheet,
        /// <summary>
        /// Default numbering gives Txt the value 9 and TxtFirstSheet the value 10.
        /// </summary>
        Txt,
        TxtFirstSheet
    }

    /// <summary>
    /// Outcome reported for an automation run.
    /// </summary>
    public enum AutoPilotMessageType
    {
        Success,
        Failure,
        Cancel,
        Information,
        Error,
        Completed
    }
}
