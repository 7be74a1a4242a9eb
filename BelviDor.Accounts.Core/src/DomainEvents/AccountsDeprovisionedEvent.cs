/*
 * Gathers account uuids in the order they are added, keeping duplicates, behind a read-only list
 * view.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Accounts.Core.DomainEvents
{
    public class AccountsDeprovisionedEvent
    {
        /// <summary>
        /// Exposes the backing list itself, not a snapshot, so accounts added later show through.
        /// </summary>
        public IReadOnlyList<Guid> AccountUuids => AccountsInternal;

        public void AddAccount(Guid uuid)
        {
            AccountsInternal.Add(uuid);
        }

        /// <summary>
        /// Internal, for multi-field updates performance.
        /// </summary>
        private List<Guid> AccountsInternal { get; } = new List<Guid>();
    }
}
