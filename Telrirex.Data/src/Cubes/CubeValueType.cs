namespace Telrirex.Data.Cubes
{
    /// <summary>
    /// Indicates the type of value being stored (key or label)
    /// </summary>
    internal enum CubeValueType
    {
        /// <summary>
        /// Key is 0, so an unset value reads as Key rather than Unknown.
        /// </summary>
        Key,
        Label,
        Unknown
    }
}
