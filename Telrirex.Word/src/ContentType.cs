namespace Telrirex.Word
{
    /// <summary>
    /// What the task pane asks to insert for an XML element: its text, a picture, or a block that
    /// repeats for each of its children.
    /// </summary>
    internal enum ContentType
    {
        Text,
        Picture,
        Repeater
    }
}
