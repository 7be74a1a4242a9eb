/*
 * Declares two database authentication modes, SQL or Windows, and the named keys for hub, port,
 * database and certificate settings.
 */
using System.Security;
// ReSharper disable InconsistentNaming

namespace Telrirex.Services.Management
{
	public enum JetDatabaseSecurity
	{
		SqlAuth,
		Windows,
	}

	public enum JetServiceSettings
	{
		JetHubUrl,
		HttpsPort,
		ServiceTierHost,
		DatabaseServer,
		DatabaseName,
		DatabaseSecurity,
		DatabaseUsername,
		DatabaseUserPassword,
		Thumbprint,
		RefreshPivotTables,
		AllowSelfSignedJetHubSSLCertificates,
	}
}
