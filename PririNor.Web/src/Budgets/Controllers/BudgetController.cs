/*
 * Serves the budgeting pages and the JSON endpoints behind them by forwarding each request to a
 * budget, data-source or report service client. Every action follows one pattern: get a client
 * through a Try helper, use it inside a using block, map view models to service models or back,
 * and return JSON, a partial view or a bare 200 status. When no client can be obtained, the JSON
 * actions return the generic ActionError message, the grid and overview-tree actions return an
 * empty result, and the file downloads return 404. Form saves go through FormHasError first. Apart
 * from its constants, the class keeps no state between calls; the current user and the client
 * timezone offset come from SessionWrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Mvc;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Areas.Budgets.Helpers;
using PririNor.Web.Areas.Budgets.Models;
using PririNor.Web.Controllers;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using GartaDex.Resources;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;

namespace PririNor.Web.Areas.Budgets.Controllers
{
    [BudgetingAuthorize]
    [SessionExpired]
    [Obfuscation(Exclude = true)]
    public class BudgetController : NimbusControllerBase
    {
        #region Fields

        /// <summary>
        /// These view names are used in two ways: as the partial view to render, and as the tab key
        /// passed to BudgetDetailsPageViewModel so the details page knows which section to open.
        /// </summary>
        public const string OverviewView = "Overview";
        public const string UsersView = "Users";
        public const string WorkflowView = "Workflow";
        public const string DetailsView = "Details";
        public const string BudgetsView = "Budgets";

        /// <summary>
        /// Upper bound on the number of rows a budget form may expand to; FormHasError compares the
        /// product of selected accounts and column values against this limit.
        /// </summary>
        private const int BudgetFormRowsLimit = 20000;
        private const string BudgetArea = "Budget";

        #endregion
        #region Public

        /// <summary>Gets list of all budgets</summary>
        public ActionResult Budgets()
        {
            return View(BudgetsView);
        }

        /// <summary>
        /// Chooses the initial tab. An explicit view is used through its enum name. Otherwise the
        /// budget owner lands on Overview and anyone else on Workflow. For example, a contributor
        /// opening a budget with no view parameter gets the Workflow tab.
        /// </summary>
        public ActionResult Details(long id, BudgetDetailsPartialView? view)
        {
            BudgetViewModel budget = null;
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    budget = new BudgetViewModel(client.ReadBudget(id));

            var detailsView = view.HasValue ? view.ToString() : budget.CurrentUserIsOwner ? OverviewView : WorkflowView;
            return View(DetailsView, new BudgetDetailsPageViewModel(budget, detailsView));
        }

        /// <summary>
        /// Overview and Users share the same shape: they read the budget afresh and render a
        /// partial with a page model tagged with the matching tab name, so each tab can be reloaded
        /// on its own.
        /// </summary>
        public ActionResult Overview(long id)
        {
            BudgetDetailsPageViewModel model = null;
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    model = new BudgetDetailsPageViewModel(new BudgetViewModel(client.ReadBudget(id)), OverviewView);

            return PartialView(@"_Overview", model);
        }

        public ActionResult Users(long id)
        {
            BudgetDetailsPageViewModel model = null;
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    model = new BudgetDetailsPageViewModel(new BudgetViewModel(client.ReadBudget(id)), UsersView);

            return PartialView(@"_Users", model);
        }

        public ActionResult FormEdit(BudgetType budgetType)
        {
            return PartialView(budgetType);
        }

        public ActionResult FormInput()
        {
            return PartialView();
        }

        /// <summary>
        /// Builds the assignment editor. Approver and contributor drop-downs are filled from the
        /// budget's users, sorted by full name and preceded by a synthetic Unassigned entry.
        /// </summary>
        public ActionResult FormAssign(long assignmentId)
        {
            BudgetFormAssignmentViewModel model = null;
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    model = new BudgetFormAssignmentViewModel(
                        client.ReadBudgetAssignment(assignmentId, false));
                    // Read users available for 'Email To' control
                    var budgetUsers = client.ReadUsers(model.BudgetId, true)
                        .Select(i => new IdentityViewModel(i))
                        .OrderBy(i => i.FullName);
                    // The Id of -1 marks the Unassigned choice. Because it is placed first, it
                    // stays at the top of both lists whatever the names sort to.
                    var userCollection = new[] { new IdentityViewModel {Id = -1, FullName = StringResources.UnassignedCaption} }.Union(budgetUsers);
                    model.Approvers.AddRange(userCollection);
                    model.Contributors.AddRange(userCollection);
                }

            return PartialView(model);
        }

        /// <summary>
        /// The email-configured flag is put in ViewBag so the workflow partial can tell whether
        /// notification mail can actually be sent.
        /// </summary>
        public ActionResult Workflow(long id)
        {
            BudgetDetailsPageViewModel model = null;
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    model = new BudgetDetailsPageViewModel(new BudgetViewModel(client.ReadBudget(id)), WorkflowView);
                    ViewBag.IsEmailConfigured = EmailSettingsConfigured();
                }

            return PartialView(@"_Workflow", model);
        }

        #region Budget Actions

        /// <summary>
        /// Rebuilds a service BudgetModel from the posted view model: periods, an optional GL
        /// account dimension and the dimensions are each converted with ToModel. It returns
        /// whatever the service's AddBudget returns, serialized as JSON.
        /// </summary>
        [HttpPost]
        public ActionResult AddBudget(BudgetViewModel budget)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    var budgetModel = new BudgetModel(
                        budget.Name,
                        budget.Description,
                        budget.DataSource.ToModel(),
                        budget.Company,
                        budget.CreatedDate);
                    budget.Periods.ForEach(p => budgetModel.Periods.Add(p.ToModel()));
                    // The GL account dimension is optional. When it is null, the model keeps its
                    // own default rather than receiving a converted value.
                    if (budget.GLAccountDimension != null)
                        budgetModel.GLAccountDimension = budget.GLAccountDimension.ToModel();
                    budget.Dimensions.ForEach(d => budgetModel.Dimensions.Add(d.ToModel()));

                    return Json(client.AddBudget(budgetModel));
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Mirrors AddBudget, but also passes the source budget Id to the model constructor. The
        /// workItemDetails map is forwarded unchanged, so the caller decides per detail what the
        /// service copies.
        /// </summary>
        [HttpPost]
        public ActionResult CopyBudget(BudgetViewModel budget, Dictionary<WorkItemDetail, bool> workItemDetails)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    var budgetModel = new BudgetModel(
                        budget.Id,
                        budget.Name,
                        budget.Description,
                        budget.DataSource.ToModel(),
                        budget.Company,
                        budget.CreatedDate);
                    budget.Periods.ForEach(p => budgetModel.Periods.Add(p.ToModel()));
                    if (budget.GLAccountDimension != null)
                        budgetModel.GLAccountDimension = budget.GLAccountDimension.ToModel();
                    budget.Dimensions.ForEach(d => budgetModel.Dimensions.Add(d.ToModel()));

                    return Json(client.CopyBudget(budgetModel, workItemDetails));
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadBudget(long id)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // A null budget from the service falls through to the generic error instead of
                    // serializing an empty view model.
                    BudgetModel model;
                    // Obtain the JSON result
                    if ((model = client.ReadBudget(id)) != null)
                        return Json(new BudgetViewModel(model));
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadBudgets(string search = null)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // The search is case-insensitive because both sides are upper-cased. A null
                    // search returns every budget, and an empty string does too, since any name
                    // contains the empty string. For example, "cap" matches "Capital 2024".
                    var allBudgets = client.ReadBudgets()
                        .Where(b => search == null || b.Name.ToUpper().Contains(search.ToUpper()))
                        .Select(b => new BudgetViewModel(b));
                    return Json(allBudgets);
                }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadBudgetableDataSources(bool asAdmin)
        {
            DataSourceServiceClient client;
            if (TryGetDataSourceServiceClient(out client))
                using (client)
                {
                    // Admins get data sources with their user lists; these are kept only if shared
                    // and if the current user is among the user ids, then projected to id, name,
                    // type and user ids. Other callers get every shared data source as the service
                    // returns it.
                    if (asAdmin)
                    {
                        return Json(client.ReadDataSourcesAsAdmin()
                            .Where(ds => ds.Key.IsShared && ds.Value.UserIds.Contains(SessionWrapper.CurrentUser.Id))
                            .Select(ds => new { ds.Key.Id, ds.Key.Name, ds.Key.Type, ds.Value.UserIds }).ToArray());
                    }
                    return Json(client.ReadDataSources().Where(ds => ds.IsShared).ToArray());
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadCompanies(long dataSourceId)
        {
            DataSourceServiceClient client;
            if (TryGetDataSourceServiceClient(out client))
                using (client)
                    return Json(client.ReadCompanies(dataSourceId).Item1);
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult Delete(long id)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.DeleteBudget(id);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #endregion
        #region Form Actions

        [HttpPost]
        public ActionResult AddForm(long budgetId, BudgetFormViewModel form)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    ActionResult errorResult;
                    if (FormHasError(form, out errorResult))
                        return errorResult;
                    var model = client.AddForm(budgetId, form.ToModel(), form.NodeId);
                    return Json(new BudgetFormViewModel(model));
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadForm(long formId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    return Json(new BudgetFormViewModel(client.ReadForm(formId)));
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadTemplates(long budgetId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    return Json(client
                        .ReadForms(budgetId, true)
                        .Select(f => new BudgetFormViewModel(f))
                        .OrderByNatural(f => f.Name));
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult DeleteForms(long[] ids)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.DeleteForms(ids);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #endregion

        /// <summary>
        /// Read-modify-write: the whole budget is loaded so that only Name and Description change
        /// before UpdateBudget saves it back.
        /// </summary>
        [HttpPost]
        public ActionResult Update(long id, string name, string description)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    var budgetModel = client.ReadBudget(id);
                    budgetModel.Name = name;
                    budgetModel.Description = description;
                    client.UpdateBudget(budgetModel);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// This GET endpoint needs AllowGet to return JSON. It lists only identities of user type
        /// that are either admins or hold the EditBudgets web permission, which is the pool of
        /// possible owners offered to ChangeBudgetOwner.
        /// </summary>
        [HttpGet]
        public ActionResult ReadBudgetOwners()
        {
            DataSourceServiceClient dataSourceClient;
            if (TryGetDataSourceServiceClient(out dataSourceClient))
            {
                var result = dataSourceClient.ReadIdentities()
                    .Where(u => u.Type == IdentityType.User 
                        && (u.SecurityLevel == SecurityLevel.Admin || u.HasWebPermission(PermissionType.EditBudgets)));
                return Json(result, JsonRequestBehavior.AllowGet);
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ChangeBudgetOwner(long budgetId, long newOwnerId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.ChangeBudgetOwner(budgetId, newOwnerId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult ReadDimensions(long dataSourceId, string company)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    return Json(client.ReadDimensions(dataSourceId, company)
                        .Select(d => new DimensionViewModel(d)));
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadDimensionValues(long dimensionId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    return Json(client.ReadDimensionValues(dimensionId));
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadBudgetableDimensionValues(long dimensionId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // Only leaf values without a totaling expression are returned, flattened from
                    // the hierarchy by GetBudgetableDimensionValues. The length cap is raised to
                    // int.MaxValue so that a large dimension does not fail JSON serialization at
                    // the serializer's default limit.
                    var result = Json(GetBudgetableDimensionValues(client.ReadDimensionValues(dimensionId)).ToArray());
                    result.MaxJsonLength = int.MaxValue;
                    return result;
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Runs the same FormHasError check as AddForm before anything is sent to the service, so
        /// an invalid form never reaches UpdateForm.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateForm(BudgetFormViewModel form)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    ActionResult errorResult;
                    if (FormHasError(form, out errorResult))
                        return errorResult;

                    client.UpdateForm(form.ToModel(), -1);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult MoveWorkItem(long assignmentId, long? nodeId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // A null nodeId is accepted and saved as is on the assignment.
                    var model = client.ReadBudgetAssignment(assignmentId, true);
                    model.NodeId = nodeId;
                    client.SaveBudgetAssignment(model);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult LoadAssignmentBudgetEntries(long assignmentId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    return Json(client.LoadAssignmentBudgetEntries(assignmentId).Select(b => new StagedEntryViewModel(b)));
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SubmitAssignment(long assignmentId, string message)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.SubmitAssignment(assignmentId, message);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadAssignment(long assignmentId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    return Json(new BudgetFormAssignmentViewModel(client.ReadBudgetAssignment(assignmentId, true)));
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Forwards to the service's SubmitAssignment with the message, the same call that
        /// SubmitAssignment makes.
        /// </summary>
        [HttpPost]
        public ActionResult ApproveAssignment(long assignmentId, string message)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.SubmitAssignment(assignmentId, message);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SendBackAssignment(long assignmentId, string message)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // Sending back always reopens the assignment: the status is set to Open, and
                    // the message travels with the save.
                    var model = client.ReadBudgetAssignment(assignmentId, false);
                    model.Status = BudgetAssignmentStatus.Open;
                    client.SaveBudgetAssignment(model, message);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SendBackAssignmentApproval(long assignmentId, string message)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    var model = client.ReadBudgetAssignment(assignmentId, false);
                    // The assignment goes back to Submitted only when owner approval is required
                    // and the approver is a different person from the contributor; otherwise it
                    // returns to Open. For example, with approver 5 and contributor 5 the status
                    // becomes Open, and with approver 5 and contributor 7 under
                    // OwnerApprovalUploadOwner it becomes Submitted.
                    bool approvalRequired = model.CompletionType == CompletionType.OwnerApprovalUploadOwner;
                    bool contributorAndApprover = model.ApproverId == model.ContributorId;
                    model.Status = approvalRequired && !contributorAndApprover ?
                        BudgetAssignmentStatus.Submitted : BudgetAssignmentStatus.Open;
                    client.SaveBudgetAssignment(model, message);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SaveAssignmentEntries(long assignmentId, StagedEntryViewModel[] entries)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // Every posted entry is converted with ToModel and the array is handed to the
                    // service in one call.
                    client.SaveAssignmentEntries(assignmentId, entries
                        .Select(e => e.ToModel()).ToArray());
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SaveFormAssignment(
            BudgetFormAssignmentViewModel formAssignment, NotificationEvent notification = NotificationEvent.None)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // set status to Scheduled in case of SchedulingChanged notification & Draft status
                    if (notification == NotificationEvent.SchedulingChanged &&
                        formAssignment.Status == BudgetAssignmentStatus.Draft)
                        formAssignment.Status = BudgetAssignmentStatus.NotStarted;
                    // The client timezone offset from the session is passed to ToModel so that
                    // dates entered in the browser are converted against the user's offset.
                    return Json(client.SaveBudgetAssignment(
                        formAssignment.ToModel(SessionWrapper.ClientTimezoneOffset)));
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        public ActionResult DownloadAssignmentFile(long id)
        {
            BudgetServiceClient serviceClient;
            if (TryGetBudgetServiceClient(out serviceClient))
                using (serviceClient)
                {
                    var result = serviceClient.DownloadAssignmentFileData(id);
                    // A missing result or a result without bytes gives a 404, the same response as
                    // when no client can be obtained.
                    if (result?.Bytes != null)
                        return GetWorkbookContentResult(result.Name, result.Bytes);
                }

            return HttpNotFound();
        }

        [HttpPost]
        public ActionResult DeleteAssignmentFile(long fileId, long assignmentId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.DeleteAssignmentFile(fileId, assignmentId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #region Permissions

        /// <summary>
        /// One AddUser call is made per posted identity, all using the same budget id.
        /// </summary>
        [HttpPost]
        public ActionResult AddUsers(long budgetId, IdentityViewModel[] users)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
            {
                users.ForEach(u => client.AddUser(budgetId, u.Id));
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult DeleteUsers(long budgetId, IdentityViewModel[] users, long assigneeId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
            {
                // Each removed user is handled by its own DeleteUser call, and every one passes
                // the same assigneeId.
                users.ForEach(u => client.DeleteUser(budgetId, u.Id, assigneeId));
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadUsers(long budgetId)
        {
            var result = Enumerable.Empty<IdentityViewModel>();
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // Convert list of Users to list of UserViewModel
                    result = client.ReadUsers(budgetId, false)
                        .Select(i => new IdentityViewModel(i));
                    return Json(result);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #endregion

        [HttpPost]
        public ActionResult AddSection(string name, long budgetId, long? parentId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // An id of 0 is sent for a new node; the service's returned node is serialized
                    // back to the caller.
                    var model = client.AddBudgetStructureNode(
                        new BudgetStructureNodeModel(0, name, budgetId, parentId, null, null));
                    return Json(model);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult UpdateSection(
            long id, string name, long budgetId, long? parentId, BudgetStructureNodeOrderNumberViewModel[] orderNumbers)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    var model = new BudgetStructureNodeModel(id, name, budgetId, parentId, null, null);
                    // Order numbers are optional. When none are posted, null is passed through
                    // rather than an empty array.
                    var numbers = orderNumbers != null
                        ? orderNumbers.Select(n => new BudgetStructureNodeOrderNumberModel
                        {
                            Id = n.Id,
                            OrderNumber = n.OrderNumber
                        }).ToArray()
                        : null;
                    client.UpdateBudgetStructureNode(model, numbers);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult DeleteSection(long budgetId, long nodeId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.DeleteBudgetStructureNode(budgetId, nodeId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReadBudgetStructure(long budgetId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // Builds a tree whose root is a synthetic node with a null id and the budget's
                    // name, holding the budget's structure nodes as children. Every form
                    // assignment of the budget is passed along so the view model can attach them
                    // to their nodes.
                    var budget = client.ReadBudget(budgetId);
                    // Create root node.
                    var rootNode = new BudgetStructureNodeModel(null, budget.Name, budget.Id, null, null, null);
                    rootNode.ChildNodes.AddRange(budget.BudgetStructureNodes);
                    var assignments =
                        client.ReadBudgetFormAssignments(budget.Id)
                            .Select(a => new BudgetFormAssignmentViewModel(a))
                            .ToArray();
                    var nodes = new[] { new BudgetStructureNodeViewModel(rootNode, assignments) { Id = null } };
                    return Json(nodes);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        public ActionResult DownloadExcelFormAssignment(long id)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // Localized captions for the generated workbook are passed to the service
                    // keyed by BudgetFormCaptionKey, so the file uses the user's UI language.
                    var captions = new CaptionDictionary<BudgetFormCaptionKey>
                    {
                        {BudgetFormCaptionKey.DataEntry, StringResources.DataEntryCaption},
                        {BudgetFormCaptionKey.Account, StringResources.AccountCaption},
                        {BudgetFormCaptionKey.Total, StringResources.TotalsRowLabel},
                        {BudgetFormCaptionKey.BudgetTotal, StringResources.BudgetTotalCaption},
                        {BudgetFormCaptionKey.Segment, StringResources.SegmentCaption},
                        {BudgetFormCaptionKey.WorkItemPath, StringResources.WorkItemPathCaption},
                        {
                            BudgetFormCaptionKey.BudgetAllocation,
                            StringResources.BudgetAllocationCaption
                        },
                        {
                            BudgetFormCaptionKey.RemainingBudgetAllocation,
                            StringResources.RemainingBudgetAllocationCaption
                        }
                    };
                    var result = client.DownloadExcelFormAssignment(id, captions);
                    if (result?.Bytes != null)
                        return GetWorkbookContentResult(result.Name, result.Bytes);
                }
            return HttpNotFound();
        }

        [HttpPost]
        public ActionResult SetEntryType(long assignmentId, EntryType entryType)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.SetEntryType(assignmentId, entryType);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// The node list starts empty, so a missing client yields an empty tree rather than an
        /// error. BudgetOverview.Populate fills the list, and the Kendo tree result links nodes
        /// through their Id and ParentId.
        /// </summary>
        [HttpPost]
        public JsonResult ReadOverviewNodes([DataSourceRequest] DataSourceRequest request, long budgetId)
        {
            var nodes = new List<BudgetOverviewNodeViewModel>();
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    BudgetOverview.Populate(client, budgetId, nodes);
            var result = nodes.ToTreeDataSourceResult(request, m => m.Id, m => m.ParentId, m => m);
            return Json(result);
        }

        [HttpPost]
        public JsonResult ReadComments(long assignmentId, DateTime upToDate)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    var models = client.ReadComments(assignmentId, upToDate);
                    return Json(models.Select(c => new BudgetCommentViewModel(c)));
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult AddComment(long assignmentId, string message)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.AddComment(assignmentId, message);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// On client failure the forms sequence stays empty, so the grid shows no rows instead of
        /// an error. Rows are sorted naturally by name before paging and filtering through the
        /// Kendo request.
        /// </summary>
        [HttpPost]
        public ActionResult BudgetTemplatesGrid([DataSourceRequest] DataSourceRequest request, long id)
        {
            IEnumerable<BudgetFormModel> forms = Enumerable.Empty<BudgetFormModel>();
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    forms = client.ReadForms(id, true);

            return Json(forms
                .Select(t => new BudgetFormViewModel(t))
                .OrderByNatural(t => t.Name).ToDataSourceResult(request));
        }

        [HttpPost]
        public ActionResult BudgetFormAssignmentsGrid([DataSourceRequest] DataSourceRequest request, long budgetId)
        {
            IEnumerable<BudgetFormAssignmentModel> assignments = Enumerable.Empty<BudgetFormAssignmentModel>();
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    assignments = client.ReadBudgetFormAssignments(budgetId);

            // Same fallback as the templates grid: with no client the grid receives an empty set.
            // Assignments are ordered naturally by name before the Kendo paging is applied.
            return Json(assignments
                .Select(a => new BudgetFormAssignmentViewModel(a))
                .OrderByNatural(t => t.Name).ToDataSourceResult(request));
        }

        [HttpPost]
        public ActionResult BudgetUsersGrid([DataSourceRequest] DataSourceRequest request, long id)
        {
            var users = Enumerable.Empty<IdentityViewModel>();
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    users = client.ReadUsers(id, false)
                        .Select(i => new IdentityViewModel(i))
                        .OrderBy(u => u.FullName);
            return Json(users.ToDataSourceResult(request));
        }

        [HttpPost]
        public ActionResult ReadBudgetScheduledNotifications(long budgetId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    var budgetScheduledNotifications = client.ReadBudgetScheduledNotifications(budgetId)
                        .Select(n => new BudgetScheduledNotificationViewModel(n))
                        .ToList();
                    return Json(budgetScheduledNotifications);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SaveBudgetScheduledNotifications(IEnumerable<BudgetScheduledNotificationViewModel> notificationModels)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    // Only the listed fields are copied into each service model; any other
                    // property on the posted view model is dropped.
                    client.SaveBudgetScheduledNotifications(
                        notificationModels.Select(n => new BudgetScheduledNotificationModel()
                        {
                            Id = n.Id,
                            BudgetId = n.BudgetId,
                            NotificationType = n.NotificationType,
                            NotificationTypeInterval = n.NotificationTypeInterval,
                            Repeat = n.Repeat,
                            RepeatFrequency = n.RepeatFrequency,
                            IsEnabled = n.IsEnabled
                        })
                    );
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult DeleteBudgetScheduledNotification(long budgetScheduledNotificationId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.DeleteBudgetScheduledNotification(budgetScheduledNotificationId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ToggleBudgetScheduledNotifications(long budgetId, bool enable)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.ToggleBudgetScheduledNotifications(budgetId, enable);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SyncDimensions(long budgetId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.SyncDimensions(budgetId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #region Data entry

        [HttpPost]
        public ActionResult CheckBudgetNameUnique(long budgetId, string budgetName)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                    return Json(client.CheckBudgetNameUnique(budgetId, budgetName));
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// StartAssignmentEntryBatch and EndAssignmentEntryBatch each forward a single call to the
        /// service for the given assignment and return 200.
        /// </summary>
        [HttpPost]
        public ActionResult StartAssignmentEntryBatch(long assignmentId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.StartAssignmentEntryBatch(assignmentId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult EndAssignmentEntryBatch(long assignmentId)
        {
            BudgetServiceClient client;
            if (TryGetBudgetServiceClient(out client))
                using (client)
                {
                    client.EndAssignmentEntryBatch(assignmentId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #endregion
        #endregion
        #region Non-Public

        /// <summary>Checks if form is in error state</summary>
        /// <returns><see langword="true"/> if form is in error state; otherwise <see langword="false"/></returns>
        private bool FormHasError(BudgetFormViewModel form, out ActionResult errorResult)
        {
            // Each check that fails sets errorResult, and a later failing check replaces an
            // earlier message, so the last failure decides which message is returned.
            errorResult = null;

            if (form.GLAccounts.Count == 0)
                errorResult = ActionError(StringResources.BudgetSelectAccountsToSaveMessage);

            var formDimensionValueIds = form.DimensionValues.Select(dv => dv.Id);
            // The row count is the product of the number of GL accounts and, for each column, the
            // number of its values that are also selected in the form. With no accounts the first
            // factor is 0, so the product is 0.
            var values = new List<int>() { form.GLAccounts.Count };
            foreach (var column in form.Columns)
            {
                // Counts how many of the column's values are among the form's selected dimension
                // values. A column with none selected stops the loop; the product then covers only
                // the counts gathered so far.
                var count = column.Values.Count(dv => formDimensionValueIds.Contains(dv.Id));
                if (count == 0)
                {
                    errorResult = ActionError(string.Format(StringResources.BudgetSelectValuesToSaveMessage));
                    break;
                }

                values.Add(count);
            }

            // Adds the filter rows plus two report rows, or three when filters exist. For example,
            // 10 accounts and columns with 5 and 4 selected values and one filter give 10*5*4 + 1
            // + 3 = 204 rows, well under the limit.
            var reportRowsCount = form.Filters.Count == 0 ? 2 : 3;
            if (values.Aggregate((a, b) => a * b) + form.Filters.Count + reportRowsCount > BudgetFormRowsLimit)
                errorResult = ActionError(string.Format(StringResources.BudgetTooManyRowsMessage, BudgetFormRowsLimit));

            return errorResult != null;
        }

        /// <summary>
        /// Flattens a dimension hierarchy depth-first. A value with children is never returned
        /// itself; only its descendants are examined. A leaf is kept only if its Totaling is null
        /// or empty. For example, parent A with leaf B and leaf C that has a totaling expression
        /// yields just B.
        /// </summary>
        private IEnumerable<DimensionValueModel> GetBudgetableDimensionValues(
            IEnumerable<DimensionValueModel> dimensionValues)
        {
            var result = new List<DimensionValueModel>();
            foreach (var dv in dimensionValues)
            {
                if (dv.Children.Count == 0)
                {
                    if (string.IsNullOrEmpty(dv.Totaling))
                        result.Add(dv);
                }
                else
                    result.AddRange(GetBudgetableDimensionValues(dv.Children));
            }

            return result;
        }

        /// <summary>
        /// Both the user's email and SMTP must be configured; because of the short-circuit, SMTP is
        /// not queried when the user email check fails. It returns false when no report client can
        /// be obtained.
        /// </summary>
        private bool EmailSettingsConfigured()
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
                using (client)
                    return client.IsUserEmailConfigured() && client.IsSmtpConfigured();

            return false;
        }

        #endregion
    }
}
