/*
 * Holds a read-only list of keywords under a required caption and tests whether some text matches
 * any keyword tag.
 */
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Functions
{
    internal class JetFunctionKeywordCollection : ReadOnlyCollectionBase<JetFunctionKeyword>
    {
        #region Methods

        public JetFunctionKeywordCollection(string caption, IEnumerable<JetFunctionKeyword> keywords)
            : base(keywords)
        {
            // Rejects both a null caption and an empty one.
            if (string.IsNullOrEmpty(caption))
            {
                throw new ArgumentNullException("caption");
            }

            Caption = caption;
        }

        public bool Contains(string value)
        {
            // Null or empty text never matches; every other value is compared with each tag
            // together with that keyword's Args.
            return !string.IsNullOrEmpty(value) && this.Any(keyword => JetTags.AreEqual(value, keyword.Tag, keyword.Args));
        }

        #endregion

        #region Properties

        public string Caption { get; private set; }

        #endregion
    }
}
