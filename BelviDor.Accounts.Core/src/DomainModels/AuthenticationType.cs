/*
 * Lists the login kinds, each pinned to an explicit integer: ActiveDirectory 0,
 * AzureActiveDirectory 1, Jet 2.
 */
namespace BelviDor.Accounts.Core.DomainModels
{
    public enum AuthenticationType
    {
        ActiveDirectory = 0,
        AzureActiveDirectory = 1,
        Jet = 2
    }
}
