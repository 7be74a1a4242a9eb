/*
 * Abstract base for every wizard page. It holds the header, button visibility and captions, and
 * the required-fields tag, which derived pages override or set.
 */
using Telrirex.Setup.BootstrapperLibrary.Resources;

using System;

using System.Reflection;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal abstract class PageViewModelBase : PropertyNotifyBase
    {
        /// <summary>
        /// Each page decides when it may advance.
        /// </summary>
        public abstract bool IsNextEnabled { get; }

        public HeaderViewModel Header { get; protected set; }

        public bool IsPreviousVisible { get; set; }

        public virtual bool IsNextVisible { get; set; }

        public virtual bool IsRetryVisible { get; set; }

        public virtual bool IsLaunchVisible
        {
            get
            {
                return false;
            }
        }

        public virtual string LaunchCaption
        {
            get
            {
                return BootstrapperResources.InstallCaption;
            }
        }

        public virtual string CancelCaption
        {
            get
            {
                return BootstrapperResources.CancelCaption;
            }
        }

        public bool IsRequiredFieldsTagVisible { get; set; }

        /// <summary>
        /// The single string becomes the header's body text; the title and link parts are empty.
        /// </summary>
        protected PageViewModelBase(string text) : this(String.Empty, text, String.Empty, String.Empty)
        {
        }

        protected PageViewModelBase(string header, string text, string linkText, string linkRef)
        {
            Header = new HeaderViewModel(header, text, linkText, linkRef);
            // By default Next and Previous are shown and Retry is hidden.
            IsNextVisible = true;
            IsPreviousVisible = true;
            IsRetryVisible = false;
        }
    }
}
