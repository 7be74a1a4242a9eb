/*
 * Values start at 1, so a default zero matches no mode.
 */
namespace GartaDex
{
    enum SerializationMode
    {
        File = 1,
        XmlDocument = 2,
        XElement = 3
    }
}
