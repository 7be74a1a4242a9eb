namespace SelviZa.Stelvio.Core.Configuration
{
    /// <summary>
    /// Text serialization used for configuration.
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Deserializes an instance of an object
        /// </summary>
        T Deserialize<T>(string text);

        /// <summary>
        /// Serializes an instance of an object
        /// </summary>
        string Serialize<T>(T instance);
    }
}
