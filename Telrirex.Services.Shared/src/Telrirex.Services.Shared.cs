/*
 * Gathers shared pieces for the services: a caption lookup that returns an empty string for
 * unknown keys, factories for WCF bindings over HTTPS, two families of data-contract fault types,
 * and an Active Directory helper. The web faults carry an error code, a message key and detail
 * strings. The service faults carry an exception message and an ExceptionInfo, and split into one
 * unexpected kind and many expected kinds. These types keep no shared state, and none of them
 * calls another except the NetBIOS helper, which uses its private domain-name builder.
 */
namespace Telrirex.Services.Shared;

using GartaDex;

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Xml;
using System.ServiceModel;


/// <summary>
/// Dictionary of display strings keyed by T. Its read indexer returns string.Empty instead of
/// throwing when the key is absent. The indexer hides the base one with new, so the fallback only
/// applies when the instance is typed as CaptionDictionary&lt;T&gt;. Through a
/// Dictionary&lt;T,string&gt; or IDictionary reference, a missing key still throws
/// KeyNotFoundException.
/// </summary>
internal class CaptionDictionary<T> : Dictionary<T, string>
{
    public new string this[T key]
    {
        get
        {
            // ContainsKey decides between the stored value and the empty string. For a
            // reference-type T, a null key makes ContainsKey throw ArgumentNullException, so null
            // is not mapped to empty. Example: with only {1: "Name"} stored, this[1] gives "Name"
            // and this[2] gives an empty string.
            return !ContainsKey(key) ? string.Empty : base[key];
        }
    }
}

/// <summary>
/// Carries both [Serializable] and [DataContract], so it can go through runtime serialization as
/// well as DataContractSerializer. Keys are int and values are FeatureInfo from the activation
/// models.
/// </summary>
[Serializable]
[DataContract]
internal class LicenseFeatureDictionary : DictionaryBase<int, Models.Activation.FeatureInfo>;

/// <summary>
/// Static factories for WCF bindings over HTTPS. Each call returns a new binding, so a caller can
/// adjust its copy without affecting bindings returned to others. All three factories raise reader
/// quotas and message sizes to the type maximums.
/// </summary>
internal class JetServiceBindings
{
    /// <summary>
    /// Используется в случаях, когда Windows-авторизация не включена, но работа с сервисами Jet-Web-Admin будет вестись через https
    /// </summary>
    public static BasicHttpsBinding CreateBasicHttpsBinding(bool useWindowsAuthentication = false, bool stream = false)
    {
        // BasicHttpsBinding starts in Transport security mode, so HTTPS is in force even on paths
        // that never touch Security.
        var binding = new BasicHttpsBinding();

        // Set infinity quotes due to risk of request error
        binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
        binding.ReaderQuotas.MaxDepth = Int32.MaxValue;
        binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
        binding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
        binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
        binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;

        // Both values are int.MaxValue, which keeps them equal as buffered transfer mode requires.
        // MaxBufferPoolSize is a long and takes long's maximum.
        binding.MaxReceivedMessageSize = Int32.MaxValue;
        binding.MaxBufferSize = Int32.MaxValue;
        binding.MaxBufferPoolSize = Int64.MaxValue;

        // stream takes precedence over useWindowsAuthentication. With stream true the NTLM branch
        // is skipped, so the credential types stay at the binding defaults. In Streamed mode the
        // body is not buffered whole, and MaxBufferSize then only limits the buffered headers.
        if (stream)
        {
            binding.TransferMode = TransferMode.Streamed;
        }
        else if (useWindowsAuthentication)
        {
            // Setting Transport again matches the constructor default. NTLM is applied both to the
            // target service and to any HTTP proxy in between.
            binding.Security.Mode = BasicHttpsSecurityMode.Transport;
            binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.Ntlm;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
        }

        return binding;
    }

