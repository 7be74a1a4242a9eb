/*
 * A Fluent gallery that grabs keyboard focus each time it becomes visible, making itself focusable
 * first if it is not; disposing it detaches that visibility handler once, guarded by the Disposed
 * flag.
 */
using System;
using System.Windows;
using Fluent;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RibbonDropDownGallery : Gallery, IDisposable
    {
        private bool Disposed { get; set; }

        public RibbonDropDownGallery()
        {
            this.IsVisibleChanged += RibbonDropDownGallery_IsVisibleChanged;
        }

        private void RibbonDropDownGallery_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible acts; hiding the gallery leaves focus alone.
            if ((bool)e.NewValue)
            {
                // WPF's Focus() does nothing on a non-focusable element, so focusability is turned
                // on before the call.
                if (!this.Focusable)
                {
                    this.Focusable = true;
                }

                this.Focus();
            }
        }

        public void Dispose()
        {
            Dispose(true); //clean up managed resources
            GC.SuppressFinalize(this);//do not allow anyone else to call our destructor - we don't need it as we have no unmanaged stuff left
        }

        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                // The finalizer passes false, so the handler is removed only by an explicit
                // Dispose call.
                if (disposing)
                {
                    this.IsVisibleChanged -= RibbonDropDownGallery_IsVisibleChanged;
                }
                Disposed = true;
            }
        }

        ~RibbonDropDownGallery()
        {
            Dispose(false);
        }
    }
}
