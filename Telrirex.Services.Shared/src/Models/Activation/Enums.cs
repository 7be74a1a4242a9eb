/*
 * Licensing enums for license kinds, the reason a license is not valid, a user's license level,
 * financials customer kinds and an access level. Members take implicit values from zero, so
 * inserting or reordering members shifts the numbers of every member after them.
 */
using System;

namespace Telrirex.Services.Shared.Models.Activation
{
	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	internal enum LicenseType
	{
		Unspecified,
		User,
		Partner,
		Demo,
		Hosted,
		JetCsp,
		CloudFinancials,
		Session,
		TrialFinancial,
		JetFinancials
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	internal enum UnlicensedReason
	{
		NotApplicable,
		Expired,
		InvalidActivationCode,
		InvalidDomain,
		UnsupportedVersion,
		NoConnectorsConfigured,
		NoViewersRemaining,
		UnauthorizedUser,
		NoCspLicensesRemaining,
		JetCspSubscriptionExpired,
		ExpiredTrial,
		NoActivationCode,
		AlreadyActivatedOnMachine
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	internal enum UserLicenseStatus
	{
		Unlicensed,
		Viewer,
		Designer
	}

	[Serializable]
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public enum FinancialsCustomerType
	{
		Trial,
		CSP,
		Jet
	}

	public enum AccessLevel
	{
		ExpiredAccess,
		FullAccess
	}
}
