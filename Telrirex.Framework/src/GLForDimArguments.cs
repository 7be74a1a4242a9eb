namespace Telrirex.Framework
{
    /// <summary>
    /// Argument positions of the GL worksheet function that choose its data source (see
    /// NavGLFunction and GpGLFunction): 22 is the data source, 12 the older position that
    /// held the data source, read when 22 is empty.
    /// </summary>
    internal enum GLForDimArguments
    {
        DimensionName = 12,

        DataSource = 22
    }
}
