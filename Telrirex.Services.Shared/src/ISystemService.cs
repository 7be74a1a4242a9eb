/*
 * WCF service contract for system-level calls: testing the service connection, checking whether
 * the installer is available, reading and writing CEIP settings, and sending invite emails to
 * users given by GUID. The contract Name and Namespace fix its identity on the wire, so changing
 * either breaks existing clients. Every operation declares the unauthorized-user, unexpected,
 * incompatible-client and expired-login faults. The connection test adds schema, database,
 * privilege and test faults, and invite sending adds SMTP-settings and user-not-found faults.
 */
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Models;
using System;
using System.ServiceModel;

namespace Telrirex.Services.Shared
{
    [ServiceTierContractBehavior(typeof(ISystemService))]
    [ServiceContract(Name = "ISystemService", Namespace = "https://BelroTia/PrinoRio/Services/2018/9")]
    interface ISystemService
    {
        /// <summary>
        /// The false default for requireAdminPrivileges is a C# default that callers of this
        /// interface apply at compile time; on the wire the flag is an ordinary bool. Clients can
        /// catch FaultException&lt;T&gt; only for the detail types listed here.
        /// </summary>
        [FaultContract(typeof(SchemaTableValidationFault))]
        [FaultContract(typeof(SchemaVersionValidationFault))]
        [FaultContract(typeof(InvalidDatabaseConnectionFault))]
        [FaultContract(typeof(InvalidSchemaFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TestConnectionFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [OperationContract(Name = "TestServiceConnection")]
        TestConnectionResult TestServiceConnection(bool requireAdminPrivileges = false);

        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [OperationContract(Name = "InstallerIsAvailable")]
        bool InstallerIsAvailable();

        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [OperationContract(Name = "GetCeipInfo")]
        CeipInfo GetCeipInfo();

        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [OperationContract(Name = "SetCeipInfo")]
        void SetCeipInfo(CeipInfo ceipInfo);

        [FaultContract(typeof(InvalidSmtpSettingsFault))]
        [FaultContract(typeof(UserNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(JetUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        [OperationContract(Name = "SendInviteEmails")]
        void SendInviteEmails(Guid[] userUuids);
    }
}
