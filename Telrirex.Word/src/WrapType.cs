namespace Telrirex.Word
{
    /// <summary>
    /// The list of possible Word Wrapping Types for Range or Chart objects
    /// </summary>
    enum WrapType
    {
        WrapSquare = 0,
        WrapTight = 1,
        WrapThrough = 2,
        WrapFront = 3,
        WrapTopBottom = 4,
        WrapBehind = 5,
        /// <summary>
        /// The values are explicit and skip 6, so each member's meaning rests on its number, not on
        /// declaration order.
        /// </summary>
        WrapInline = 7,
    }
}