    /// <summary>
    /// Используется в случаях, когда Windows-авторизация не включена, но работа с сервисами Jet-Web-Admin будет вестись через https
    /// </summary>
    public static WebHttpBinding CreateWebHttpBinding(bool useWindowsAuthentication = false)
    {
        // The mode is also passed to the constructor: Mono's binding picks its transport (http or
        // https) there and not from a later Security.Mode.
        var binding = new WebHttpBinding(WebHttpSecurityMode.Transport);

        // Set infinity quotes due to risk of request error
        binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
        binding.ReaderQuotas.MaxDepth = Int32.MaxValue;
        binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
        binding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
        binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
        binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;

        binding.MaxReceivedMessageSize = Int32.MaxValue;
        binding.MaxBufferSize = Int32.MaxValue;
        binding.MaxBufferPoolSize = Int64.MaxValue;

        binding.Security.Mode = WebHttpSecurityMode.Transport;
        // Without Windows authentication the transport stays HTTPS, with the binding's default
        // client credential type.
        if (useWindowsAuthentication)
        {
            binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.Ntlm;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
        }
        
        return binding;
    }

    /// <summary>
    /// Builds a SOAP 1.2 binding with a WS-ReliableMessaging session over HTTPS, authenticated with
    /// NTLM. Soap12WSAddressing10 supplies the WS-Addressing headers that the reliable session
    /// depends on. One timeout value is used for open, send and receive. On a service,
    /// ReceiveTimeout also limits how long it waits for the next message on a session.
    /// </summary>
    public static CustomBinding CreateSecureSessionfulBinding(TimeSpan timeout)
    {
        // Element order matters in a CustomBinding. The reliable-session protocol element comes
        // first, the message encoder next, and the transport element must be last. Moving the
        // transport up makes the binding fail when its channels are built.
        return new CustomBinding
        {
            OpenTimeout = timeout,
            SendTimeout = timeout,
            ReceiveTimeout = timeout,
            Elements =
                    {
                        new ReliableSessionBindingElement
                        {
                            // Bounds how many times an unacknowledged message is resent before the
                            // reliable session faults.
                            MaxRetryCount = 8
                        },
                        new TextMessageEncodingBindingElement
                        {
                            MessageVersion = MessageVersion.Soap12WSAddressing10,
                            ReaderQuotas = new XmlDictionaryReaderQuotas
                            {
                                MaxArrayLength = Int32.MaxValue,
                                MaxDepth = Int32.MaxValue,
                                MaxBytesPerRead = Int32.MaxValue,
                                MaxNameTableCharCount = Int32.MaxValue,
                                MaxStringContentLength = Int32.MaxValue,
                            }
                        },
                        new HttpsTransportBindingElement
                        {
                            AuthenticationScheme = System.Net.AuthenticationSchemes.Ntlm,
                            MaxReceivedMessageSize = Int32.MaxValue,
                            MaxBufferSize = Int32.MaxValue,
                            MaxBufferPoolSize = Int64.MaxValue
                        }
                    }
        };
    }
}

#region Web Fault Контракты

/// <summary>
/// Base of the web fault contracts. It implements IExtensibleDataObject, so members from a newer
/// contract version that this type does not know are kept in ExtensionData and written back out on
/// re-serialization. The DataMember names are lowercase camel case, and those names are what goes
/// on the wire.
/// </summary>
[DataContract(Name = "JetWebFaultBase", Namespace = "https://BelroTia/JetMobileService/Schemas/2015/3")]
abstract class JetWebFaultBase : IExtensibleDataObject
{
    [DataMember(Name = "errorCode")]
    public WebFaultErrorCode ErrorCode { get; set; }

    [DataMember(Name = "messageKey")]
    public string MessageKey { get; set; }

    [DataMember(Name = "details")]
    public string[] Details { get; set; }

    public ExtensionDataObject ExtensionData { get; set; }
}

