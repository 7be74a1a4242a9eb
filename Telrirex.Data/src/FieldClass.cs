namespace Telrirex.Data
{
    /// <summary>
    /// Specifies the class of a field.
    /// </summary>
    internal enum FieldClass
    {
        /// <summary>
        /// Regular data stored in the database (visible)
        /// </summary>
        Normal,

        /// <summary>
        /// A link field created by the query process. Link
        /// fields are named Link1, Link2, etc. When a new link field
        /// is needed, it will usually replace a field of pseudo-field
        /// DataClass (such as SYSTEM_SORT_ARRAY, SYSTEM_OBJECT, etc.)
        /// because pseudo-fields never store data.
        /// </summary>
        LinkField
    }
}
