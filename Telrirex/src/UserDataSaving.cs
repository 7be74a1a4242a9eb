/*
 * Three ways to handle user data: save it, or purge it with or without a prompt.
 */
namespace Telrirex
{
    enum UserDataSaving
    {
        Save,
        PurgeWithPrompt,
        PurgeWithoutPrompt,
    }
}
