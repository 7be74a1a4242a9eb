/*
 * Three field display choices; the default value, zero, is Number.
 */
namespace TalbeTia
{
    public enum BrowserTableFieldFormat
    {
        Number,

        Name,

        NumberName
    }
}
