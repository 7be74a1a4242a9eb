/*
 * Carries the tree element the user chose and the kind of content to insert for it, as raised by
 * TaskPaneControl's InsertContent event.
 */
using System;
using Core = Telrirex.Word.Core;

namespace Telrirex.Word
{
    internal class InsertContentEventArgs : EventArgs
    {
        public Core.NavXmlElement Element { get; private set; }
        public ContentType ContentType { get; private set; }

        public InsertContentEventArgs(Core.NavXmlElement element, ContentType contentType)
            : this()
        {
            // A null element is rejected here, so handlers can rely on Element being set.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            this.Element = element;
            this.ContentType = contentType;
        }

        private InsertContentEventArgs() { }
    }
}
