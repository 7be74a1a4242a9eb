/*
 * Builds the payload for a batch of provisioned accounts: a caller creates the event, calls
 * AddAccount once per account, then reads Accounts, a read-only view over the same list that grows
 * with each call. AddAccount turns the login name into the fields that the chosen authentication
 * type needs. It then wraps them, with the other details, in an immutable Account.
 */
using BelviDor.Accounts.Core.DomainModels;
using System;
using System.Collections.Generic;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class AccountsProvisionedEvent
    {
        /// <summary>
        /// Backing list for the batch. Accounts returns this same list typed as read-only, not a
        /// copy, so entries added later still show through an earlier reference.
        /// </summary>
        private List<Account> AccountsInternal { get; } = new List<Account>();
        public IReadOnlyList<Account> Accounts => AccountsInternal;

        public void AddAccount(
            Guid uuid,
            AuthenticationType authenticationType,
            string defaultUsername,
            string fullName,
            string emailAddress,
            bool isAdmin,
            bool isGroupUser)
        {
            // Both null and an empty string are refused with ArgumentNullException, before any
            // account is added.
            if (string.IsNullOrEmpty(defaultUsername))
            {
                throw new ArgumentNullException(nameof(defaultUsername));
            }

            string name = null;
            string domain = null;
            string o365EmailAddress = null;

            if (authenticationType == AuthenticationType.ActiveDirectory)
            {
                // Active Directory names must read domain, backslash, name: "corp\jdoe" gives
                // domain "corp" and name "jdoe". Without a backslash, index 1 throws
                // IndexOutOfRangeException.
                string[] domainAndName = defaultUsername.Split('\\');
                domain = domainAndName[0];
                name = domainAndName[1];
            }
            else if (authenticationType == AuthenticationType.AzureActiveDirectory)
            {
                // Azure names are kept whole as the O365 address, leaving name and domain null. A
                // Jet login sets none of the three fields.
                o365EmailAddress = defaultUsername;
            }

            // Data-source creation rights follow the admin flag, so every admin in the batch may
            // create data sources and no other account may.
            AccountsInternal.Add(
                new Account(
                    uuid,
                    name,
                    domain,
                    isGroupUser: isGroupUser,
                    isAdmin: isAdmin,
                    canCreateDataSources: isAdmin,
                    fullName: fullName,
                    emailAddress: emailAddress,
                    o365EmailAddress: o365EmailAddress));
        }

        public class Account
        {
            public Guid Uuid { get; }
            public string Name { get; }
            public string Domain { get; }
            public bool IsGroupUser { get; }
            public bool IsAdmin { get; }
            public bool CanCreateDataSources { get; }
            public string FullName { get; }
            public string EmailAddress { get; }
            public string O365EmailAddress { get; }

            public Account(
                Guid uuid,
                string name,
                string domain,
                bool isGroupUser,
                bool isAdmin,
                bool canCreateDataSources,
                string fullName,
                string emailAddress,
                string o365EmailAddress)
            {
                Uuid = uuid;
                Name = name;
                Domain = domain;
                IsGroupUser = isGroupUser;
                IsAdmin = isAdmin;
                CanCreateDataSources = canCreateDataSources;
                FullName = fullName;
                EmailAddress = emailAddress;
                O365EmailAddress = o365EmailAddress;
            }
        }
    }
}
