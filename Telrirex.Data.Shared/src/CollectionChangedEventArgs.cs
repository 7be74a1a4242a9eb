using System;

namespace GartaDex
{
    /// <summary>
    /// What changed in a collection; Undefined when an item changed in place.
    /// </summary>
    public enum CollectionChangedActions
    {
        Undefined,
        Add,
        Remove,
        Replace,
        Clear
    }

    /// <summary>
    /// Tells the handlers of a collection's Changed event what kind of change was made.
    /// </summary>
    public class CollectionChangedEventArgs : EventArgs
    {
        public CollectionChangedActions Action { get; private set; }

        public CollectionChangedEventArgs(CollectionChangedActions action)
        {
            Action = action;
        }
    }

    /// <summary>
    /// Field is null for Clear.
    /// </summary>
    public class FieldsChangedEventArgs : CollectionChangedEventArgs
    {
        public string Field { get; private set; }

        public FieldsChangedEventArgs(string field, CollectionChangedActions action)
            : base(action)
        {
            Field = field;
        }
    }
}
