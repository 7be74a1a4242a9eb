using BelviDor.Shared.Client;
using System;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
	/// <summary>
	/// Error Handler interface to handle service not running.
	/// </summary>
	public interface IDeleteGroupsErrors
	{
		/// <summary>
		/// Occurs when service is not running.
		/// </summary>
		Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }

		/// <summary>
		/// Occurs when tenant is not found.
		/// </summary>
		Func<BelviDorServiceError, bool> TenantNotFound { get; set; }
	}
}
