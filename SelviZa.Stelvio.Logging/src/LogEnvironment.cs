/*
 * Immutable holder for the user, machine and domain names plus optional extra key-value entries.
 * None of the arguments is checked, and CustomLogs stays null when not given.
 */
using System.Collections.Generic;

namespace SelviZa.Stelvio.Logging
{
    public class LogEnvironment
    {
        public LogEnvironment(string userName, string machineName, string userDomainName, IDictionary<string, string> customLogs = null)
        {
            UserName = userName;
            MachineName = machineName;
            UserDomainName = userDomainName; 
            CustomLogs = customLogs;
        }
        public IDictionary<string, string> CustomLogs { get; }
        public string MachineName { get; }
        public string UserDomainName { get; }
        public string UserName { get; }
    }
}
