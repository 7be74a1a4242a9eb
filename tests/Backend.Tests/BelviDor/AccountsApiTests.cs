using System.Linq;
using BelviDor.Accounts.Core.Exceptions;
using BelviDor.Accounts.Core.Services;
using BelviDor.Accounts.Shared;
using BelviDor.Accounts.Wcf;
using Xunit;

namespace Backend.Tests.BelviDor
{
    /// <summary>
    /// Mono's WCF cannot host a service class that is its own contract and carries WebInvoke
    /// (it adds each operation behaviour twice), so the operations are called in-process.
    /// </summary>
    public class AccountsApiTests
    {
        [Fact]
        public void Users_are_listed_and_a_login_of_an_unknown_type_is_refused()
        {
            var store = new InMemoryAccounts();
            var users = new UserService(store, store);
            users.ProvisionAccounts(store.Tenant.Uuid, new[]
            {
                new UserProvisionModel { FullName = "Ann", DefaultLoginType = "Jet", DefaultUsername = "ann", Password = "Secret#123", IsAdmin = true }
            });
            var api = new AccountsApi(users, new GroupService(store, store));

            var ann = api.GetUsers().Data.Items.Single();
            var error = Assert.Throws<InvalidLoginTypeException>(() => api.DeleteLogin(ann.Uuid.ToString(), "Google"));

            Assert.Equal("ann", ann.Logins.Single().Username);
            Assert.True(ann.IsAdmin);
            Assert.Equal(AccountsErrorCodes.InvalidLoginType, error.Code);
        }
    }
}
