/*
 * Client product kinds. Members are numbered from 0 in declaration order, so Unknown is 4.
 */
using System.Reflection;

namespace Telrirex.Analytics.Models
{
	[Obfuscation( Exclude = true )]
	public enum ClientSKU
	{
		JetAdministrationConsole,
		JetDashboardBuilder,
		JetEssentials,
		JetMobileService,
		Unknown
	}
}
