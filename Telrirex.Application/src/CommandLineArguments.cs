/*
 * Reads the command line as key/value pairs, matching keys case-insensitively, and enables logging
 * when the /l key appears, taking its following value as the log path.
 */
using System;
using System.Collections.Generic;

namespace Telrirex.Application
{
    class CommandLineArguments
    {
        const string LoggingCommand = "/l"; //Log command followed by name of the log file location and file

        public bool IsLoggingEnabled { get; private set; }
        public string LogFilePath { get; private set; }

        public CommandLineArguments(string[] args)
        {
            bool isLogging = false;
            string logFilePath = null;

            if (args != null)
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // Even indexes are keys and the next item is the value, so ["/L", "a.log"] gives
                // path "a.log", while a trailing ["/l"] enables logging with a null path. A
                // repeated key makes Dictionary.Add throw.
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = null;

                    if (args.Length > (i + 1))
                    {
                        value = args[i + 1];
                    }

                    dictionary.Add(args[i], value);
                }

                if (dictionary.ContainsKey(LoggingCommand))
                {
                    isLogging = true;
                    logFilePath = dictionary[LoggingCommand];
                }
            }

            IsLoggingEnabled = isLogging;
            LogFilePath = logFilePath;
        }
    }
}
