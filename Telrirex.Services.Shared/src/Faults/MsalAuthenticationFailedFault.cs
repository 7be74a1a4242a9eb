namespace Telrirex.Services.Shared.Faults;

using System.Runtime.Serialization;

/// <summary>
/// The service could not get a Microsoft 365 token for the data source from the MSAL cache.
/// </summary>
[DataContract(Name = "MsalAuthenticationFailedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class MsalAuthenticationFailedFault : JetExpectedFaultBase;
