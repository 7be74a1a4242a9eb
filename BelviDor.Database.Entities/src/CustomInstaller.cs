/*
 * Stores an installer as raw bytes with its name, version, service tier server and port, and a hub
 * URL.
 */
namespace BelviDor.Database.Entities
{
    using System;
    
    public class CustomInstaller
    {
        public string Version { get; set; }
        public string ServiceTierServer { get; set; }
        public int ServiceTierPort { get; set; }
        public string Name { get; set; }
        public byte[] Installer { get; set; }
        public string JetHubUrl { get; set; }
    }
}
