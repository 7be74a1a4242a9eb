/*
 * Checks the accounts domain model and UserService against one in-memory tenant: password hashing
 * and format rules on a Jet login, case-insensitive credential checks, a username clash, and the
 * ban on deprovisioning oneself. Tests that need an existing user call ServiceWithAnn, which
 * writes one Jet account into the store's tenant. They then read results back through the service
 * or straight from the tenant's collections.
 */
using System;
using System.Linq;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Core.Exceptions;
using BelviDor.Accounts.Core.Services;
using BelviDor.Accounts.Core.Utilities;
using BelviDor.Accounts.Shared;
using Xunit;

namespace Backend.Tests.BelviDor
{
    public class AccountsDomainTests
    {
        /// <summary>
        /// Provisions one non-admin Jet account, username "ann", with a password that passes the
        /// format rules. The store comes from the caller so the test can inspect the tenant
        /// afterwards.
        /// </summary>
        private static UserService ServiceWithAnn(InMemoryAccounts store)
        {
            // The same in-memory store fills both constructor arguments, so every read and write
            // goes to its one tenant.
            var service = new UserService(store, store);
            service.ProvisionAccounts(store.Tenant.Uuid, new[]
            {
                new UserProvisionModel { FullName = "Ann", EmailAddress = "ann@example.com", DefaultLoginType = "Jet", DefaultUsername = "ann", Password = "Secret#123" }
            });
            return service;
        }

        [Fact]
        public void Jet_password_is_stored_as_a_salted_hash_that_matches_only_itself()
        {
            var login = new Login(AuthenticationType.Jet, "ann");
            login.SetPassword("Secret#123");

            // The stored value is not the plain text, yet it matches under the login's own salt; a
            // one-character change ("Secret#124") does not match.
            Assert.NotEqual("Secret#123", login.Password);
            Assert.True(HashUtility.IsPasswordMatch("Secret#123", login.Salt, login.Password));
            Assert.False(HashUtility.IsPasswordMatch("Secret#124", login.Salt, login.Password));
        }

        [Fact]
        public void A_group_user_cannot_take_the_username_of_a_jet_account_with_a_password()
        {
            var store = new InMemoryAccounts();
            ServiceWithAnn(store);

            // "ann" is already the username of a Jet login with a password, so provisioning a
            // group user with it throws, and the tenant still holds Ann alone.
            Assert.Throws<DuplicateLoginException>(() => store.Tenant.ProvisionGroupUser("Ann Two", "ann2@example.com", AuthenticationType.Jet, "ann"));
            Assert.Single(store.Tenant.UserCollection);
        }

        [Fact]
        public void Weak_password_is_refused_and_the_old_hash_kept()
        {
            var login = new Login(AuthenticationType.Jet, "ann");
            login.SetPassword("Secret#123");
            var hash = login.Password;

            // "secret" fails the format check; the old hash is still in place afterwards, so the
            // check runs before the stored password is replaced.
            var error = Assert.Throws<InvalidPasswordFormatException>(() => login.SetPassword("secret"));

            Assert.Equal(AccountsErrorCodes.InvalidPasswordFormat, error.Code);
            Assert.Equal(hash, login.Password);
        }

        [Fact]
        public void Login_validation_accepts_the_right_password_for_the_username_in_any_case()
        {
            var service = ServiceWithAnn(new InMemoryAccounts());

            // The username is given as "ANN" and still finds the lower-case login; the returned
            // model keeps the stored spelling.
            var valid = service.ValidateLogin(new CredentialsValidationRequestModel { Username = "ANN", Password = "Secret#123" });

            Assert.True(valid.CredentialsAreValid);
            Assert.Equal("ann", valid.UserModel.Logins.Single().Username);
            // A wrong password and an unknown username both come back as invalid credentials
            // rather than as exceptions.
            Assert.False(service.ValidateLogin(new CredentialsValidationRequestModel { Username = "ann", Password = "Secret#124" }).CredentialsAreValid);
            Assert.False(service.ValidateLogin(new CredentialsValidationRequestModel { Username = "bob", Password = "Secret#123" }).CredentialsAreValid);
        }

        [Fact]
        public void Admin_cannot_deprovision_itself()
        {
            var store = new InMemoryAccounts();
            var service = ServiceWithAnn(store);
            var ann = store.Tenant.UserCollection.Single().Uuid;

            // Ann is both the acting user and the only target, which raises DeleteSelfException.
            var error = Assert.Throws<DeleteSelfException>(() => service.DeprovisionAccounts(store.Tenant.Uuid, ann, new[] { ann }));

            Assert.Equal(AccountsErrorCodes.DeleteSelf, error.Code);
            // After the refused call Ann's account is unchanged: she is still not a group user.
            Assert.False(store.Tenant.UserCollection.Single().IsGroupUser);
        }
    }
}
