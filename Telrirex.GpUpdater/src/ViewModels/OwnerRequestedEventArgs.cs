/*
 * Carries the window a handler supplies to own the log dialog.
 */
using System;
using System.Windows;

namespace Telrirex.GpUpdater.ViewModels;

class OwnerRequestedEventArgs : EventArgs
{
    public Window? Owner { get; set; }
}
