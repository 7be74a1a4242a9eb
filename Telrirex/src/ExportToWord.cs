/*
 * Names two export steps: configuring a Word export and then generating it.
 */
namespace Telrirex
{
    public enum ExportToWord
    {
        ConfigureWord,
        GenerateWord
    }
}
