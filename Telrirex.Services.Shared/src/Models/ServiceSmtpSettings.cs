/*
 * Serializable SMTP connection settings: server, port, send timeout and whether to use SSL. The
 * parameterless constructor leaves them at their defaults: null server, zero port and timeout, and
 * SSL off. ExtensionData carries members this type does not know through a read and write.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "ServiceSmtpSettings")]
    public class ServiceSmtpSettings : IExtensibleDataObject
    {
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public int SendTimeout { get; set; }
        [DataMember]
        public bool UseSsl { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        #region Constructors

        public ServiceSmtpSettings()
        { }
        public ServiceSmtpSettings(string server, int port, int sendTmeout, bool useSsl)
        {
            Server = server;
            Port = port;
            SendTimeout = sendTmeout;
            UseSsl = useSsl;
        }

        #endregion
    }
}
