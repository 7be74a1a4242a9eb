/*
 * Carries the two schema objects involved in a favorites change: SchemaObjectInfo raises it with a
 * null Parent, and TableInfo re-raises a field's change with itself as Parent.
 */
using System;

namespace Telrirex.Data
{
    internal class FavoritesChangedEventArgs : EventArgs
    {
        #region Properties

        public SchemaObjectInfo Parent { get; private set; }

        public SchemaObjectInfo Child { get; private set; }

        #endregion

        #region Constructors

        public FavoritesChangedEventArgs(SchemaObjectInfo parent, SchemaObjectInfo child)
        {
            Parent = parent;
            Child = child;
        }

        #endregion
    }
}
