/*
 * Tells a user identity from a group; User, zero, is default.
 */
namespace GartaDex.DomainManagement
{
    public enum DomainIdentityType
    {
        User,
        Group
    }
}
