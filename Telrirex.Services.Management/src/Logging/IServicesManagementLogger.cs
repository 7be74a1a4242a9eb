/*
 * LogMethod takes a class name, method name and arguments and returns an IDisposable; Log writes
 * one message.
 */
using System;

namespace Telrirex.Services.Management.Logging
{
	public interface IServicesManagementLogger
	{
		IDisposable LogMethod(string className, string method, params object[] parameters);

		void Log(string message);
	}
}
