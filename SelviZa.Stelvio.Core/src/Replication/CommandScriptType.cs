/*
 * Distinguishes user from system command scripts; User is the default value, 0.
 */
namespace SelviZa.Stelvio.Core.Replication
{
    public enum CommandScriptType
    {
        User,
        System
    }
}