[DataContract(Name = "IncompatibleClientForServiceWebFault", Namespace = "https://BelroTia/JetMobileService/Schemas/2015/3")]
class IncompatibleClientForServiceWebFault : JetWebFaultBase
{
    /// <summary>
    /// The parameters come client version first, service version second, and Details keeps that
    /// order, so Details[0] is the client version. The service-side
    /// IncompatibleClientForServiceFault takes the two versions the other way round.
    /// </summary>
    public IncompatibleClientForServiceWebFault(string clientVersion, string serviceVersion)
    {
        ErrorCode = WebFaultErrorCode.IncompatibleClientForService;
        MessageKey = "IncompatibleClientForServiceWebFaultMessage";

        Details = [clientVersion, serviceVersion];
    }
}

[DataContract(Name = "NoImpersonationContextAvailableWebFault", Namespace = "https://BelroTia/JetMobileService/Schemas/2015/3")]
class NoImpersonationContextAvailableWebFault : JetWebFaultBase
{
    public NoImpersonationContextAvailableWebFault()
    {
        ErrorCode = WebFaultErrorCode.NoImpersonationContextAvailable;
        MessageKey = "NoImpersonationContextAvailableWebFaultMessage";
    }
}

[DataContract(Name = "AuthenticationFailedWebFault", Namespace = "https://BelroTia/JetMobileService/Schemas/2015/3")]
class AuthenticationFailedWebFault : JetWebFaultBase
{
    public AuthenticationFailedWebFault()
    {
        ErrorCode = WebFaultErrorCode.AuthenticationFailed;
        MessageKey = "AuthenticationFailedWebFaultMessage";
    }
}

[DataContract(Name = "TestConnectionFailedWebFault", Namespace = "https://BelroTia/JetMobileService/Schemas/2015/3")]
class TestConnectionFailedWebFault : JetWebFaultBase
{
    public TestConnectionFailedWebFault()
    {
        ErrorCode = WebFaultErrorCode.TestConnectionFailed;
        MessageKey = "TestConnectionFailedWebFaultMessage";
    }
}
#endregion

/// <summary>
/// Standalone fault contract that does not derive from JetWebFaultBase. It carries only free text,
/// with no error code or key. Its DataMember has no explicit name, so the wire name is Message.
/// </summary>
[DataContract(Name = "MessageWebFault", Namespace = "https://BelroTia/JetMobileService/Schemas/2015/3")]
class MessageWebFault(string message)
{
    [DataMember]
    public string Message { get; set; } = message;
}

#region Service Fault Контракты

