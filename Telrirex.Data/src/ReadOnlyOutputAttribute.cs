using System;

namespace Telrirex.Data
{
	/// <summary>
	/// Marks a data member that the service side only sends back to the caller, such as a native
	/// handle; the caller never sets it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	internal sealed class ReadOnlyOutputAttribute : Attribute
	{
	}
}
