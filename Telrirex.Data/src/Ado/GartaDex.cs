namespace Telrirex.Data.Ado
{
    /// <summary>
    /// A delegate that resolves a object name into a caption for display in the query designer.
    /// This is passed by the data source into the FieldDictionary when fields are loaded.
    /// </summary>
    /// <param name="objectName">The name of the object to resolve</param>
    /// <returns>A string that is the human-readable object name</returns>
    internal delegate string GetObjectCaptionDelegate(string objectName);
}
