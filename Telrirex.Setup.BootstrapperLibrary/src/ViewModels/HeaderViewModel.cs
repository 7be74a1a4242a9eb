/*
 * Holds a wizard header's fixed strings, set once by either constructor and never changed
 * afterwards.
 */
using System;
using System.Reflection;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    /// <summary>
    /// The top of a wizard page: a heading, its text and an optional link.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class HeaderViewModel : PropertyNotifyBase
    {
        public string Header { get; }

        public string Text { get; }

        public string LinkText { get; }

        public string LinkRef { get; }

        /// <summary>
        /// Only the target decides this, so link text without a LinkRef stays hidden, and a null
        /// LinkRef hides it as well.
        /// </summary>
        public bool IsLinkVisible => !string.IsNullOrEmpty(LinkRef);

        /// <summary>
        /// A text-only header gets empty header and link strings, so IsLinkVisible is false.
        /// </summary>
        public HeaderViewModel(string text) : this(String.Empty, text, String.Empty, String.Empty)
        {
        }

        public HeaderViewModel(string header, string text, string linkText = "", string linkRef = "")
        {
            Header = header;
            Text = text;
            LinkText = linkText;
            LinkRef = linkRef;
        }
    }
}