/// <summary>
/// Base of the service fault contracts, in a namespace separate from the web faults.
/// DataContractSerializer does not run constructors when it deserializes. So the empty-string
/// default set below only holds for instances built in code, and a received fault without a message
/// has ExceptionMessage null.
/// </summary>
[KnownType(typeof(ExceptionInfo))]
[DataContract(Name = "JetFaultBase", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal abstract class JetFaultBase : IExtensibleDataObject
{
    [DataMember]
    public ExceptionInfo Info { get; set; }

    [DataMember]
    public string ExceptionMessage { get; set; }

    public ExtensionDataObject ExtensionData { get; set; }

    /// <summary>
    /// Used by expected faults that carry no exception: Info stays null and ExceptionMessage
    /// becomes empty rather than null.
    /// </summary>
    protected JetFaultBase()
    {
        this.ExceptionMessage = string.Empty;
    }

    /// <summary>
    /// Stores both values as given, with no null checks. It serves the faults that are built from a
    /// message plus an ExceptionInfo.
    /// </summary>
    protected JetFaultBase(string message, ExceptionInfo exInfo)
    {
        this.Info = exInfo;
        this.ExceptionMessage = message;
    }
}

/// <summary>
/// The one fault here that derives directly from JetFaultBase rather than from
/// JetExpectedFaultBase.
/// </summary>
[DataContract(Name = "JetUnexpectedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class JetUnexpectedFault : JetFaultBase
{
    public JetUnexpectedFault(string message, ExceptionInfo exInfo)
        : base(message, exInfo)
    {
    }
}

/// <summary>
/// Adds no members. It only separates expected faults from JetUnexpectedFault, so a handler can
/// tell the two kinds apart by type alone. Both constructors forward to JetFaultBase.
/// </summary>
[DataContract(Name = "JetExpectedFaultBase", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal abstract class JetExpectedFaultBase : JetFaultBase
{
    protected JetExpectedFaultBase()
    {
    }

    protected JetExpectedFaultBase(string message, ExceptionInfo exInfo)
        : base(message, exInfo)
    {
    }
}

/// <summary>
/// The primary-constructor id goes straight into FirstFailedUserId. The parameterless base
/// constructor leaves Info null and ExceptionMessage empty.
/// </summary>
[DataContract(Name = "DuplicateUserFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
class DuplicateUserFault(long id) : JetExpectedFaultBase
{
    [DataMember]
    public long FirstFailedUserId { get; set; } = id;
}

[DataContract(Name = "DuplicateGroupFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
class DuplicateGroupFault(long id) : JetExpectedFaultBase
{
    [DataMember]
    public long FirstFailedGroupId { get; set; } = id;
}

/// <summary>
/// Each constructor fills only one way of identifying the user and leaves the others at their
/// defaults, so a reader must check which one is set. Example: new UserNotFoundFault(42) has UserId
/// 42 and Domain, Username and Uuid null. A fault built from a Guid has UserId 0.
/// </summary>
[DataContract(Name = "UserNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
class UserNotFoundFault : JetExpectedFaultBase
{
    [DataMember]
    public long UserId { get; set; }

    [DataMember]
    public string Domain { get; set; }

    [DataMember]
    public string Username { get; set; }

    [DataMember]
    public Guid? Uuid { get; set; }

    public UserNotFoundFault(string domain, string username)
    {
        this.Domain = domain;
        this.Username = username;
    }

    public UserNotFoundFault(long userId)
    {
        this.UserId = userId;
    }

    public UserNotFoundFault(Guid uuid)
    {
        this.Uuid = uuid;
    }
}

/// <summary>
/// Follows UserNotFoundFault: the long constructor leaves Uuid null, and the Guid constructor
/// leaves GroupId 0.
/// </summary>
[DataContract(Name = "GroupNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
class GroupNotFoundFault : JetExpectedFaultBase
{
    [DataMember]
    public long GroupId { get; set; }

    [DataMember] 
    public Guid? Uuid { get; set; }

    public GroupNotFoundFault(long groupId)
    {
        this.GroupId = groupId;
    }

    public GroupNotFoundFault(Guid uuid)
    {
        this.Uuid = uuid;
    }
}

[DataContract(Name = "UnauthorizedUserFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class UnauthorizedUserFault : JetExpectedFaultBase
{
    public UnauthorizedUserFault()
    {
    }
}

[DataContract(Name = "UserHasNoDataSourcesFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class UserHasNoDataSourcesFault : JetExpectedFaultBase
{
    public UserHasNoDataSourcesFault()
    {
    }
}

[DataContract(Name = "DeleteAdminFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class DeleteAdminFault : JetExpectedFaultBase
{
    public DeleteAdminFault()
    {
    }
}

[DataContract(Name = "InadequatePrivilegesFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InadequatePrivilegesFault : JetExpectedFaultBase
{
    public InadequatePrivilegesFault()
    {
    }
}

[DataContract(Name = "DataSourceNameConflictFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class DataSourceNameConflictFault : JetExpectedFaultBase
{
    /// <summary>
    /// The backing field and the DataSourceName property are both data members. The value is
    /// therefore serialized twice, under myDataSourceName and under DataSourceName, and renaming
    /// either one changes the wire contract.
    /// </summary>
    [DataMember]
    string myDataSourceName;

    [DataMember]
    public string DataSourceName 
    { 
        // The null-coalescing assignment turns a null field into string.Empty on first read. This
        // covers a null passed to the constructor as well as a deserialized instance, where no
        // constructor runs and the member may be absent.
        get { return this.myDataSourceName ?? (this.myDataSourceName = String.Empty); } 
        set { this.myDataSourceName = value; } 
    }

    [DataMember]
    string myUsername;

    [DataMember]
    public string Username
    { 
        get { return this.myUsername ?? (this.myUsername = string.Empty); }
        set { this.myUsername = value; } 
    }

    /// <summary>
    /// Passing null for either argument stores null, but the getters will then report an empty
    /// string.
    /// </summary>
    public DataSourceNameConflictFault(string dataSourceName, string username)
    {
        this.DataSourceName = dataSourceName;
        this.Username = username;
    }
}

[DataContract(Name = "OrphanedPersonalDataSourceFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class OrphanedPersonalDataSourceFault : JetExpectedFaultBase
{
    /// <summary>
    /// Only the field is a data member here, so the wire name is myDataSourceName. The property is
    /// not serialized; it just applies the same null-to-empty rule on read.
    /// </summary>
    [DataMember]
    string myDataSourceName;

    public string DataSourceName
    {
        get { return this.myDataSourceName ?? (this.myDataSourceName = string.Empty); }
        set { this.myDataSourceName = value; }
    }

    public OrphanedPersonalDataSourceFault(string dataSourceName)
    {
        this.DataSourceName = dataSourceName;
    }
}

[DataContract(Name = "SharedDataSourceNameConflictFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class SharedDataSourceNameConflictFault : JetExpectedFaultBase
{
    /// <summary>
    /// Same layout as OrphanedPersonalDataSourceFault: the value is serialized under the field name
    /// myDataSourceName.
    /// </summary>
    [DataMember]
    string myDataSourceName;

    public string DataSourceName
    {
        get { return this.myDataSourceName ?? (this.myDataSourceName = string.Empty); }
        set { this.myDataSourceName = value; }
    }

    public SharedDataSourceNameConflictFault(string dataSourceName)
    {
        this.DataSourceName = dataSourceName;
    }
}

[DataContract(Name = "DataSourceNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class DataSourceNotFoundFault : JetExpectedFaultBase
{
    /// <summary>
    /// The setter is private, yet DataContractSerializer can still assign it during
    /// deserialization. In code, the id can only be set through the constructor.
    /// </summary>
    [DataMember]
    public long DataSourceId { get; private set; }

    public DataSourceNotFoundFault(long dataSourceId)
    {
        this.DataSourceId = dataSourceId;
    }
}

[DataContract(Name = "SchemaVersionValidationFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class SchemaVersionValidationFault : JetExpectedFaultBase
{
    public SchemaVersionValidationFault()
    {
    }
}

[DataContract(Name = "SchemaTableValidationFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class SchemaTableValidationFault : JetExpectedFaultBase
{
    public SchemaTableValidationFault()
    {
    }
}

[DataContract(Name = "InvalidSchemaFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidSchemaFault : JetExpectedFaultBase
{
    public InvalidSchemaFault(string message, ExceptionInfo exInfo)
        : base(message, exInfo)
    {
    }
}

[DataContract(Name = "InvalidDatabaseConnectionFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidDatabaseConnectionFault : JetExpectedFaultBase
{
    public InvalidDatabaseConnectionFault(string message, ExceptionInfo exInfo)
        : base(message, exInfo)
    {
    }
}

[DataContract(Name = "TestConnectionFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class TestConnectionFault : JetExpectedFaultBase
{
    public TestConnectionFault(string message, ExceptionInfo exInfo)
        : base(message, exInfo)
    {
    }
}

[DataContract(Name = "SaveDatabaseConnectionFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class SaveDatabaseConnectionFault : JetExpectedFaultBase
{
    public SaveDatabaseConnectionFault(string message, ExceptionInfo exInfo)
        : base(message, exInfo)
    {
    }
}

[DataContract(Name = "PersonalDataSourceGroupAssociationFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class PersonalDataSourceGroupAssociationFault : JetExpectedFaultBase
{
    /// <summary>
    /// Same shape as DataSourceNameConflictFault: field and property are both data members, and the
    /// getters map null to empty.
    /// </summary>
    [DataMember]
    string myDataSourceName;

    [DataMember]
    public string DataSourceName 
    { 
        get { return this.myDataSourceName ?? (this.myDataSourceName = string.Empty); } 
        set { this.myDataSourceName = value; } 
    }

    [DataMember]
    string myGroupName;

    [DataMember]
    public string GroupName
    {
        get { return this.myGroupName ?? (this.myGroupName = string.Empty); }
        set { this.myGroupName = value; }
    }

    public PersonalDataSourceGroupAssociationFault(string dataSourceName, string groupName)
    {
        this.DataSourceName = dataSourceName;
        this.GroupName = groupName;
    }
}

[DataContract(Name = "CubeNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class CubeNotFoundFault : JetExpectedFaultBase
{
    /// <summary>
    /// The private setter means that after construction only deserialization changes Name.
    /// CubeMemberNotFoundFault, InvalidCompanyFault and InvalidDataSourceTypeFault follow the same
    /// rule.
    /// </summary>
    [DataMember]
    public string Name { get; private set; }

    public CubeNotFoundFault(string name)
    {
        this.Name = name;
    }
}

[DataContract(Name = "CubeMemberNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class CubeMemberNotFoundFault : JetExpectedFaultBase
{
    [DataMember]
    public string Name { get; private set; }

    public CubeMemberNotFoundFault(string name)
    {
        this.Name = name;
    }
}

[DataContract(Name = "InvalidCompanyFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidCompanyFault : JetExpectedFaultBase
{
    [DataMember]
    public string CompanyName { get; private set; }

    public InvalidCompanyFault(string companyName)
    {
        this.CompanyName = companyName;
    }
}

[DataContract(Name = "InvalidDataSourceTypeFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidDataSourceTypeFault : JetExpectedFaultBase
{
    [DataMember]
    public string DataSourceName { get; private set; }

    public InvalidDataSourceTypeFault(string dataSourceName)
    {
        this.DataSourceName = dataSourceName;
    }
}

[DataContract(Name = "CalculatedMeasureNotSupportedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class CalculatedMeasureNotSupportedFault : JetExpectedFaultBase
{
    public CalculatedMeasureNotSupportedFault()
    {
    }
}

[DataContract(Name = "InvalidSmtpSettingsFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidSmtpSettingsFault : JetExpectedFaultBase
{
    public InvalidSmtpSettingsFault()
    {
    }
}

[DataContract(Name = "MalformedRecipientFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class MalformedRecipientFault : JetExpectedFaultBase
{
    public MalformedRecipientFault()
    {
    }
}

/// <summary>
/// The parameter order is service version then client version, the reverse of
/// IncompatibleClientForServiceWebFault. Translating between the two without swapping would put
/// each version into the other's member.
/// </summary>
[DataContract(Name = "IncompatibleClientForServiceFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class IncompatibleClientForServiceFault(string serviceVersion, string clientVersion) : JetExpectedFaultBase
{
    [DataMember]
    public string ServiceVersion { get; set; } = serviceVersion;

    [DataMember]
    public string ClientVersion { get; set; } = clientVersion;
}

[DataContract(Name = "InvalidConnectionStringFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidConnectionStringFault : JetExpectedFaultBase
{
    public InvalidConnectionStringFault()
    {
    }
}

[DataContract(Name = "NoActivationCodeFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class NoActivationCodeFault : JetExpectedFaultBase
{
    public NoActivationCodeFault()
    {
    }
}

[DataContract(Name = "ReportNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportNotFoundFault : JetExpectedFaultBase
{
    public ReportNotFoundFault()
    {
    }
}

[DataContract(Name = "ReportOptionNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportOptionNotFoundFault : JetExpectedFaultBase
{
    public ReportOptionNotFoundFault()
    {
    }
}

[DataContract(Name = "ReportOptionLookupNotDefinedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportOptionLookupNotDefinedFault : JetExpectedFaultBase
{
    public ReportOptionLookupNotDefinedFault()
    {
    }
}

[DataContract(Name = "ReportVersionNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportVersionNotFoundFault : JetExpectedFaultBase
{
    public ReportVersionNotFoundFault()
    {
    }
}

[DataContract(Name = "ScheduledTaskNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ScheduledTaskNotFoundFault : JetExpectedFaultBase
{
    public ScheduledTaskNotFoundFault()
    {
    }
}

[DataContract(Name = "ReportRunNotFoundFault ", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportRunNotFoundFault : JetExpectedFaultBase
{
    public ReportRunNotFoundFault()
    {
    }
}

[DataContract(Name = "ScheduledTaskCredentialsInvalidFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ScheduledTaskCredentialsInvalidFault : JetExpectedFaultBase
{
    [DataMember]
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Leaves ErrorMessage null; the other constructor stores the given text.
    /// </summary>
    public ScheduledTaskCredentialsInvalidFault()
    {
    }

    public ScheduledTaskCredentialsInvalidFault(string errorMessage)
    {
        this.ErrorMessage = errorMessage;
    }
}
#endregion

#region Extensions
/// <summary>
/// Extension methods over System.DirectoryServices entries.
/// </summary>
internal static class DirectoryEntryExtensions
{
    /// <summary>
    /// Resolves the NetBIOS name of a domain entry. It keeps the entry's name property as a
    /// fallback and derives the DNS domain from the DC= parts of the entry's path. It then reads
    /// configurationNamingContext from that domain's RootDSE and searches the Partitions container
    /// for the crossRef whose dnsRoot equals the DNS name. Any exception along the way, such as an
    /// unreachable server or an empty attribute, ends in the catch, and the fallback is returned.
    /// </summary>
    public static string GetNetbiosName(this DirectoryEntry entry)
    {
        // as string yields null when the value is not a string, so the fallback itself can be
        // null.
        var name = entry.Properties["name"].Value as string;

        try
        {
            var dnsName = GetFullyQualifiedDomainName(entry.Path);
            var rootEntry = new DirectoryEntry($"LDAP://{dnsName}/RootDSE");

            // Indexing [0] throws when the attribute has no values, and the catch below turns that
            // into the fallback result.
            var configurationContext = rootEntry.Properties["configurationNamingContext"][0].ToString();

            // Partitions holds one crossRef object per naming context. The filter keeps the ones
            // whose dnsRoot matches and that have any netBIOSName, which selects the domain
            // partition. Only netbiosname is loaded.
            var searcher = new DirectorySearcher(new DirectoryEntry($"LDAP://cn=Partitions,{configurationContext}"))
            {
                SearchScope = SearchScope.Subtree,
                PropertiesToLoad = { "netbiosname" },
                Filter = $"(&(objectcategory=Crossref)(dnsRoot={dnsName})(netBIOSName=*))"
            };

            // FindOne returns null when nothing matches, which leaves the fallback name. If
            // several entries match, only the first is used.
            var result = searcher.FindOne();

            if (result != null)
            {
                name = result.Properties["netbiosname"][0].ToString();
            }
        }
        catch
        {
        }

        return name;
    }

    static string GetFullyQualifiedDomainName(string path)
    {
        var profiles = new List<string>();

        // Group 1 is the label after DC=, and the pattern accepts only ASCII letters and digits in
        // it.
        var domains = new GartaDex.Regex(@"DC=([a-zA-Z0-9]*)").Matches(path);

        for (int i = 0; i < domains.Count; i++)
        {
            profiles.Add(domains[i].Groups[1].Value);
        }

        return string.Join(".", profiles);
    }
}
#endregion
