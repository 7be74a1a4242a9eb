/*
 * Declares the fault payloads that the service tier sends back to a caller as typed SOAP faults,
 * all derived from JetExpectedFaultBase and all in one schema namespace. Most carry nothing but
 * their type, and the type alone tells the client what went wrong. The rest carry one or two data
 * members naming the object involved. Each DataContract Name is set explicitly to the class name,
 * so renaming a class alone leaves the wire unchanged, while changing the Name breaks clients that
 * still expect the old one.
 */
namespace Telrirex.Services.Shared;

using GartaDex;

using System.Runtime.Serialization;

// Fault contracts named by the service contracts and thrown by the service tier. Each one keeps
// the wire Name and Namespace of its neighbours in Telrirex.Services.Shared.cs.

[DataContract(Name = "ExpiredLoginFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ExpiredLoginFault : JetExpectedFaultBase;

/// <summary>
/// A type-only fault: an empty body is enough because the fault type itself is the message, and the
/// same holds for every class here declared with a semicolon body.
/// </summary>
[DataContract(Name = "InvalidCredentialsFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidCredentialsFault : JetExpectedFaultBase;

[DataContract(Name = "UserCredentialsNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class UserCredentialsNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "BcCredentialsNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BcCredentialsNotFoundFault : JetExpectedFaultBase;

/// <summary>
/// Carries a serialized BelroTiaException, so the client can rebuild the original exception.
/// </summary>
[DataContract(Name = "BelroTiaExceptionFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BelroTiaExceptionFault(ExceptionInfo exceptionInfo) : JetExpectedFaultBase
{
    /// <summary>
    /// This is the only data member. DataContractSerializer does not run constructors when it reads
    /// a fault, so on the client this value comes from the message, not from the
    /// primary-constructor parameter.
    /// </summary>
    [DataMember]
    public ExceptionInfo ExceptionInfo { get; set; } = exceptionInfo;
}

/// <summary>
/// The two Microsoft 365 faults are separate types, so a client can react one way to a missing
/// authorization and another way to a code that could not be exchanged for a token.
/// </summary>
[DataContract(Name = "Office365DataSourceNotAuthorizedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class Office365DataSourceNotAuthorizedFault : JetExpectedFaultBase;

[DataContract(Name = "Office365AuthCodeToAccessTokenFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class Office365AuthCodeToAccessTokenFault : JetExpectedFaultBase;

[DataContract(Name = "M365EmailAuthenticationFailedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class M365EmailAuthenticationFailedFault : JetExpectedFaultBase;

[DataContract(Name = "InstallerDownloadFailedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InstallerDownloadFailedFault : JetExpectedFaultBase;

#region Report and folder faults

/// <summary>
/// The clashing name is sent back to the client. A primary constructor leaves no parameterless one,
/// which does not matter to DataContractSerializer, since it builds objects without calling a
/// constructor.
/// </summary>
[DataContract(Name = "ReportNameConflictFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportNameConflictFault(string reportName) : JetExpectedFaultBase
{
    /// <summary>
    /// Without an explicit Name the wire element is called ReportName, so renaming the property
    /// changes the contract.
    /// </summary>
    [DataMember]
    public string ReportName { get; set; } = reportName;
}

[DataContract(Name = "ReportOwnershipRequiredFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportOwnershipRequiredFault : JetExpectedFaultBase;

[DataContract(Name = "InsufficientDataSourcePermissionFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InsufficientDataSourcePermissionFault(string dataSourceName) : JetExpectedFaultBase
{
    /// <summary>
    /// The data source's name is the only detail sent, not its id.
    /// </summary>
    [DataMember]
    public string DataSourceName { get; set; } = dataSourceName;
}

/// <summary>
/// The lookup failed; CellComment holds the explanation written beside the option cell.
/// </summary>
[DataContract(Name = "ReportOptionLookupFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportOptionLookupFault(string cellComment) : JetExpectedFaultBase
{
    /// <summary>
    /// The explanation travels as plain text; a null is written as a nil-marked element rather than
    /// left out.
    /// </summary>
    [DataMember]
    public string CellComment { get; set; } = cellComment;
}

[DataContract(Name = "ReportOptionLookupInvalidFormulaFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class ReportOptionLookupInvalidFormulaFault(string originalFormula) : JetExpectedFaultBase
{
    /// <summary>
    /// Carries the failing formula string exactly as it was handed to the constructor.
    /// </summary>
    [DataMember]
    public string OriginalFormula { get; set; } = originalFormula;
}

[DataContract(Name = "FolderNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class FolderNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "FolderNameConflictFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class FolderNameConflictFault(string folderName) : JetExpectedFaultBase
{
    [DataMember]
    public string FolderName { get; set; } = folderName;
}

[DataContract(Name = "FolderCannotBeDeletedFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class FolderCannotBeDeletedFault : JetExpectedFaultBase;

/// <summary>
/// A folder cannot be moved into itself or into one of its own descendants.
/// </summary>
[DataContract(Name = "InvalidMoveOperationFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidMoveOperationFault : JetExpectedFaultBase;

#endregion

#region Budget faults

/// <summary>
/// The budget faults follow the same two shapes: type-only ones, and ones carrying the single name
/// that clashed or was missing.
/// </summary>
[DataContract(Name = "BudgetNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetNameRequiredFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetNameRequiredFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetNameConflictFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetNameConflictFault(string budgetName) : JetExpectedFaultBase
{
    [DataMember]
    public string BudgetName { get; set; } = budgetName;
}

[DataContract(Name = "BudgetOwnershipRequiredFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetOwnershipRequiredFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetFormNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetFormNotFoundFault : JetExpectedFaultBase;

/// <summary>
/// IsTemplate tells a clash between form templates from a clash between assignments.
/// </summary>
[DataContract(Name = "BudgetFormNameConflictFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetFormNameConflictFault(string formName, bool isTemplate) : JetExpectedFaultBase
{
    /// <summary>
    /// Data members without an Order are written in alphabetical order, so FormName precedes
    /// IsTemplate on the wire whatever order they are declared in.
    /// </summary>
    [DataMember]
    public string FormName { get; set; } = formName;

    /// <summary>
    /// A bool is always written, so false is sent explicitly rather than left out.
    /// </summary>
    [DataMember]
    public bool IsTemplate { get; set; } = isTemplate;
}

[DataContract(Name = "BudgetFormAssignmentNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetFormAssignmentNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetAssignmentFileNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetAssignmentFileNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetPeriodNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetPeriodNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetScheduledNotificationNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetScheduledNotificationNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetStructureNodeNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetStructureNodeNotFoundFault : JetExpectedFaultBase;

[DataContract(Name = "BudgetStructureNodeNameConflictFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetStructureNodeNameConflictFault(string nodeName) : JetExpectedFaultBase
{
    [DataMember]
    public string NodeName { get; set; } = nodeName;
}

[DataContract(Name = "BudgetStructureNodeDepthLimitFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class BudgetStructureNodeDepthLimitFault : JetExpectedFaultBase;

/// <summary>
/// DimensionName stays null when the service could not tell which dimension was missing.
/// </summary>
[DataContract(Name = "DimensionNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class DimensionNotFoundFault : JetExpectedFaultBase
{
    [DataMember]
    public string DimensionName { get; set; }

    /// <summary>
    /// Lets the service throw the fault without a name, leaving DimensionName null. Unlike the
    /// primary-constructor faults, this class declares both of its constructors itself.
    /// </summary>
    public DimensionNotFoundFault()
    {
    }

    /// <summary>
    /// Example: new DimensionNotFoundFault("Department") sends DimensionName = Department.
    /// </summary>
    public DimensionNotFoundFault(string dimensionName)
    {
        DimensionName = dimensionName;
    }
}

[DataContract(Name = "DimensionValueNotFoundFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class DimensionValueNotFoundFault(string dimensionValue) : JetExpectedFaultBase
{
    /// <summary>
    /// Carries the missing value as text.
    /// </summary>
    [DataMember]
    public string DimensionValue { get; set; } = dimensionValue;
}

[DataContract(Name = "InvalidDimensionSetFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidDimensionSetFault : JetExpectedFaultBase;

[DataContract(Name = "InvalidExcelFormSubmissionFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidExcelFormSubmissionFault : JetExpectedFaultBase;

[DataContract(Name = "InvalidUpdateAssignmentStatusFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidUpdateAssignmentStatusFault : JetExpectedFaultBase;

/// <summary>
/// The assignment is not in a status in which the caller may contribute. IsOwnerOnly is set when
/// the caller owns the budget but is not its approver.
/// </summary>
[DataContract(Name = "InvalidContributionAssignmentStatusFault", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
internal class InvalidContributionAssignmentStatusFault(Models.Budgeting.BudgetAssignmentStatus status, bool isOwnerOnly) : JetExpectedFaultBase
{
    /// <summary>
    /// An enum data member: a status the receiving side's enum does not define cannot be read back,
    /// so both ends must share the same members.
    /// </summary>
    [DataMember]
    public Models.Budgeting.BudgetAssignmentStatus Status { get; set; } = status;

    /// <summary>
    /// Travels as a separate flag, so the client can tell the two cases apart even when Status is
    /// the same.
    /// </summary>
    [DataMember]
    public bool IsOwnerOnly { get; set; } = isOwnerOnly;
}

#endregion
