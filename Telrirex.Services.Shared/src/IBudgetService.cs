/*
 * Declares the WCF service contract through which clients manage budgets and their forms,
 * dimensions, assignments, users, structure nodes, Excel files, comments and scheduled
 * notifications. Each method becomes one operation under the fixed wire name in its
 * OperationContract, so clients bind to those names and not to the C# method names. Each operation
 * also lists the fault detail types it may return as typed SOAP faults, which a client can catch
 * as FaultException of that type. Adding or removing one of these entries changes the published
 * contract. The interface holds no behaviour; it fixes only the shape of requests, replies and
 * faults.
 */
#region

using System;
using System.Collections.Generic;
using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;

#endregion

namespace Telrirex.Services.Shared
{
	/// <summary>
	/// The contract's Name and Namespace, not the C# identifier, form the action names and message
	/// namespaces on the wire, so changing either breaks clients built against the current values.
	/// The two ServiceKnownType entries let the serializer accept those query-info types in any
	/// operation of this contract that declares a more general type. ServiceTierContractBehavior
	/// receives this interface's own type, so that argument must follow a rename. With no access
	/// modifier, the interface is internal to its assembly.
	/// </summary>
	[ServiceTierContractBehavior(typeof(IBudgetService))]
	[ServiceContract(Name = "IBudgetService", Namespace = "http://BelroTia/PrinoRio/Services/2018/9")]
	[ServiceKnownType(typeof(BudgetLookupQueryInfo))]
	[ServiceKnownType(typeof(BudgetGLQueryInfo))]
	interface IBudgetService
	{
		#region Budget

