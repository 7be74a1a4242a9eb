namespace SelviZa.Stelvio.Core.Replication.Extensions
{
    /// <summary>
    /// Wraps a data object in the exception decorator without nesting decorators.
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>
        /// Gets an instance of SourceExceptionDecorator around the data object.
        /// Calling this multiple times on the same object will always yield same instance.
        /// </summary>
        public static SourceExceptionDecorator WithExceptionDecorator(this IData data)
        {
            // An object that is already a decorator is returned unchanged, so calling this
            // repeatedly never wraps it twice.
            if (data is SourceExceptionDecorator sourceDecorator)
                return sourceDecorator;
            return new SourceExceptionDecorator(data);
        }
    }
}
