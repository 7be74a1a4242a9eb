/*
 * Kinds of run, numbered 0 to 4 in declaration order.
 */
namespace Telrirex.Analytics.Models
{
	public enum RunType {
		Report,
		Refresh,
		Nimbus,
		Nimbus2v0,
		RunInBackground
	}
}
