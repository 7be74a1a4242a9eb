/*
 * Contract for an audit: a validity check, interactive print-and-fix, and direct fix.
 */
using System;

namespace Telrirex.Services.Management.DatabaseAudit
{
	public interface IAudit
	{
		bool IsValid { get; }

		void Print(Action<string> log);

		void Resolve();
	}
}
