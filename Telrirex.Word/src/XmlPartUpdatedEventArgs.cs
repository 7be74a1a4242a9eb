/*
 * Carries the full text of the XML file chosen through the task pane's Browse button, as raised by
 * the XmlPartUpdated event.
 */
using System;

namespace Telrirex.Word
{
    internal class XmlPartUpdatedEventArgs : EventArgs
    {
        public string CustomXmlPart { get; private set; }

        public XmlPartUpdatedEventArgs(string customXmlPart)
            : this()
        {
            this.CustomXmlPart = customXmlPart;
        }

        private XmlPartUpdatedEventArgs() { }
    }
}
