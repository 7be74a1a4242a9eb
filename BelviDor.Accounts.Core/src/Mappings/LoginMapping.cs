/*
 * Turns a Login domain object into a LoginModel, writing the authentication type as its enum
 * member name and copying the user name. A null login is rejected at construction.
 */
using System;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Shared;

namespace BelviDor.Accounts.Core.Mappings
{
    public class LoginMapping
    {
        private Login Login { get; set; }

        public LoginMapping(Login login)
        {
            Login = login ?? throw new ArgumentNullException(nameof(login));
        }

        public LoginModel Build()
        {
            return new LoginModel
            {
                AuthenticationType = Login.AuthenticationType.ToString(),
                Username = Login.UserName
            };
        }
    }
}
