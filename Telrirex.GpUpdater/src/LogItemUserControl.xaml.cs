/*
 * Lists the result kinds a log item can show; Success, being first, is the default value.
 */
using System.Windows;
using System.Windows.Controls;
using Telrirex.Data;

namespace Telrirex.GpUpdater
{
    internal enum LogItemResult
    {
        Success,
        Warning,
        Failure,
        Information,
        None
    }
}
