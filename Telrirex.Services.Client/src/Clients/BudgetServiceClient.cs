/*
 * Client-side proxy for the budget service. Most public methods first check their arguments
 * locally and throw ArgumentNullException, ArgumentOutOfRangeException or ArgumentException on bad
 * input. Only then do they pass a lambda that calls the operation of the same name on Channel to
 * the base class's Invoke, returning its result where there is one. Channel, Invoke and the use of
 * the header providers, binding and endpoint all come from ServiceClientBase. This class declares
 * no fields, so it keeps no state between calls. IDs are usually required to be positive; a few
 * methods also accept -1, zero or null, as noted below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex.Resources;

namespace Telrirex.Services.Client.Clients
{
    /// <summary>
    /// Implements both IBudgetService and IBudgetDataSource, so code that depends on either
    /// interface can be handed this same object.
    /// </summary>
    internal class BudgetServiceClient : ServiceClientBase<IBudgetService>, IBudgetService, IBudgetDataSource
    {
        #region Constructor

        /// <summary>
        /// Hands all three arguments to ServiceClientBase unchanged and does no work of its own.
        /// </summary>
        public BudgetServiceClient(IMessageHeaderProvider[] headerProviders, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(headerProviders, binding, remoteAddress) { }

        #endregion

        #region IBudgetService Members

        #region BudgetModel

        public long AddBudget(BudgetModel budget)
        {
            // The check runs before Invoke, so a null budget throws here without any call going
            // over the channel.
            if (budget == null) { throw new ArgumentNullException("budget"); }

            return Invoke(() => Channel.AddBudget(budget));
        }

        public long CopyBudget(BudgetModel budget, Dictionary<WorkItemDetail, bool> workItemDetails)
        {
            if (budget == null) { throw new ArgumentNullException("budget"); }
            // A dictionary is required, but an empty one passes and is sent as it is.
            if (workItemDetails == null) { throw new ArgumentNullException("workItemDetails"); }

            return Invoke(() => Channel.CopyBudget(budget, workItemDetails));
            
        }

        public void DeleteBudget(long budgetId)
        {
            // There is no validation here, so any budgetId, including zero or a negative one, is
            // passed straight to the service.
            Invoke(() =>
            {
                Channel.DeleteBudget(budgetId);
            });
        }

        public BudgetModel ReadBudget(long budgetId)
        {
            return Invoke(() => Channel.ReadBudget(budgetId));
        }

        public IEnumerable<BudgetModel> ReadBudgets()
        {
            return Invoke(() => Channel.ReadBudgets());
        }

        #endregion

        #region BudgetFormModel

        public IEnumerable<BudgetFormModel> ReadForms(long budgetId, bool isTemplate = false)
        {
            // Zero and negative IDs are rejected; isTemplate defaults to false when the caller
            // leaves it out.
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }

            return Invoke(() => Channel.ReadForms(budgetId, isTemplate));
        }

        public BudgetFormModel ReadForm(long formId)
        {
            if (formId <= 0) { throw new ArgumentOutOfRangeException("The specified form ID is invalid."); }

            return Invoke(() => Channel.ReadForm(formId));
        }

        public BudgetFormModel AddForm(long budgetId, BudgetFormModel form, long? nodeId = null)
        {
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }
            if (form == null) { throw new ArgumentNullException("form"); }
            // A new form must not carry a positive ID, so only forms with an Id of zero or below
            // get past this point.
            if (form.Id > 0) { throw new ArgumentException("Forms are assigned an ID when saved in the database."); }
            // nodeId is nullable, and a lifted comparison with null is false, so a null nodeId
            // passes and is sent as null. A nodeId of 0 or -5 throws, and 3 passes.
            if (nodeId <= 0) { throw new ArgumentOutOfRangeException("The specified node ID is invalid."); }

            return Invoke(() => Channel.AddForm(budgetId, form, nodeId));
        }

        public void UpdateForm(BudgetFormModel form, long? nodeId = -1)
        {
            if (form == null) { throw new ArgumentNullException("form"); }
            // Only an Id of exactly -1 is rejected here; every other value, including zero, goes
            // on to the service.
            if (form.Id == -1) { throw new ArgumentException("Forms without an ID cannot be updated."); }
            // The default of -1 is allowed, as are null and any positive value. Zero and anything
            // below -1 throw: 0 and -2 are rejected, while -1, null and 7 pass.
            if (nodeId == 0 || nodeId < -1) { throw new ArgumentOutOfRangeException("The specified node ID is invalid."); }

            Invoke(() =>
            {
                Channel.UpdateForm(form, nodeId);
            });
        }

        /// <summary>
        /// params lets callers list IDs directly or pass an array. No check is made, so an empty
        /// array is forwarded as it is.
        /// </summary>
        public void DeleteForms(params long[] budgetFormIds)
        {
            Invoke(() =>
            {
                Channel.DeleteForms(budgetFormIds);
            });
        }

        #endregion

        #region Budget Management

        public void UpdateBudget(BudgetModel budget)
        {
            if (budget == null) { throw new ArgumentNullException("budget"); }
            // The null check must come first, because reading budget.Id on a null budget would
            // throw NullReferenceException instead of the intended exception.
            if (budget.Id <= 0) { throw new ArgumentException("A budget must have an assigned ID before it can be updated."); }

            Invoke(() =>
            {
                Channel.UpdateBudget(budget);
            });
        }

        /// <summary>
        /// Changes the owner of the specified budget to user specified by the specified new owner user ID.
        /// </summary>
        /// <param name="budgetId">The ID of the budget to be updated.</param>
        /// <param name="newOwnerId">The ID of the new owner.</param>
        public void ChangeBudgetOwner(long budgetId, long newOwnerId)
        {
            // Both IDs must be positive. Whether the new owner already owns the budget is not
            // checked here.
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }
            if (newOwnerId <= 0) { throw new ArgumentOutOfRangeException("The specified new owner ID is invalid."); }

            Invoke(() =>
            {
                Channel.ChangeBudgetOwner(budgetId, newOwnerId);
            });
        }

        #endregion

        #region Budget Data Source

        /// <summary>
        /// Get all available dimensions in the current installation.
        /// </summary>
        /// <returns>Collection of available dimensions.</returns>
        public List<DimensionModel> ReadDimensions(long dataSourceId, string company)
        {
            if (dataSourceId <= 0) { throw new ArgumentOutOfRangeException("The specified dataSource ID is invalid."); }
            // IsNullOrWhiteSpace rejects null, empty and whitespace-only company names, all
            // reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(company)) { throw new ArgumentNullException("company"); }

            return Invoke(() => Channel.ReadDimensions(dataSourceId, company));
        }

        public DimensionValueModel[] ReadDimensionValues(long dimensionId)
        {
            if (dimensionId <= 0) { throw new ArgumentOutOfRangeException("The specified dimension ID is invalid."); }

            // The dimension ID must be positive; the returned array is whatever the service sends
            // back.
            return Invoke(() => Channel.ReadDimensionValues(dimensionId));
        }
        #endregion

        #region Budget Assignment

        public void SubmitAssignment(long assignmentId, string submissionMessage = default(string))
        {
            // Neither argument is checked. submissionMessage defaults to null when omitted.
            Invoke(() => Channel.SubmitAssignment(assignmentId, submissionMessage));
        }

        /// <summary>
        /// Code that still calls this gets a compiler warning pointing to SaveAssignmentEntries,
        /// which sends a whole array of entries at once.
        /// </summary>
        [Obsolete("Use SaveAssignmentEntries instead.")]
        public bool StageAssignmentEntry(StagedEntry stagedEntry)
        {
            if (stagedEntry == null) { throw new ArgumentNullException("stagedEntry"); }
            return Invoke(() => Channel.StageAssignmentEntry(stagedEntry));
        }

        public void SaveAssignmentEntries(long assignmentId, StagedEntry[] entries)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }
            // A null array throws, but an empty array passes, as do null elements inside it, since
            // the entries themselves are not inspected.
            if (entries == null) { throw new ArgumentNullException("entries"); }
            Invoke(() => Channel.SaveAssignmentEntries(assignmentId, entries));
        }

        public StagedEntry[] LoadAssignmentBudgetEntries(long assignmentId)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }

            return Invoke(() => Channel.LoadAssignmentBudgetEntries(assignmentId));
        }

        public decimal[] LoadAssignmentBudgetEntrySums(long assignmentId, long[] periodIds)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }
            // Any non-positive period ID rejects the whole call: {3, 0, 7} throws because of the
            // 0. An empty array passes. A null array makes Enumerable.Where throw
            // ArgumentNullException before the count is taken.
            if (periodIds.Where(p => p <= 0).Count() > 0) { throw new ArgumentOutOfRangeException("One of the specified budget period IDs is invalid."); }

            return Invoke(() => Channel.LoadAssignmentBudgetEntrySums(assignmentId, periodIds));
        }

        public long SaveBudgetAssignment(BudgetFormAssignmentModel assignment, string message = default(string))
        {
            if (assignment == null) { throw new ArgumentNullException("assignment"); }
            // The assignment must already have a positive Id before it is saved.
            if (assignment.Id <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }
            if (assignment.FormId <= 0) { throw new ArgumentOutOfRangeException("The specified budget form ID is invalid."); }
            // -1 is accepted as a sentinel for the approver, alongside positive IDs: -1 and 12
            // pass, while 0 and -2 throw. The contributor check on the next line follows the same
            // rule.
            if (assignment.ApproverId <= 0 && assignment.ApproverId != -1) { throw new ArgumentOutOfRangeException("The specified approver ID is invalid."); }
            if (assignment.ContributorId <= 0 && assignment.ContributorId != -1) { throw new ArgumentOutOfRangeException("The specified contributor ID is invalid."); }

            return Invoke(() => Channel.SaveBudgetAssignment(assignment, message));
        }

        public void UploadBudgetFormAssignmentFile(BudgetFormAssignmentFileModel assignmentFileModel)
        {
            // Only null is checked; the file model's contents are sent as they are.
            if (assignmentFileModel == null) { throw new ArgumentNullException("assignmentFileModel"); }

            Invoke(() => Channel.UploadBudgetFormAssignmentFile(assignmentFileModel));
        }

        public BudgetFormAssignmentModel ReadBudgetAssignment(long budgetAssignmentId, bool loadFormDimensions = false)
        {
            if (budgetAssignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }

            // loadFormDimensions defaults to false and is forwarded unchanged.
            return Invoke(() => Channel.ReadBudgetAssignment(budgetAssignmentId, loadFormDimensions));
        }

        public BudgetFormAssignmentModel[] ReadBudgetFormAssignments(long budgetId)
        {
            // budgetId is not validated here, unlike most other budget-ID methods in this class.
            return Invoke(() => Channel.ReadBudgetFormAssignments(budgetId));
        }

        public void DeleteAssignmentFile(long fileId, long assignmentId)
        {
            if (fileId <= 0) { throw new ArgumentOutOfRangeException("The specified assignment file ID is invalid."); }
            // Both IDs must be positive; fileId is checked first, so if both are bad the message
            // names the file.
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified assignment ID is invalid."); }

            Invoke(() =>
            {
                Channel.DeleteAssignmentFile(fileId, assignmentId);
            });
        }

        public FileData DownloadAssignmentFileData(long id)
        {
            // The file ID must be positive before any download is attempted.
            if (id <= 0) { throw new ArgumentOutOfRangeException("The specified assignment file ID is invalid."); }

            return Invoke(() => Channel.DownloadAssignmentFileData(id));
        }

        public BudgetQueryResult ExecuteQuery(BudgetQueryInfo queryInfo)
        {
            // Only null is checked; the query's contents are left for the service to validate.
            if (queryInfo == null) { throw new ArgumentNullException("queryInfo"); }

            return Invoke(() => Channel.ExecuteQuery(queryInfo));
        }

        #endregion

        #region Budget Users

        public void AddUser(long budgetId, long userId)
        {
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }
            // The string passed here becomes the exception's parameter name, not a descriptive
            // message as in the neighbouring checks.
            if (userId <= 0) { throw new ArgumentOutOfRangeException("userId"); }

            Invoke(() => Channel.AddUser(budgetId, userId));
        }

        public void DeleteUser(long budgetId, long userId, long assigneeId)
        {
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }
            if (userId <= 0) { throw new ArgumentOutOfRangeException("The specified user ID is invalid."); }
            // assigneeId may be -1 as well as any positive ID: -1 and 4 pass, while 0 and -3
            // throw.
            if (assigneeId <= 0 && assigneeId != -1) { throw new ArgumentOutOfRangeException("assigneeId"); }

            Invoke(() => Channel.DeleteUser(budgetId, userId, assigneeId));
        }

        public Identity[] ReadUsers(long budgetId, bool includeOwner = false)
        {
            // includeOwner defaults to false when omitted.
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("budgetId"); }

            return Invoke(() => Channel.ReadUsers(budgetId, includeOwner));
        }

        #endregion

        #region Structure Management

        /// <summary>
        /// Adds a new node to the budget structure.
        /// </summary>
        /// <param name="node">New budget structure node.</param>
        public BudgetStructureNodeModel AddBudgetStructureNode(BudgetStructureNodeModel node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }
            // Only null is checked; the node's fields are sent unvalidated.
            return Invoke(() => Channel.AddBudgetStructureNode(node));
        }

        /// <summary>
        /// Deletes a node and all of its children from the budget structure with the specified node ID.
        /// </summary>
        /// <param name="budgetId">The ID of the budget that holds the node.</param>
        /// <param name="nodeId">The ID of the budget structure node.</param>
        public void DeleteBudgetStructureNode(long budgetId, long nodeId)
        {
            // Neither ID is checked before the call.
            Invoke(() => Channel.DeleteBudgetStructureNode(budgetId, nodeId));
        }

        /// <summary>
        /// Updates an existing budget in the budget structure.
        /// </summary>
        /// <param name="node">The budget structure node containing the details to update.</param>
        /// <param name="orderNumbers">order numbers</param>
        public void UpdateBudgetStructureNode(BudgetStructureNodeModel node, BudgetStructureNodeOrderNumberModel[] orderNumbers = null)
        {
            if (node == null) { throw new ArgumentNullException("node"); }

            // orderNumbers may be null, which is also its default, and is forwarded unchanged.
            Invoke(() => Channel.UpdateBudgetStructureNode(node, orderNumbers));
        }

        #endregion

        #region Upload/Download budget form

        /// <summary>
        /// Upload modified excel form to the database.
        /// </summary>
        /// <param name="assignmentId">ID if budget form assignment which excel file content should consume.</param>
        /// <param name="entries">Excel contributors input.</param>
        /// <param name="excelFormModel">excelFormModel</param>
        public void UploadExcelFormAssignment(long assignmentId, IEnumerable<StagedEntry> entries, BudgetFormAssignmentFileModel excelFormModel)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }
            if (entries == null) { throw new ArgumentNullException("entries"); }
            // All three arguments are checked, in order, before any upload; entries may be empty
            // but not null.
            if (excelFormModel == null) { throw new ArgumentNullException("excelFormModel"); }

            Invoke(() => Channel.UploadExcelFormAssignment(assignmentId, entries, excelFormModel));
        }

        /// <summary>
        /// Uploads form assignment excel file to DB.
        /// </summary>
        /// <param name="assignmentId">assignmentId</param>
        /// <param name="excelFormModel">excelFormModel</param>
        public void UploadExcelForm(long assignmentId, BudgetFormAssignmentFileModel excelFormModel)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }
            if (excelFormModel == null) { throw new ArgumentNullException("excelFormModel"); }

            // Unlike UploadExcelFormAssignment, this overload takes no entries, only the file
            // model.
            Invoke(() => Channel.UploadExcelForm(assignmentId, excelFormModel));
        }

        /// <summary>
        /// Download file data of budget form assignment.
        /// </summary>
        /// <param name="assignmentId">Budget form assignment ID.</param>
        /// <param name="captions">captions</param>
        /// <returns>File data.</returns>
        public FileData DownloadExcelFormAssignment(long assignmentId, CaptionDictionary<BudgetFormCaptionKey> captions)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }
            // captions must not be null and is sent with the request.
            if (captions == null) { throw new ArgumentNullException("captions"); }
            
               return Invoke(() => Channel.DownloadExcelFormAssignment(assignmentId, captions));
        }

        public void SetEntryType(long assignmentId, EntryType entryType)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }

            // entryType is an enum and is not range-checked, so any value of it is forwarded.
            Invoke(() => Channel.SetEntryType(assignmentId, entryType));
        }

        #endregion

        #region Comments

        public BudgetCommentModel[] ReadComments(long assignmentId, DateTime upToDate)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }

            // upToDate is not validated; any DateTime is sent to the service.
            return Invoke(() => Channel.ReadComments(assignmentId, upToDate));
        }

        public BudgetCommentModel AddComment(long assignmentId, string message)
        {
            if (assignmentId <= 0) { throw new ArgumentOutOfRangeException("The specified budget assignment ID is invalid."); }
            // A null message throws, but an empty string passes.
            if (message == null) { throw new ArgumentNullException("message"); }

            return Invoke(() => Channel.AddComment(assignmentId, message));
        }

        #endregion

        #region Budget scheduled notification

        public IEnumerable<BudgetScheduledNotificationModel> ReadBudgetScheduledNotifications(long budgetId)
        {
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }

            return Invoke(() => Channel.ReadBudgetScheduledNotifications(budgetId));
        }

        public void SaveBudgetScheduledNotifications(IEnumerable<BudgetScheduledNotificationModel> notificationModels)
        {
            // A null sequence throws; an empty one is forwarded and the elements are not
            // inspected.
            if (notificationModels == null) { throw new ArgumentNullException("notificationModels"); }

            Invoke(() => Channel.SaveBudgetScheduledNotifications(notificationModels));
        }

        public void DeleteBudgetScheduledNotification(long budgetScheduledNotificationId)
        {
            if (budgetScheduledNotificationId <= 0) { throw new ArgumentOutOfRangeException("The specified budget scheduled notification ID is invalid."); }

            Invoke(() => Channel.DeleteBudgetScheduledNotification(budgetScheduledNotificationId)); 
        }

        public void ToggleBudgetScheduledNotifications(long budgetId, bool enable)
        {
            // Although the message names a notification ID, the value checked and sent is the
            // budget ID.
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget scheduled notification ID is invalid."); }
            Invoke(() => Channel.ToggleBudgetScheduledNotifications(budgetId, enable));
        }

        #endregion

        /// <summary>
        /// Sync given budget dimensions - remove deleted ones and in case copy finished set as Created.
        /// </summary>
        /// <param name="budgetId">ID of budget.</param>
        public void SyncDimensions(long budgetId)
        {
            // The budget ID must be positive before dimensions are synced.
            if (budgetId <= 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }

            Invoke(() => Channel.SyncDimensions(budgetId));
        }

        public bool CheckBudgetNameUnique(long budgetId, string budgetName)
        {
            // Only negative IDs throw, so a budgetId of zero is accepted here. The name must
            // contain at least one non-whitespace character.
            if (budgetId < 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }
            if (string.IsNullOrWhiteSpace(budgetName)) { throw new ArgumentNullException("budgetName"); }

            return Invoke(() => Channel.CheckBudgetNameUnique(budgetId, budgetName));
        }

        /// <summary>
        /// Starts multi-upload batch process to save locked entries.
        /// </summary>
        /// <param name="assignmentId">Assignment Id</param>
        public void StartAssignmentEntryBatch(long assignmentId)
        {
            // As in CheckBudgetNameUnique, zero passes; only negative IDs are rejected.
            if (assignmentId < 0) { throw new ArgumentOutOfRangeException("The specified assignment ID is invalid."); }
            Invoke(() => Channel.StartAssignmentEntryBatch(assignmentId));
        }

        /// <summary>
        /// Ends multi-upload batch process to save locked entries.
        /// </summary>
        /// <param name="assignmentId">Assignment Id</param>
        public void EndAssignmentEntryBatch(long assignmentId)
        {
            // Same rule as StartAssignmentEntryBatch: only negative IDs throw, and zero is
            // accepted.
            if (assignmentId < 0) { throw new ArgumentOutOfRangeException("The specified budget ID is invalid."); }
            Invoke(() => Channel.EndAssignmentEntryBatch(assignmentId));
        }

        #endregion
    }
}
