/*
 * Writes method entry and exit lines to the console. The disposable returned by LogMethod writes
 * the exit line, so callers wrap a method body in a using block to get paired Entering/Ending
 * lines.
 */
namespace Telrirex.Services.Management.Logging
{
    using System;

    public class ServicesManagementLogger : IServicesManagementLogger
    {
        public IDisposable LogMethod(string className, string method, params object[] parameters)
        {
            // Parameters are comma-joined; with none passed, the list after the colon is empty.
            var paramLine = string.Join(",", parameters);

            Console.WriteLine($"Entering method {className}.{method} with parameters: {paramLine}");

            return new MethodLogger(className, method);
        }

        public void Log(string message)
        {
            Console.WriteLine(message);
        }

        private class MethodLogger : IDisposable
        {
            private readonly string myClassName;
            private readonly string myMethod;

            public MethodLogger(string className, string method)
            {
                this.myClassName = className;
                this.myMethod = method;
            }

            public void Dispose()
            {
                Console.WriteLine($"Ending method {this.myClassName}.{this.myMethod}");
            }
        }
    }
}