		/// <summary>
		/// The fault list covers the credential faults (UserCredentialsNotFoundFault,
		/// InvalidCredentialsFault) and DataSourceNotFoundFault as well as the dimension and
		/// name-conflict faults, so one call can end in any of them. The order of the FaultContract
		/// attributes has no effect on the contract.
		/// </summary>
		[OperationContract(Name = "AddBudget")]
		[FaultContract(typeof(UserCredentialsNotFoundFault))]
		[FaultContract(typeof(InvalidCredentialsFault))]
		[FaultContract(typeof(DataSourceNotFoundFault))]
		[FaultContract(typeof(DimensionNotFoundFault))]
		[FaultContract(typeof(BudgetNameConflictFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		long AddBudget(BudgetModel budget);

		/// <summary>
		/// The dictionary is serialized as a list of key/value pairs, one bool per WorkItemDetail
		/// key. WorkItemDetail must therefore be serializable itself, and each key can appear only
		/// once.
		/// </summary>
		[OperationContract(Name = "CopyBudget")]
		[FaultContract(typeof(UserCredentialsNotFoundFault))]
		[FaultContract(typeof(InvalidCredentialsFault))]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetNameConflictFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		long CopyBudget(BudgetModel budget, Dictionary<WorkItemDetail, bool> workItemDetails);

		/// <summary>
		/// The budget is named only by its long id and nothing is returned. Any outcome other than
		/// success reaches the client as one of the declared faults, or as a general fault for
		/// errors that are not declared.
		/// </summary>
		[OperationContract(Name = "DeleteBudget")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void DeleteBudget(long budgetId);

		/// <summary>
		/// Unlike ReadBudgets, which takes no argument, this operation declares BudgetNotFoundFault
		/// for the id it is given.
		/// </summary>
		[OperationContract(Name = "ReadBudget")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		BudgetModel ReadBudget(long budgetId);

		/// <summary>
		/// With no arguments, the result can depend only on server-side state and the caller's
		/// context. The IEnumerable reply is serialized after the operation method returns, so a
		/// lazily built sequence is enumerated during serialization, and an exception raised there
		/// surfaces outside the operation body.
		/// </summary>
		[OperationContract(Name = "ReadBudgets")]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		IEnumerable<BudgetModel> ReadBudgets();

		/// <summary>
		/// isTemplate is a second selector beside budgetId. The sequence arrives at the client as a
		/// materialized collection.
		/// </summary>
		[OperationContract(Name = "ReadForms")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		IEnumerable<BudgetFormModel> ReadForms(long budgetId, bool isTemplate);

		/// <summary>
		/// The form is looked up by formId alone, with no budget id. The declared not-found fault
		/// is BudgetFormNotFoundFault rather than the budget one.
		/// </summary>
		[OperationContract(Name = "ReadForm")]
		[FaultContract(typeof(BudgetFormNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		BudgetFormModel ReadForm(long formId);

		/// <summary>
		/// nodeId is a nullable long, so a caller may send null. The returned BudgetFormModel is a
		/// separate deserialized object, not the instance the caller passed, so anything the
		/// service sets appears only in the reply.
		/// </summary>
		[OperationContract(Name = "AddForm")]
		[FaultContract(typeof(BudgetFormNameConflictFault))]
		[FaultContract(typeof(BudgetFormNotFoundFault))]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetStructureNodeNotFoundFault))]
		[FaultContract(typeof(DimensionNotFoundFault))]
		[FaultContract(typeof(DimensionValueNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		BudgetFormModel AddForm(long budgetId, BudgetFormModel form, long? nodeId);

		/// <summary>
		/// Takes the same nullable nodeId as AddForm but no budget id, and returns nothing. Its
		/// fault list is AddForm's without BudgetNotFoundFault, with
		/// InvalidUpdateAssignmentStatusFault added.
		/// </summary>
		[OperationContract(Name = "UpdateForm")]
		[FaultContract(typeof(DimensionNotFoundFault))]
		[FaultContract(typeof(DimensionValueNotFoundFault))]
		[FaultContract(typeof(BudgetFormNameConflictFault))]
		[FaultContract(typeof(BudgetFormNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetStructureNodeNotFoundFault))]
		[FaultContract(typeof(InvalidUpdateAssignmentStatusFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void UpdateForm(BudgetFormModel form, long? nodeId);

		/// <summary>
		/// Many form ids travel in one array, and one void reply or one fault answers the whole
		/// call. The contract therefore carries no result for each id.
		/// </summary>
		[OperationContract(Name = "DeleteForms")]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void DeleteForms(long[] budgetFormIds);

		/// <summary>
		/// This is the only operation in the contract that declares BudgetNameRequiredFault.
		/// </summary>
		[OperationContract(Name = "UpdateBudget")]
		[FaultContract(typeof(BudgetNameRequiredFault))]
		[FaultContract(typeof(BudgetNameConflictFault))]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void UpdateBudget(BudgetModel budget);

		/// <summary>
		/// Both arguments are plain ids. The fault list pairs BudgetNotFoundFault with
		/// UserNotFoundFault, one for each of them.
		/// </summary>
		[OperationContract(Name = "ChangeBudgetOwner")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(UserNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void ChangeBudgetOwner(long budgetId, long newOwnerId);

		#endregion

		#region Budget dimension

		/// <summary>
		/// Works from a data source id and a company string instead of a budget id, so no budget is
		/// needed to call it. InvalidCompanyFault is declared only here.
		/// </summary>
		[OperationContract(Name = "ReadDimensions")]
		[FaultContract(typeof(UserCredentialsNotFoundFault))]
		[FaultContract(typeof(InvalidCredentialsFault))]
		[FaultContract(typeof(DataSourceNotFoundFault))]
		[FaultContract(typeof(InvalidCompanyFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		List<DimensionModel> ReadDimensions(long dataSourceId, string company);

		/// <summary>
		/// Takes only a dimension id, with no budget or company context, and returns the values as
		/// an array.
		/// </summary>
		[OperationContract(Name = "ReadDimensionValues")]
		[FaultContract(typeof(DimensionNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		DimensionValueModel[] ReadDimensionValues(long dimensionId);

		#endregion

		#region Budget assignment

		/// <summary>
		/// The null default for submissionMessage exists only for callers compiled against this
		/// interface. Defaults are not part of the wire contract, so clients built from metadata
		/// pass the value themselves or send nothing, which is read as null.
		/// </summary>
		[OperationContract(Name = "SubmitAssignment")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void SubmitAssignment(long assignmentId, string submissionMessage = null);

		/// <summary>
		/// Obsolete only raises a compiler warning for C# callers; the operation stays published
		/// and callable on the wire. It takes a single StagedEntry and returns a bool, where
		/// SaveAssignmentEntries takes an assignment id and a whole array.
		/// </summary>
		[OperationContract(Name = "StageAssignmentEntry")]
		[FaultContract(typeof(InvalidDimensionSetFault))]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(BudgetPeriodNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		[Obsolete("Use SaveAssignmentEntries instead.")]
		bool StageAssignmentEntry(StagedEntry stagedEntry);

		/// <summary>
		/// Every entry for the assignment goes in one request, so a large array makes a large
		/// message, subject to the binding's message size limits.
		/// </summary>
		[OperationContract(Name = "SaveAssignmentEntries")]
		[FaultContract(typeof(InvalidDimensionSetFault))]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(BudgetPeriodNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void SaveAssignmentEntries(long assignmentId, StagedEntry[] entries);

		/// <summary>
		/// Replies with the same StagedEntry type that SaveAssignmentEntries accepts, so entries
		/// read here can be sent back through that operation without conversion.
		/// </summary>
		[OperationContract(Name = "LoadAssignmentBudgetEntries")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		StagedEntry[] LoadAssignmentBudgetEntries(long assignmentId);

		/// <summary>
		/// decimal keeps the sums exact in base ten, unlike double, so for example ten amounts of
		/// 0.1 add up to exactly 1.0.
		/// </summary>
		[OperationContract(Name = "LoadAssignmentBudgetEntrySums")]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		decimal[] LoadAssignmentBudgetEntrySums(long assignmentId, long[] periodIds);

		/// <summary>
		/// Takes the whole assignment model and an optional message that defaults to null, as in
		/// SubmitAssignment. The null default exists only for C# callers.
		/// </summary>
		[OperationContract(Name = "SaveBudgetAssignment")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(BudgetFormNameConflictFault))]
		[FaultContract(typeof(UserNotFoundFault))]
		[FaultContract(typeof(BudgetFormNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		long SaveBudgetAssignment(BudgetFormAssignmentModel assignment, string message = null);

		/// <summary>
		/// The file travels inside a data-contract model and not as a Stream. Its full contents are
		/// therefore buffered in one message and count against the binding's size limits.
		/// </summary>
		[OperationContract(Name = "UploadBudgetFormAssignmentFile")]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(UserNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void UploadBudgetFormAssignmentFile(BudgetFormAssignmentFileModel assignmentFileModel);

		/// <summary>
		/// loadFormDimensions defaults to false only for callers compiled against this interface,
		/// so a plain C# call sends false.
		/// </summary>
		[OperationContract(Name = "ReadBudgetAssignment")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		BudgetFormAssignmentModel ReadBudgetAssignment(long budgetAssignmentId, bool loadFormDimensions = false);

		/// <summary>
		/// The only input is a budget id, and the matching not-found fault is the budget one.
		/// Assignments come back as an array.
		/// </summary>
		[OperationContract(Name = "ReadBudgetFormAssignments")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		BudgetFormAssignmentModel[] ReadBudgetFormAssignments(long budgetId);

		/// <summary>
		/// File id comes first and assignment id second, and both are longs, so swapped arguments
		/// still compile. The fault list covers a missing assignment and a missing file separately.
		/// </summary>
		[OperationContract(Name = "DeleteAssignmentFile")]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(BudgetAssignmentFileNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void DeleteAssignmentFile(long fileId, long assignmentId);

		/// <summary>
		/// Unlike DeleteAssignmentFile, the download takes the file id alone. The FileData reply is
		/// buffered in one message, like the uploads.
		/// </summary>
		[OperationContract(Name = "DownloadAssignmentFileData")]
		[FaultContract(typeof(BudgetAssignmentFileNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		FileData DownloadAssignmentFileData(long id);

		/// <summary>
		/// BudgetQueryInfo is the declared parameter type. If BudgetLookupQueryInfo or
		/// BudgetGLQueryInfo derive from it, the contract's known types let a client send either
		/// here, and the service then receives that concrete type.
		/// </summary>
		[OperationContract(Name = "ExecuteQuery")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(DimensionNotFoundFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		BudgetQueryResult ExecuteQuery(BudgetQueryInfo queryInfo);

		#endregion

		#region Budget user

		/// <summary>
		/// Declares exactly the same faults as DeleteUser. Nothing is returned, so the client
		/// learns only success or a fault.
		/// </summary>
		[OperationContract(Name = "AddUser")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(UserNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void AddUser(long budgetId, long userId);

		/// <summary>
		/// Takes a third long, assigneeId, after budgetId and userId. All three are longs, so the
		/// compiler cannot catch a mix-up in their order.
		/// </summary>
		[OperationContract(Name = "DeleteUser")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(UserNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void DeleteUser(long budgetId, long userId, long assigneeId);

		/// <summary>
		/// includeOwner defaults to false only for C# callers compiled against this interface, so a
		/// plain call sends false.
		/// </summary>
		[OperationContract(Name = "ReadUsers")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		Identity[] ReadUsers(long budgetId, bool includeOwner = false);

		#endregion

		#region Budget structure node

		/// <summary>
		/// Takes and returns a BudgetStructureNodeModel without a separate budget id. The
		/// depth-limit fault is declared only here and on UpdateBudgetStructureNode.
		/// </summary>
		[OperationContract(Name = "AddBudgetStructureNode")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetStructureNodeNotFoundFault))]
		[FaultContract(typeof(BudgetStructureNodeNameConflictFault))]
		[FaultContract(typeof(BudgetStructureNodeDepthLimitFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		BudgetStructureNodeModel AddBudgetStructureNode(BudgetStructureNodeModel node);

		/// <summary>
		/// Unlike add and update, this passes the budget id and node id separately and declares
		/// neither the name-conflict nor the depth-limit fault.
		/// </summary>
		[OperationContract(Name = "DeleteBudgetStructureNode")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetStructureNodeNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void DeleteBudgetStructureNode(long budgetId, long nodeId);

		/// <summary>
		/// orderNumbers defaults to null for C# callers. The serializer keeps null and an empty
		/// array apart, so the service receives which of the two was sent.
		/// </summary>
		[OperationContract(Name = "UpdateBudgetStructureNode")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(BudgetStructureNodeNotFoundFault))]
		[FaultContract(typeof(BudgetStructureNodeNameConflictFault))]
		[FaultContract(typeof(BudgetStructureNodeDepthLimitFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void UpdateBudgetStructureNode(BudgetStructureNodeModel node, BudgetStructureNodeOrderNumberModel[] orderNumbers = null);

		#endregion

		#region Budget Excel-related functionality

		/// <summary>
		/// Sends the entries and the Excel file model together. The IEnumerable arrives on the
		/// service as a materialized collection. BudgetPeriodNotFoundFault is declared here but not
		/// on UploadExcelForm, which sends no entries.
		/// </summary>
		[OperationContract(Name = "UploadExcelFormAssignment")]
		[FaultContract(typeof(InvalidExcelFormSubmissionFault))]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(BudgetPeriodNotFoundFault))]
		[FaultContract(typeof(InvalidContributionAssignmentStatusFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void UploadExcelFormAssignment(long assignmentId, IEnumerable<StagedEntry> entries, BudgetFormAssignmentFileModel excelFormModel);

		/// <summary>
		/// Carries only the file model, with no StagedEntry values. It shares
		/// InvalidExcelFormSubmissionFault and InvalidContributionAssignmentStatusFault with
		/// UploadExcelFormAssignment.
		/// </summary>
		[OperationContract(Name = "UploadExcelForm")]
		[FaultContract(typeof(InvalidExcelFormSubmissionFault))]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InvalidContributionAssignmentStatusFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void UploadExcelForm(long assignmentId, BudgetFormAssignmentFileModel excelFormModel);

		/// <summary>
		/// Caption values come from the caller in a CaptionDictionary keyed by
		/// BudgetFormCaptionKey, so separate calls for the same assignment may pass different
		/// captions.
		/// </summary>
		[OperationContract(Name = "DownloadExcelFormAssignment")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		FileData DownloadExcelFormAssignment(long assignmentId, CaptionDictionary<BudgetFormCaptionKey> captions);

		/// <summary>
		/// The enum crosses the wire by member name. A value not defined on both sides, such as a
		/// cast integer with no matching member, fails serialization instead of reaching the
		/// service.
		/// </summary>
		[OperationContract(Name = "SetEntryType")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		[FaultContract(typeof(ExpiredLoginFault))]
		void SetEntryType(long assignmentId, EntryType entryType);

		#endregion

		#region Budget comment

		/// <summary>
		/// The serializer writes the DateTime's Kind into the value (UTC, local offset or
		/// unspecified). The same clock time in different kinds therefore reaches the service as
		/// different instants.
		/// </summary>
		[OperationContract(Name = "ReadComments")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		BudgetCommentModel[] ReadComments(long assignmentId, DateTime upToDate);

		/// <summary>
		/// The reply is a BudgetCommentModel built by the service and deserialized as a new object
		/// on the client.
		/// </summary>
		[OperationContract(Name = "AddComment")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		BudgetCommentModel AddComment(long assignmentId, string message);

		#endregion

		#region Budget scheduled notifications

		/// <summary>
		/// The sequence is enumerated during serialization after the operation returns, as with the
		/// other IEnumerable replies.
		/// </summary>
		[OperationContract(Name = "ReadBudgetScheduledNotifications")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		IEnumerable<BudgetScheduledNotificationModel> ReadBudgetScheduledNotifications(long budgetId);

		/// <summary>
		/// No budget id is passed beside the sequence, so the contract places no limit on which
		/// budgets the models belong to. The list includes
		/// BudgetScheduledNotificationNotFoundFault.
		/// </summary>
		[OperationContract(Name = "SaveBudgetScheduledNotifications")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(BudgetScheduledNotificationNotFoundFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void SaveBudgetScheduledNotifications(IEnumerable<BudgetScheduledNotificationModel> notificationModels);

		/// <summary>
		/// The notification is removed by its own id alone. With no budget id, the operation
		/// declares no BudgetNotFoundFault.
		/// </summary>
		[OperationContract(Name = "DeleteBudgetScheduledNotification")]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(BudgetScheduledNotificationNotFoundFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void DeleteBudgetScheduledNotification(long budgetScheduledNotificationId);

		/// <summary>
		/// One bool serves both directions for a whole budget: true and false go through this same
		/// operation.
		/// </summary>
		[OperationContract(Name = "ToggleBudgetScheduledNotifications")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void ToggleBudgetScheduledNotifications(long budgetId, bool enable);

		#endregion

		/// <summary>
		/// Takes only a budget id yet declares the credential faults, like AddBudget, CopyBudget
		/// and ReadDimensions.
		/// </summary>
		[OperationContract(Name = "SyncDimensions")]
		[FaultContract(typeof(UserCredentialsNotFoundFault))]
		[FaultContract(typeof(InvalidCredentialsFault))]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void SyncDimensions(long budgetId);

		/// <summary>
		/// The check and any later AddBudget, CopyBudget or UpdateBudget are separate calls, so
		/// those operations can still raise BudgetNameConflictFault after this one has returned
		/// true.
		/// </summary>
		[OperationContract(Name = "CheckBudgetNameUnique")]
		[FaultContract(typeof(BudgetNotFoundFault))]
		[FaultContract(typeof(BudgetOwnershipRequiredFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		bool CheckBudgetNameUnique(long budgetId, string budgetName);

		/// <summary>
		/// Takes only the assignment id and returns nothing, so no batch token comes back. On the
		/// wire, the only link to EndAssignmentEntryBatch is that id.
		/// </summary>
		[OperationContract(Name = "StartAssignmentEntryBatch")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InvalidContributionAssignmentStatusFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void StartAssignmentEntryBatch(long assignmentId);

		/// <summary>
		/// Declares exactly the same faults as StartAssignmentEntryBatch, including
		/// InvalidContributionAssignmentStatusFault.
		/// </summary>
		[OperationContract(Name = "EndAssignmentEntryBatch")]
		[FaultContract(typeof(BudgetFormAssignmentNotFoundFault))]
		[FaultContract(typeof(InvalidContributionAssignmentStatusFault))]
		[FaultContract(typeof(InadequatePrivilegesFault))]
		[FaultContract(typeof(UnauthorizedUserFault))]
		[FaultContract(typeof(TelrirexUnexpectedFault))]
		[FaultContract(typeof(IncompatibleClientForServiceFault))]
		void EndAssignmentEntryBatch(long assignmentId);
	}
}
