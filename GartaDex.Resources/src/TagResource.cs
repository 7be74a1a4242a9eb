/*
 * Holds a non-null key and an initially empty localized string collection, neither settable from
 * outside the class.
 */
using System;

namespace GartaDex.Resources
{
    public class TagResource
    {
        public string Key { get; private set; }
        public LocalizedStringCollection LocalTags { get; private set; }

        public TagResource(string key)
        {
            // A null key throws here, before the collection is created.
            this.Key = key ?? throw new ArgumentNullException(nameof(key));
            this.LocalTags = new LocalizedStringCollection();
        }
    }
}
