/*
 * Exposes budget operations as a single-instance WCF service: creating, copying, renaming and
 * deleting budgets, and editing their forms, structure nodes, users and scheduled reminder
 * notifications. It also moves contributor and approver numbers through form assignments. Each
 * public operation opens its own TelrirexServiceEntities context and builds an
 * AuthorizationManager from the caller's claims principal. Most then load their target by id,
 * raise a typed FaultException when it is missing, and check budget ownership with the EditBudgets
 * permission, budget membership, or assignment participation. Dimensions and their values are read
 * from an external data source classed as NAV or GP, and NAV values are nested by an indentation
 * column. The shared instance keeps only constants, so calls share nothing but the database,
 * settings and the scheduled-event master.
 */
using BelviDor.Database.Entities;
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Services.Budgeting;
using Telrirex.Services.Client;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Web;

namespace Telrirex.Services
{
    [Obfuscation(Exclude = true)]
    [ServiceErrorHandler]
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        Namespace = "http://BelroTia/PrinoRio/Services/2018/9",
        Name = "BudgetService")]
    internal partial class BudgetService : TelrirexServiceBase, IBudgetService
    {
        #region Constants

        /// <summary>
        /// Class name passed to every TraceActivity below, paired with each method's own MethodName
        /// constant.
        /// </summary>
        private const string ClassName = "BudgetService";

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a budget from the model and returns the database id assigned on save. The caller
        /// needs the EditBudgets permission, and the name must be unique ignoring case and must not
        /// be empty. Dimension values are pulled from the budget's data source before the entity is
        /// built, so a data source or company failure aborts the call before anything is written.
        /// </summary>
        public long AddBudget(BudgetModel budget)
        {
            const string MethodName = "AddBudget";

            // The trace scope wraps the whole call and receives the budget name as detail; the
            // same pattern opens every public method.
            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Name: {0}", budget.Name))
            {
                // Each call opens its own context from the configured connection string and
                // disposes it on return, so no entity outlives the call.
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Requires the EditBudgets web permission before any data is read.
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    ValidateBudgetName(budget, entities);
                    // Copies the dimension list so the G/L account dimension can be inserted
                    // without changing the caller's model collection.
                    var dimensions = new List<DimensionModel>(budget.Dimensions);

                    // When no supplied dimension is the main account, the built-in G/L ACCOUNT
                    // dimension goes first; dimensions [Dept, Project] become [G/L ACCOUNT, Dept,
                    // Project].
                    if (!dimensions.Any(d => d.IsMainAccount))
                    {
                        dimensions.Insert(0, GetGLAccountDimension());
                    }

                    // Settings are fetched for the internal target and decrypted before use;
                    // DataSource.Id must have a value, because reading .Value on an empty nullable
                    // throws InvalidOperationException.
                    var settings = authManager.GetDataSourceSettings(
                        AuthorizationManager.DataSourceTarget.Internal,
                        budget.DataSource.Id.Value,
                        GetClientMachineName()).Decrypt();
                    // Fills each model's Values from the data source so the entities built next
                    // carry their values; for settings classed as Excel nothing is loaded.
                    LoadDimensionValues(dimensions, settings, budget.Company);

                    // The entity records the creating user's id and the current UTC time.
                    var budgetEntity = budget.ToEntity(authManager.CurrentUser.Id, DateTime.UtcNow);
                    budgetEntity.Dimensions.AddRange(dimensions.Select(d => d.ToEntity()));

                    // Periods are rebuilt from the models with consecutive indexes from 0 and
                    // generated names for non-custom periods.
                    budgetEntity.Periods.AddRange(GetBudgetPeriods(budget.Periods));

                    entities.BudgetEntities.Add(budgetEntity);
                    entities.SaveChanges();

                    // The id is populated by the SaveChanges call above.
                    return budgetEntity.Id;
                }
            }
        }

        /// <summary>
        /// Creates a new budget from the model that reuses an existing budget's dimensions, users,
        /// structure nodes and forms, and returns the new id. The caller must own the source
        /// budget. workItemDetails must contain a WorkItemDetail.Reminders key, because the indexer
        /// throws KeyNotFoundException for a missing key.
        /// </summary>
        public long CopyBudget(BudgetModel budget, Dictionary<WorkItemDetail, bool> workItemDetails)
        {
            const string MethodName = "CopyBudget";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}", budget.Id))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    // The new name is compared upper-cased against every budget, the source
                    // included, so copying under the same name in any casing is rejected.
                    if (entities.BudgetEntities.Any(b => b.Name.ToUpper() == budget.Name.ToUpper()))
                    {
                        throw new FaultException<BudgetNameConflictFault>(new BudgetNameConflictFault(budget.Name));
                    }

                    var budgetEntity = entities.BudgetEntities.Find(budget.Id);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }


                    AuthorizeBudgetOwner(budgetEntity, authManager);

                    var newBudgetEntity = budget.ToEntity(authManager.CurrentUser.Id, DateTime.UtcNow);

                    // Selects the model dimensions whose Code is not already on the source budget;
                    // only these need values fetched. With source codes {G/L ACCOUNT, Dept} and
                    // model codes {G/L ACCOUNT, Dept, Region}, only Region is loaded. The query is
                    // deferred and is evaluated again at each use, yielding the same model objects
                    // each time.
                    var dimensionsToLoad = budget.Dimensions.Where(d => !budgetEntity.Dimensions.Any(dim => dim.Code == d.Code));
                    // The data source is contacted only when at least one new dimension exists.
                    if (dimensionsToLoad.Count() > 0)
                    {
                        var settings = authManager.GetDataSourceSettings(
                            AuthorizationManager.DataSourceTarget.Internal,
                            budget.DataSource.Id.Value,
                            GetClientMachineName()).Decrypt();

                        LoadDimensionValues(dimensionsToLoad, settings, budget.Company);
                    }

                    // Source dimensions are copied with ToCopy and the newly loaded ones converted
                    // with ToEntity, so the copy holds both sets.
                    newBudgetEntity.Dimensions.AddRange(budgetEntity.Dimensions.Select(d => d.ToCopy()));
                    newBudgetEntity.Dimensions.AddRange(dimensionsToLoad.Select(d => d.ToEntity()));
                    // The same user entities as the source's are linked, so every user of the
                    // source is also a user of the copy.
                    newBudgetEntity.Users.AddRange(budgetEntity.Users);

                    // Structure nodes are copied before the forms, because CopyBudgetForm looks up
                    // each assignment's node among the new budget's BudgetStructureNodes.
                    newBudgetEntity.CopyStructureNodes(budgetEntity.BudgetStructureNodes);
                    newBudgetEntity.Periods.AddRange(GetBudgetPeriods(budget.Periods));

                    // Each form is rebuilt against the new budget; items whose dimension or value
                    // is not found there by id are dropped.
                    newBudgetEntity.BudgetForms.AddRange(
                        budgetEntity.BudgetForms.Select(f => CopyBudgetForm(f, newBudgetEntity, workItemDetails)));

                    // Reminder notifications are copied only when the caller asked for them.
                    if (workItemDetails[WorkItemDetail.Reminders])
                    {
                        // The link is built with the literal strings {2} and {3} in the budget and
                        // assignment id positions rather than real ids.
                        var assignmentUri = GetAssignmentUri("{2}", "{3}");
                        string id, ed, rs, rb;

                        // Two default templates, one per notification type, come back through out
                        // parameters and become the default subjects and bodies below.
                        EmailFactory.CreateBudgetReminderEmail(BudgetNotificationType.AssignmentIdentified, assignmentUri.ToString(), out id, out ed);
                        EmailFactory.CreateBudgetReminderEmail(BudgetNotificationType.Reminder, assignmentUri.ToString(), out rs, out rb);

                        var defaultScheduledNotifications = new BudgetScheduledNotificationModel[]
                        {
                            new BudgetScheduledNotificationModel
                            {
                                NotificationType = BudgetNotificationType.AssignmentIdentified,
                                EmailBody = ed,
                                EmailSubject = id,
                            },
                            new BudgetScheduledNotificationModel
                            {
                                NotificationType = BudgetNotificationType.Reminder,
                                EmailBody = rb,
                                EmailSubject = rs,
                            },
                        };

                        // Combines the default models with the source budget's own scheduled
                        // notifications.
                        newBudgetEntity.CopyScheduledNotifications(defaultScheduledNotifications, budgetEntity.BudgetScheduledNotifications);
                    }

                    // The first save assigns database ids to the new budget and its notifications
                    // before they are turned into models and scheduled.
                    entities.BudgetEntities.Add(newBudgetEntity);
                    entities.SaveChanges();

                    // Each enabled notification is scheduled with a job built from its model; the
                    // model's NextRunTime after the call is written back and stored by the second
                    // SaveChanges.
                    newBudgetEntity.BudgetScheduledNotifications.Where(n => n.Enabled).ForEach(n =>
                    {
                        var notification = n.ToModel();
                        ScheduledEventMaster.ScheduleEvent(notification, BudgetScheduledNotificationJob.BuildJob(notification));

                        n.NextRunTime = notification.NextRunTime;
                    });

                    entities.SaveChanges();

                    return newBudgetEntity.Id;
                }
            }
        }

        /// <summary>
        /// Deletes a budget owned by the caller. Its scheduled notifications are disabled and their
        /// scheduled events deleted first through ToggleBudgetScheduledNotifications. That call
        /// opens and saves its own context, so this work is already stored if removing the budget
        /// fails afterwards.
        /// </summary>
        public void DeleteBudget(long budgetId)
        {
            const string MethodName = "DeleteBudget";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}", budgetId.ToString()))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budget = entities.BudgetEntities.Find(budgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budget, authManager);

                    ToggleBudgetScheduledNotifications(budgetId, false);

                    entities.BudgetEntities.Remove(budget);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns one budget to its owner or to any user listed on it. The second ToModel argument
        /// is true only when the caller is the owner, and a budget with no Owner counts as not
        /// owned.
        /// </summary>
        public BudgetModel ReadBudget(long budgetId)
        {
            const string MethodName = "ReadBudget";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}", budgetId.ToString()))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var user = authManager.CurrentUser;

                    var budget = entities.BudgetEntities.Find(budgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetUser(budget, user);

                    return budget.ToModel(user.Id, budget.Owner?.Id == user.Id);
                }
            }
        }

        /// <summary>
        /// Lists the budget's forms whose IsTemplate matches the flag, for the budget owner only.
        /// Forms are converted with ToModel(false), whereas ReadForm and AddForm use ToModel(true).
        /// </summary>
        public IEnumerable<BudgetFormModel> ReadForms(long budgetId, bool isTemplate)
        {
            const string MethodName = "ReadForms";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var forms = new List<BudgetFormModel>();

                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var budget = entities.BudgetEntities.Find(budgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budget, authManager);

                    // The filter runs as a database query on BudgetForms rather than through the
                    // budget's navigation collection.
                    entities.BudgetForms.Where(f => f.BudgetId == budgetId && f.IsTemplate == isTemplate).ForEach(f =>
                    {
                        forms.Add(f.ToModel(false));
                    });

                    return forms;
                }
            }
        }

        /// <summary>
        /// Returns one form, found by id alone, after checking that the caller owns the form's
        /// budget.
        /// </summary>
        public BudgetFormModel ReadForm(long formId)
        {
            const string MethodName = "ReadForm";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var formEntity = entities.BudgetForms.Find(formId);

                    if (formEntity == null)
                    {
                        throw new FaultException<BudgetFormNotFoundFault>(new BudgetFormNotFoundFault());
                    }

                    AuthorizeBudgetOwner(formEntity.Budget, authManager);

                    return formEntity.ToModel(true);
                }
            }
        }

        /// <summary>
        /// Returns the budgets visible to the caller: all of them for the Admin security level,
        /// otherwise those the model marks as owned by or authorized for the caller.
        /// </summary>
        public IEnumerable<BudgetModel> ReadBudgets()
        {
            const string MethodName = "ReadBudgets";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var user = authManager.CurrentUser;
                    var isAdmin = authManager.ToIdentity().SecurityLevel == SecurityLevel.Admin;

                    // AsEnumerable loads every budget row and runs ToModel in memory, because the
                    // filter uses IsCurrentUserOwner and IsCurrentUserAuthorized, which exist only
                    // on the model.
                    var budgetModels = entities.BudgetEntities.AsEnumerable().Select(b => b.ToModel(user.Id))
                        .Where(b => isAdmin || b.IsCurrentUserOwner || b.IsCurrentUserAuthorized);

                    // ToArray materializes the result while the context is still open.
                    return budgetModels.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a form to a budget the caller owns and returns it reloaded after the save. Names
        /// must be unique ignoring case among forms with the same IsTemplate flag, so a template
        /// and a regular form may share a name. A regular form is created with exactly one
        /// assignment; templates get none.
        /// </summary>
        public BudgetFormModel AddForm(long budgetId, BudgetFormModel form, long? nodeId)
        {
            const string MethodName = "AddForm";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}, BudgetForm: {1}", budgetId.ToString(), form?.Name ?? string.Empty))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budget = entities.BudgetEntities.Find(budgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budget, authManager);

                    if (budget.BudgetForms.Any(f => f.Name.Equals(form.Name, StringComparison.OrdinalIgnoreCase) && f.IsTemplate == form.IsTemplate))
                    {
                        throw new FaultException<BudgetFormNameConflictFault>(
                            new BudgetFormNameConflictFault(form.Name, form.IsTemplate));
                    }

                    var formEntity = form.ToEntity();

                    // Only non-template forms get an assignment, and only they can be tied to a
                    // structure node.
                    if (!form.IsTemplate)
                    {
                        // A null nodeId leaves the assignment unattached; a value must name a node
                        // of this budget.
                        if (nodeId.HasValue && !budget.BudgetStructureNodes.Any(n => n.Id == nodeId))
                        {
                            throw new FaultException<BudgetStructureNodeNotFoundFault>(new BudgetStructureNodeNotFoundFault());
                        }

                        // New assignments start with empty instructions, a zero budgeting amount,
                        // and Deadline and LastAutoSave at the current UTC time.
                        // AllContributorsComplete starts in Contribute; any other completion type
                        // starts in PendingApproval.
                        var assignment = new BudgetFormAssignment()
                        {
                            Name = form.Name,
                            Instructions = string.Empty,
                            BudgetingAmount = 0m,
                            Status = form.CompletionType == CompletionType.AllContributorsComplete ? (short)BudgetAssignmentStatus.Contribute : (short)BudgetAssignmentStatus.PendingApproval,
                            Deadline = DateTime.UtcNow,
                            LastAutoSave = DateTime.UtcNow,
                            CompletionType = (short)form.CompletionType,
                            NodeId = nodeId
                        };

                        // For AllContributorsComplete the caller becomes sole contributor and sole
                        // approver; ChangeBudgetOwner later resets such assignments to the new
                        // owner.
                        if (assignment.CompletionType == (short)CompletionType.AllContributorsComplete)
                        {
                            assignment.Contributors = new UserEntity[] { authManager.CurrentUser };
                            assignment.Approvers = new UserEntity[] { authManager.CurrentUser };
                        }

                        formEntity.Assignments.Add(assignment);
                    }

                    // Replaces GL accounts, filter and column dimensions and dimension values from
                    // the model; an unknown id throws before SaveChanges, so nothing is stored.
                    UpdateFormStructure(entities, formEntity, form);

                    budget.BudgetForms.Add(formEntity);
                    entities.SaveChanges();
                    // Find returns the tracked entity with its generated ids, which ToModel(true)
                    // turns into the returned form.
                    form = entities.BudgetForms.Find(formEntity.Id).ToModel(true);

                    return form;
                }
            }
        }

        /// <summary>
        /// Updates a form's name, structure and, optionally, its node. nodeId is three-way: -1
        /// leaves assignments on their current node, null detaches them, and any other value must
        /// be a node of the form's budget. The update is refused once any assignment has left the
        /// PendingApproval and Contribute statuses.
        /// </summary>
        public void UpdateForm(BudgetFormModel form, long? nodeId)
        {
            const string MethodName = "UpdateForm";

            using (new TraceActivity(MethodName, ClassName, MethodName, "BudgetForm: {0}", form?.Id ?? 0))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var formEntity = entities.BudgetForms.Find(form.Id);
                    if (formEntity == null)
                    {
                        throw new FaultException<BudgetFormNotFoundFault>(new BudgetFormNotFoundFault());
                    }

                    AuthorizeBudgetOwner(formEntity.Budget, authManager);

                    // Same name rule as AddForm, with the form being updated excluded from the
                    // comparison.
                    if (formEntity.Budget.BudgetForms.Any(f => f.Id != form.Id && f.Name.Equals(form.Name, StringComparison.OrdinalIgnoreCase) && f.IsTemplate == form.IsTemplate))
                    {
                        throw new FaultException<BudgetFormNameConflictFault>(new BudgetFormNameConflictFault(form.Name, form.IsTemplate));
                    }


                    // An assignment in any status other than these two makes the whole update fail
                    // with InvalidUpdateAssignmentStatusFault.
                    if (formEntity.Assignments.Any(a => a.Status != (short)BudgetAssignmentStatus.PendingApproval && a.Status != (short)BudgetAssignmentStatus.Contribute))
                    {
                        throw new FaultException<InvalidUpdateAssignmentStatusFault>(new InvalidUpdateAssignmentStatusFault());
                    }

                    if (nodeId != -1)
                    {
                        if (nodeId.HasValue && !formEntity.Budget.BudgetStructureNodes.Any(n => n.Id == nodeId))
                        {
                            throw new FaultException<BudgetStructureNodeNotFoundFault>(new BudgetStructureNodeNotFoundFault());
                        }

                        // Every assignment of the form moves to the same node.
                        formEntity.Assignments.ForEach(a => a.NodeId = nodeId);
                    }

                    formEntity.Name = form.Name;
                    // Assignment names are kept equal to the form name; SaveBudgetAssignment
                    // compares an assignment's name against the names of other forms.
                    formEntity.Assignments.ForEach(a => a.Name = form.Name);

                    UpdateFormStructure(entities, formEntity, form);

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Deletes forms by id with one save at the end. Ids that match no form are skipped. Every
        /// form found must belong to a budget the caller owns, and the first failing check aborts
        /// the call before SaveChanges.
        /// </summary>
        public void DeleteForms(long[] budgetFormIds)
        {
            const string MethodName = "DeleteForms";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Form Ids: {0}", budgetFormIds.Join(", ")))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    foreach (var budgetFormId in budgetFormIds)
                    {
                        var formEntity = entities.BudgetForms.Find(budgetFormId);
                        if (formEntity != null)
                        {
                            AuthorizeBudgetOwner(formEntity.Budget, authManager);

                            // Participants of a regular form's assignment are notified of the
                            // deletion; First throws InvalidOperationException if such a form has
                            // no assignment.
                            if (!formEntity.IsTemplate)
                            {
                                var assignment = new BudgetNotifiableAssignment(formEntity.Assignments.First());
                                assignment.Delete();

                                // Emails are sent inside the loop, before the single SaveChanges
                                // at the end of the method.
                                SendAssignmentNotifications(entities, assignment, authManager.CurrentUser);
                            }

                            entities.BudgetForms.Remove(formEntity);
                        }
                    }

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Renames a budget and sets its description, for the owner only; a null description is
        /// stored as an empty string. The name check excludes the budget itself, so keeping the
        /// current name passes.
        /// </summary>
        public void UpdateBudget(BudgetModel budget)
        {
            const string MethodName = "UpdateBudget";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget ID: {0}", budget.Id))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budgetEntity = entities.BudgetEntities.Find(budget.Id);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budgetEntity, authManager);
                    ValidateBudgetName(budget, entities);

                    budgetEntity.Name = budget.Name;
                    budgetEntity.Description = budget.Description ?? "";
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Transfers budget ownership; the caller needs EditBudgets and must pass AuthorizeAdmin,
        /// but need not own the budget. The previous owner stays on as a user, the new owner leaves
        /// the user list, and AllContributorsComplete assignments get the new owner as sole
        /// contributor and approver. Emails follow the save when SMTP and the caller's email
        /// settings are configured.
        /// </summary>
        public void ChangeBudgetOwner(long budgetId, long newOwnerId)
        {
            const string MethodName = "ChangeBudgetOwner";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget ID: {0}, New Owner ID: {1}", budgetId, newOwnerId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);
                    authManager.AuthorizeAdmin();

                    var budgetEntity = entities.BudgetEntities.Find(budgetId);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    var newOwner = entities.FindUser(newOwnerId);
                    if (newOwner == null)
                    {
                        throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(newOwnerId));
                    }

                    var previousOwner = budgetEntity.Owner;
                    // The previous owner is added before the new owner is removed, so when both
                    // are the same user that user ends up off the list.
                    budgetEntity.Users.Add(previousOwner);
                    budgetEntity.BudgetForms
                        .SelectMany(f => f.Assignments)
                        .Where(a => a.CompletionType == (short)CompletionType.AllContributorsComplete)
                        .ForEach(a =>
                        {
                            a.Contributors.Clear();
                            a.Contributors.Add(newOwner);
                            a.Approvers.Clear();
                            a.Approvers.Add(newOwner);
                        });
                    budgetEntity.Users.Remove(newOwner);

                    budgetEntity.OwnerId = newOwnerId;
                    entities.SaveChanges();

                    var currentOwner = authManager.CurrentUser;
                    // The caller is the user passed to CanSendEmails and SendEmailNotifications,
                    // so the caller's settings decide whether any email goes out.
                    if (CanSendEmails(currentOwner))
                    {
                        var notifications = new List<MessageInfo>();
                        // No 'added' email is produced when the caller makes themselves the owner.
                        if (currentOwner.Id != newOwnerId)
                        {
                            notifications.Add(
                                EmailFactory.CreateBudgetOwnerAddedEmail(
                                    budgetEntity.Name,
                                    currentOwner.Id,
                                    currentOwner.FullName ?? currentOwner.Name,
                                    newOwnerId,
                                    GetBudgetDetailsUri(budgetId)));
                        }

                        // A previous owner id of -1, or a caller who was the previous owner,
                        // suppresses the 'removed' email. Caller 5 moving a budget from user 9 to
                        // user 12 sends both emails; caller 9 doing the same sends only the
                        // 'added' one.
                        if (previousOwner.Id != -1 && authManager.CurrentUser.Id != previousOwner.Id)
                        {
                            notifications.Add(
                                EmailFactory.CreateBudgetOwnerRemovedEmail(
                                    budgetEntity.Name,
                                    previousOwner.Id,
                                    currentOwner.Id,
                                    currentOwner.FullName));
                        }

                        SendEmailNotifications(entities, authManager.CurrentUser, notifications);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the dimensions of a data source company for a caller with EditBudgets, without
        /// reference to any budget.
        /// </summary>
        public List<DimensionModel> ReadDimensions(long dataSourceId, string company)
        {
            const string MethodName = "ReadDimensions";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Datasource ID: {0}, Company: {1}", dataSourceId, company ?? string.Empty))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var settings = authManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal, dataSourceId, GetClientMachineName()).Decrypt();
                    return GetDimensions(settings, company);
                }
            }
        }

        /// <summary>
        /// Returns the top-level values of a stored dimension, ordered by Index. The not-found
        /// fault carries the name UNKNOWN since only an id was supplied.
        /// </summary>
        public DimensionValueModel[] ReadDimensionValues(long dimensionId)
        {
            const string MethodName = "ReadDimensionValues";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Dimension ID: {0}", dimensionId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var dimensionEntity = entities.Dimensions.Find(dimensionId);
                    if (dimensionEntity == null)
                    {
                        throw new FaultException<DimensionNotFoundFault>(new DimensionNotFoundFault("UNKNOWN"));
                    }

                    authManager.GetDataSource(dimensionEntity.Budget.DataSourceId);

                    // Only values without a Parent are returned; nested values are not in this
                    // array.
                    return dimensionEntity.DimensionValues
                        .Where(v => v.Parent == null)
                        .OrderBy(v => v.Index)
                        .Select(v => v.ToModel())
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Submits an assignment's numbers as a participant. An Operation row for the caller is
        /// added and passed to the wrapper's SubmitBudgetNumbers. Both are stored by one save, and
        /// the notifications the wrapper collected are sent afterwards.
        /// </summary>
        public void SubmitAssignment(long assignmentId, string submissionMessage = null)
        {
            const string MethodName = "SubmitAssignment";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var assignmentEntity = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignmentEntity == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    var user = authManager.CurrentUser;
                    AuthorizeAssignmentUser(assignmentEntity, user);

                    var assignment = new BudgetNotifiableAssignment(assignmentEntity);

                    var operation = entities.Operations.Add(new Operation() { UserId = user.Id });

                    assignment.SubmitBudgetNumbers(operation, user, submissionMessage);

                    entities.SaveChanges();

                    SendAssignmentNotifications(entities, assignment, user);
                }
            }
        }

        /// <summary>
        /// Saves a single staged cell and returns its Submitted flag; marked obsolete in favour of
        /// SaveAssignmentEntries.
        /// </summary>
        [Obsolete("Use SaveAssignmentEntries instead.")]
        public bool StageAssignmentEntry(StagedEntry stagedEntry)
        {
            using (new TraceActivity(nameof(StageAssignmentEntry), ClassName, nameof(StageAssignmentEntry), "Assignment ID: {0}", stagedEntry?.AssignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;

                    var assignment = entities.BudgetFormAssignments.Find(stagedEntry.AssignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, currentUser);

                    // The period is checked for existence only; its entity is not used further.
                    var period = entities.BudgetPeriods.Find(stagedEntry.PeriodId);
                    if (period == null)
                    {
                        throw new FaultException<BudgetPeriodNotFoundFault>(new BudgetPeriodNotFoundFault());
                    }

                    var dataSource = new BudgetDataSource(new BudgetDataProvider(entities));

                    // GetStagedNumber returns the stored number for the entry's cell or a new one;
                    // an Id of 0 marks a number not yet in the database, so it is added to the
                    // context.
                    var currentStagedNumber = dataSource.GetStagedNumber(stagedEntry);
                    if (currentStagedNumber.Id == 0)
                    {
                        entities.BudgetFormStagingNumbers.Add(currentStagedNumber);
                    }

                    // SaveChanges and the LastAutoSave stamp happen only when the amount changed;
                    // an unchanged amount saves nothing.
                    if (UpdateStagingNumber(entities, currentStagedNumber, stagedEntry))
                    {
                        assignment.LastAutoSave = DateTime.UtcNow;
                        entities.SaveChanges();
                    }

                    // After a changed amount this is false, because UpdateStagingNumber clears
                    // Submitted.
                    return currentStagedNumber.Submitted;
                }
            }
        }

        /// <summary>
        /// Saves a batch of cell entries for an assignment with a single SaveChanges, so a missing
        /// period thrown mid-loop leaves the whole batch unsaved. An entry with an Amount creates
        /// or updates its staging number and copies its CellFormula. An entry without one deletes
        /// any stored number for its cell. LastAutoSave is updated even when no amount changed.
        /// </summary>
        public void SaveAssignmentEntries(long assignmentId, StagedEntry[] entries)
        {
            const string MethodName = "SaveAssignmentEntries";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, currentUser);

                    var dataSource = new BudgetDataSource(new BudgetDataProvider(entities));

                    entries.ForEach(e =>
                    {
                        var period = entities.BudgetPeriods.Find(e.PeriodId);
                        if (period == null)
                        {
                            throw new FaultException<BudgetPeriodNotFoundFault>(new BudgetPeriodNotFoundFault());
                        }

                        var stagingNumber = dataSource.GetStagedNumber(e);

                        if (e.Amount.HasValue)
                        {
                            if (stagingNumber.Id == 0)
                            {
                                entities.BudgetFormStagingNumbers.Add(stagingNumber);
                            }

                            UpdateStagingNumber(entities, stagingNumber, e);

                            // CellFormula is stored even when the amount is unchanged, so
                            // formula-only edits are kept.
                            stagingNumber.CellFormula = e.CellFormula;
                        }
                        else if (stagingNumber.Id != 0)
                        {
                            // Clearing a cell removes its stored number; a new number with Id 0 is
                            // never added in that case.
                            entities.BudgetFormStagingNumbers.Remove(stagingNumber);
                        }
                    });

                    assignment.LastAutoSave = DateTime.UtcNow;

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Rebuilds an assignment's staged entries from its form layout. Each combination of budget
        /// period, form GL account and column value set is joined with the fixed filter values into
        /// a key. The staging number whose dimension set matches the key exactly is looked up, and
        /// only cells that have one are returned.
        /// </summary>
        public StagedEntry[] LoadAssignmentBudgetEntries(long assignmentId)
        {
            const string MethodName = "LoadAssignmentBudgetEntries";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, currentUser);

                    var ret = new List<StagedEntry>();

                    // These are deferred queries over navigation collections and are re-evaluated
                    // inside the loops below.
                    var periodIds = assignment.Form.Budget.Periods.Select(p => p.Id);
                    var glAccountIds = assignment.Form.GLAccounts.Select(a => a.DimensionValueId);
                    // Filter dimensions are the form dimensions not marked as columns; their
                    // chosen values stay fixed for every cell.
                    var filterDimensionIds = assignment.Form.FormDimensions.Where(d => !d.IsColumn).Select(d => d.DimensionId);
                    var fixedValueIds = assignment.Form.DimensionValues.Where(dv => filterDimensionIds.Contains(dv.DimensionId)).Select(dv => dv.Id).ToArray();
                    var columnDimensionIds = assignment.Form.FormDimensions.Where(d => d.IsColumn).Select(d => d.DimensionId);

                    var columnDimensionValueIds = new List<IEnumerable<long>>();
                    foreach (var columnDimensionId in columnDimensionIds)
                    {
                        columnDimensionValueIds.Add(assignment.Form.DimensionValues.Where(dv => dv.DimensionId == columnDimensionId).Select(dv => dv.Id));
                    }

                    // When GetCombinations yields nothing, one empty combination is used so that
                    // each period and account is still checked once with only the fixed values.
                    var combinations = columnDimensionValueIds.GetCombinations();
                    if (!combinations.Any())
                    {
                        combinations = new IEnumerable<long>[] { Enumerable.Empty<long>() };
                    }

                    foreach (var periodId in periodIds)
                    {
                        foreach (var glAccountId in glAccountIds)
                        {
                            foreach (var combination in combinations)
                            {
                                // Union drops duplicate ids. Combination [30] with fixed values
                                // [20] gives values [30, 20]; with GL account 10 the key is {10,
                                // 30, 20} and its size is 3.
                                var values = combination.Union(fixedValueIds).ToArray();
                                var key = new long[] { glAccountId }.Union(values);
                                var dimensionSetSize = key.Count();

                                // A number matches when it is for this period, its dimension set
                                // has exactly as many values as the key and each value is in the
                                // key. For key {10, 30, 20}, a set {10, 20, 30} matches while {10,
                                // 20} does not, and the first match wins.
                                var stagingNumber = assignment.StagingNumbers.Where(sn =>
                                {
                                    if (sn.PeriodId == periodId)
                                    {
                                        if (sn.DimensionSet.DimensionSetValues.Select(dsv => dsv.DimensionValue).Count() == dimensionSetSize)
                                        {
                                            return sn.DimensionSet.DimensionSetValues.Select(dsv => dsv.DimensionValue).All(dsv => key.Contains(dsv.Id));
                                        }
                                    }

                                    return false;
                                }).Select(sn => new
                                {
                                    sn.Amount,
                                    sn.Submitted,
                                    sn.CellFormula,
                                }).FirstOrDefault();

                                if (stagingNumber != null)
                                {
                                    // The entry carries the combination and fixed values without
                                    // the GL account id, which is passed as its own argument.
                                    ret.Add(new StagedEntry(assignmentId, periodId, glAccountId, stagingNumber.Amount, stagingNumber.Submitted, values, stagingNumber.CellFormula));
                                }
                            }
                        }
                    }

                    return ret.ToArray();
                }
            }
        }

        /// <summary>
        /// For each requested period id in order, sums DeltaAmount over the assignment's budget
        /// numbers in that period; only the budget owner may call it. A period with no numbers
        /// gives 0 and a repeated id repeats its sum. Periods [4, 5] with deltas 100 and -30 in
        /// period 4 and none in 5 return [70, 0].
        /// </summary>
        public decimal[] LoadAssignmentBudgetEntrySums(long assignmentId, long[] periodIds)
        {
            const string MethodName = "LoadAssignmentBudgetEntrySums";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}, Periods IDs: {1}", assignmentId, periodIds.Join(",")))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var assignmentEntity = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignmentEntity == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeBudgetOwner(assignmentEntity.Form.Budget, authManager);

                    return periodIds.Select(p => assignmentEntity.BudgetNumbers.Where(n => n.PeriodId == p).Sum(sn => sn.DeltaAmount)).ToArray();
                }
            }
        }

        /// <summary>
        /// Updates an assignment from the model for one of its participants or the budget owner,
        /// and returns its id. ContributorId and ApproverId of -1 skip the user existence check;
        /// any other id must name an existing user. The model's Name may not clash, ignoring case,
        /// with another form of the same budget and template kind. Notifications are sent after the
        /// save.
        /// </summary>
        public long SaveBudgetAssignment(BudgetFormAssignmentModel assignment, string message = null)
        {
            const string MethodName = "SaveBudgetAssignment";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}", assignment?.Id.ToString() ?? "null"))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;

                    // The form comes from the model's FormId, while the assignment itself is found
                    // separately by the model's Id.
                    var formEntity = entities.BudgetForms.Find(assignment.FormId);
                    if (formEntity == null)
                    {
                        throw new FaultException<BudgetFormNotFoundFault>(new BudgetFormNotFoundFault());
                    }

                    var contributor = entities.FindUser(assignment.ContributorId);
                    if (assignment.ContributorId != -1 && contributor == null)
                    {
                        throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(assignment.ContributorId));
                    }

                    var approver = entities.FindUser(assignment.ApproverId);
                    if (assignment.ApproverId != -1 && approver == null)
                    {
                        throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(assignment.ApproverId));
                    }

                    var assignmentEntity = entities.BudgetFormAssignments.Find(assignment.Id);
                    if (assignmentEntity == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    if (formEntity.Budget.BudgetForms.Any(f => f.Id != formEntity.Id && f.Name.Equals(assignment.Name, StringComparison.OrdinalIgnoreCase) && f.IsTemplate == formEntity.IsTemplate))
                    {
                        throw new FaultException<BudgetFormNameConflictFault>(new BudgetFormNameConflictFault(assignment.Name, formEntity.IsTemplate));
                    }

                    AuthorizeAssignmentUser(assignmentEntity, currentUser);

                    var assignmentWrapper = new BudgetNotifiableAssignment(assignmentEntity);
                    assignmentWrapper.Update(assignment, currentUser, message);

                    entities.SaveChanges();

                    SendAssignmentNotifications(entities, assignmentWrapper, currentUser);

                    return assignmentEntity.Id;
                }
            }
        }

        /// <summary>
        /// Attaches an uploaded file to an assignment; only the owner of the assignment's budget
        /// may upload. The file and its data row are created together and saved through the
        /// assignment's Files collection.
        /// </summary>
        public void UploadBudgetFormAssignmentFile(BudgetFormAssignmentFileModel assignmentFileModel)
        {
            const string MethodName = "UploadBudgetFormAssignmentFile";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var user = authManager.CurrentUser;

                    var assignmentEntity = entities.BudgetFormAssignments.Find(assignmentFileModel.AssignmentId);
                    if (assignmentEntity == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    var formEntity = entities.BudgetForms.Find(assignmentEntity.FormId);
                    AuthorizeBudgetOwner(formEntity.Budget, authManager);

                    var file = new BudgetFormAssignmentFile()
                    {
                        Name = assignmentFileModel.Name,
                        BudgetFormAssignmentFileData = new BudgetFormAssignmentFileData()
                        {
                            Data = assignmentFileModel.AssignmentFileData,
                        }
                    };

                    assignmentEntity.Files.Add(file);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns an assignment file's name and bytes to any owner or listed user of the budget,
        /// including users who take no part in that assignment.
        /// </summary>
        public FileData DownloadAssignmentFileData(long id)
        {
            const string MethodName = "DownloadAssignmentFileData";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment File ID: {0}", id))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var currentUser = authManager.CurrentUser;

                    var assignmentFileEntity = entities.BudgetFormAssignmentFiles.Find(id);

                    if (assignmentFileEntity == null)
                    {
                        throw new FaultException<BudgetAssignmentFileNotFoundFault>(new BudgetAssignmentFileNotFoundFault());
                    }

                    var budget = assignmentFileEntity.BudgetFormAssignment.Form.Budget;
                    AuthorizeBudgetUser(budget, authManager.CurrentUser);

                    return new FileData(assignmentFileEntity.Name, assignmentFileEntity.BudgetFormAssignmentFileData.Data);
                }
            }
        }

        /// <summary>
        /// Returns one assignment to the budget owner or to one of its contributors or approvers;
        /// loadFormDimensions is passed through to ToModel.
        /// </summary>
        public BudgetFormAssignmentModel ReadBudgetAssignment(long budgetAssignmentId, bool loadFormDimensions = false)
        {
            const string MethodName = "ReadBudgetAssignment";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var user = authManager.CurrentUser;

                    var assignment = entities.BudgetFormAssignments.Find(budgetAssignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, user);
                    return assignment.ToModel(user.Id, loadFormDimensions);
                }
            }
        }

        /// <summary>
        /// Lists the assignments of a budget that the caller may see. The owner sees all of them; a
        /// contributor or approver sees their own assignments unless they are in PendingApproval.
        /// The filter runs in SQL, and AsEnumerable switches to memory for ToModel.
        /// </summary>
        public BudgetFormAssignmentModel[] ReadBudgetFormAssignments(long budgetId)
        {
            const string MethodName = "ReadBudgetFormAssignments";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var user = authManager.CurrentUser;

                    var budgetEntity = entities.BudgetEntities.Find(budgetId);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetUser(budgetEntity, user);

                    return entities.BudgetFormAssignments
                        .Where(a =>
                            a.Form.BudgetId == budgetId &&
                            (a.Form.Budget.OwnerId == user.Id
                            || (a.Contributors.Any(u => u.Id == user.Id) && a.Status != (short)BudgetAssignmentStatus.PendingApproval)
                            || (a.Approvers.Any(u => u.Id == user.Id) && a.Status != (short)BudgetAssignmentStatus.PendingApproval)))
                            .AsEnumerable()
                            .Select(a => a.ToModel(user.Id)).ToArray();
                }
            }
        }

        /// <summary>
        /// Removes a file from an assignment for the owner of its budget. The file must belong to
        /// the given assignment, and its data row is removed explicitly with it.
        /// </summary>
        public void DeleteAssignmentFile(long fileId, long assignmentId)
        {
            const string MethodName = "DeleteAssignmentFile";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeBudgetOwner(assignment.Form.Budget, authManager);

                    var file = assignment.Files.FirstOrDefault(f => f.Id == fileId);

                    if (file == null)
                    {
                        throw new FaultException<BudgetAssignmentFileNotFoundFault>(new BudgetAssignmentFileNotFoundFault());
                    }

                    entities.BudgetFormAssignmentFileDatas.Remove(file.BudgetFormAssignmentFileData);
                    entities.BudgetFormAssignmentFiles.Remove(file);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Runs a budget query for the caller. For a BudgetGLQueryInfo the budget is found by exact
        /// name, and the caller must be its owner or a listed user; other query kinds are passed on
        /// as they are. BudgetDataSource receives the caller's id.
        /// </summary>
        public BudgetQueryResult ExecuteQuery(BudgetQueryInfo queryInfo)
        {
            const string MethodName = "ExecuteQuery";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var currentUser = authManager.CurrentUser;

                    if (queryInfo is BudgetGLQueryInfo)
                    {
                        // The == comparison is evaluated by the database under its collation; if
                        // several budgets match, the first returned is used.
                        var budget = entities.BudgetEntities.FirstOrDefault(b => b.Name == queryInfo.Budget);

                        if (budget == null)
                        {
                            throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                        }

                        AuthorizeBudgetUser(budget, currentUser);
                    }

                    var budgetDataSource = new BudgetDataSource(
                        new BudgetDataProvider(entities),
                        currentUser.Id);

                    return budgetDataSource.ExecuteQuery(queryInfo);
                }
            }
        }

        /// <summary>
        /// Adds an existing user to a budget the caller owns. Adding a user already listed changes
        /// nothing, and the save still runs.
        /// </summary>
        public void AddUser(long budgetId, long userId)
        {
            const string MethodName = "AddUser";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}, User Id: {1}", budgetId.ToString(), userId.ToString()))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budget = entities.BudgetEntities.Find(budgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budget, authManager);

                    var user = entities.UserEntities.FirstOrDefault(i => i.Id == userId);
                    if (user == null)
                    {
                        throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(userId));
                    }

                    if (!budget.Users.Any(u => u.Id == userId))
                    {
                        budget.Users.Add(user);
                    }

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Removes a user from a budget the caller owns and hands over their assignment roles. An
        /// assigneeId of -1 leaves the assignee null; any other assignee must already be a user of
        /// the budget. Each assignment of this budget where the user contributes or approves goes
        /// through the wrapper's DeleteUser with that assignee. Notifications are sent after the
        /// save.
        /// </summary>
        public void DeleteUser(long budgetId, long userId, long assigneeId)
        {
            const string MethodName = "DeleteUser";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}, User Id: {1}", budgetId.ToString(), userId.ToString()))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budgetEntity = entities.BudgetEntities.Find(budgetId);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budgetEntity, authManager);

                    // Only users in the budget's Users list can be removed this way.
                    var userEntity = budgetEntity.Users.FirstOrDefault(u => u.Id == userId);
                    if (userEntity == null)
                    {
                        throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(userId));
                    }

                    UserEntity assigneeEntity = null;
                    if (assigneeId != -1)
                    {
                        assigneeEntity = budgetEntity.Users.FirstOrDefault(u => u.Id == assigneeId);
                        if (assigneeEntity == null)
                        {
                            throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(assigneeId));
                        }
                    };

                    var budgetAssigmentIds = budgetEntity.BudgetForms.SelectMany(f => f.Assignments).Select(a => a.Id);

                    // Union keeps an assignment once when the user both contributes to and
                    // approves it; the id filter drops assignments of other budgets.
                    var assignments = userEntity.ApprovalAssignments.Union(userEntity.ContributingAssignments)
                        .Where(a => budgetAssigmentIds.Contains(a.Id))
                        .Select(a => new BudgetNotifiableAssignment(a))
                        .ToList();

                    foreach (var assignment in assignments)
                    {
                        assignment.DeleteUser(userEntity, assigneeEntity);
                    }

                    budgetEntity.Users.Remove(userEntity);

                    entities.SaveChanges();

                    // The removed user, not the caller, is the user passed on to CanSendEmails and
                    // the email sending.
                    SendAssignmentNotifications(entities, assignments, userEntity);
                }
            }
        }

        /// <summary>
        /// Lists the budget's users for its owner, flagging each one who contributes to or approves
        /// any of its assignments. With includeOwner, the caller's own identity is appended with
        /// the flag set; it passed the owner check, so it is the owner's identity.
        /// </summary>
        public Identity[] ReadUsers(long budgetId, bool includeOwner = false)
        {
            const string MethodName = "ReadUsers";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}", budgetId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budgetEntity = entities.BudgetEntities.Find(budgetId);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budgetEntity, authManager);

                    var usersModels = budgetEntity.Users.Select(u => u.ToIdentity()).ToList();

                    var assignments = budgetEntity.BudgetForms.SelectMany(f => f.Assignments).ToList();
                    // Assignments are loaded once into a list so the per-user test scans memory
                    // instead of walking the forms again.
                    usersModels.ForEach(u => u.HasBudgetingRole = assignments.Any(a => a.Approvers.Any(ap => ap.Id == u.Id) || a.Contributors.Any(c => c.Id == u.Id)));

                    if (includeOwner)
                    {
                        var owner = authManager.ToIdentity();
                        owner.HasBudgetingRole = true;

                        usersModels.Add(owner);
                    }

                    return usersModels.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a structure node of a budget the caller owns, under an optional parent, and returns
        /// it. Sibling names are unique ignoring case, the tree is limited to 10 levels, and the
        /// new node becomes the first of its siblings.
        /// </summary>
        public BudgetStructureNodeModel AddBudgetStructureNode(BudgetStructureNodeModel node)
        {
            const string MethodName = "AddBudgetStructureNode";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budget = entities.BudgetEntities.Find(node.BudgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budget, authManager);

                    // A null ParentId adds a top-level node; a parent id that is not a node of
                    // this budget is rejected.
                    var parentNode = budget.BudgetStructureNodes.FirstOrDefault(n => n.Id == node.ParentId);
                    if (node.ParentId.HasValue && parentNode == null)
                    {
                        throw new FaultException<BudgetStructureNodeNotFoundFault>(new BudgetStructureNodeNotFoundFault());
                    }

                    // Siblings are nodes with the same ParentId, so top-level names are compared
                    // only among top-level nodes.
                    if (budget.BudgetStructureNodes.Any(n => n.ParentId == node.ParentId && n.Name.Equals(node.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new FaultException<BudgetStructureNodeNameConflictFault>(new BudgetStructureNodeNameConflictFault(node.Name));
                    }

                    var nodeEntity = new BudgetStructureNode()
                    {
                        Name = node.Name,
                        BudgetId = budget.Id,
                        ParentId = node.ParentId,
                        OrderNumber = 0,
                        CreatedDate = DateTime.UtcNow
                    };

                    // A node without children counts as one level, so this fails when the parent
                    // is already at depth 10.
                    ValidateBudgetStructureDepth(parentNode, nodeEntity);

                    budget.BudgetStructureNodes.Add(nodeEntity);

                    // The new node is not saved yet, so this database query returns only the
                    // existing siblings. Each moves down one place and the new node keeps
                    // OrderNumber 0, so siblings at 0, 1, 2 become 1, 2, 3.
                    entities.BudgetStructureNodes.Where(n => n.BudgetId == budget.Id && n.ParentId == node.ParentId).ForEach(n =>
                    {
                        n.OrderNumber += 1;
                    });

                    entities.SaveChanges();
                    node = nodeEntity.ToModel(entities.BudgetStructureNodes);

                    return node;
                }
            }
        }

        /// <summary>
        /// Deletes a structure node of a budget the caller owns, with all its descendant nodes and
        /// every assignment attached to any of them, and closes the gap in its siblings' order
        /// numbers.
        /// </summary>
        public void DeleteBudgetStructureNode(long budgetId, long nodeId)
        {
            const string MethodName = "DeleteBudgetStructureNode";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budgetEntity = entities.BudgetEntities.Find(budgetId);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budgetEntity, authManager);

                    var nodeEntity = budgetEntity.BudgetStructureNodes.FirstOrDefault(n => n.Id == nodeId);
                    if (nodeEntity == null)
                    {
                        throw new FaultException<BudgetStructureNodeNotFoundFault>(new BudgetStructureNodeNotFoundFault());
                    }

                    DeleteBudgetStructureNodeChildren(entities, nodeEntity);

                    // Later siblings move up one place: with order numbers 0, 1, 2, 3 and the node
                    // at 1 deleted, the nodes at 2 and 3 become 1 and 2.
                    entities.BudgetStructureNodes.Where(n => n.BudgetId == budgetEntity.Id && n.ParentId == nodeEntity.ParentId && n.OrderNumber > nodeEntity.OrderNumber).ForEach(n =>
                    {
                        n.OrderNumber -= 1;
                    });

                    entities.BudgetStructureNodes.Remove(nodeEntity);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Renames and possibly re-parents a structure node, and can rewrite order numbers in the
        /// same save. The depth check adds the new parent's depth to the height of the node's
        /// subtree. Names must be unique ignoring case among the new parent's children. Each
        /// orderNumbers item whose id is found gets its OrderNumber, and ids not found are skipped.
        /// </summary>
        public void UpdateBudgetStructureNode(BudgetStructureNodeModel node, BudgetStructureNodeOrderNumberModel[] orderNumbers = null)
        {
            const string MethodName = "UpdateBudgetStructureNode";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budget = entities.BudgetEntities.Find(node.BudgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budget, authManager);

                    var nodeEntity = budget.BudgetStructureNodes.FirstOrDefault(n => n.Id == node.Id);
                    var newParentEntity = budget.BudgetStructureNodes.FirstOrDefault(n => n.Id == node.ParentId);

                    ValidateBudgetStructureDepth(newParentEntity, nodeEntity);

                    if (nodeEntity == null || (node.ParentId.HasValue && newParentEntity == null))
                    {
                        throw new FaultException<BudgetStructureNodeNotFoundFault>(new BudgetStructureNodeNotFoundFault());
                    }

                    if (budget.BudgetStructureNodes.Any(n => n.Id != node.Id && n.ParentId == node.ParentId && n.Name.Equals(node.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new FaultException<BudgetStructureNodeNameConflictFault>(new BudgetStructureNodeNameConflictFault(node.Name));
                    }

                    nodeEntity.Name = node.Name;

                    if (orderNumbers != null)
                    {
                        orderNumbers.ForEach(n =>
                        {
                            var entity = entities.BudgetStructureNodes.Find(n.Id);
                            if (entity != null)
                            {
                                entity.OrderNumber = n.OrderNumber;
                            }
                        });
                    }

                    // ParentId is set last; a null value moves the node to the top level.
                    nodeEntity.ParentId = node.ParentId;
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Obsolete path that saves cell entries and replaces the form's Excel file with one save.
        /// The caller must take part in the assignment in a status that allows entry. Every entry
        /// and the file must carry this assignment's id, and all periods are checked before
        /// anything changes.
        /// </summary>
        [Obsolete("Use SaveAssignmentEntries and UploadExcelForm instead.")]
        public void UploadExcelFormAssignment(long assignmentId, IEnumerable<StagedEntry> entries, BudgetFormAssignmentFileModel excelFormModel)
        {
            const string MethodName = "UploadExcelFormAssignment";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);

                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, authorizationManager.CurrentUser);
                    ValidateUserCanContribute(authorizationManager.CurrentUser.Id, assignment);

                    // A single entry for another assignment rejects the whole upload.
                    if (entries.Any(e => e.AssignmentId != assignmentId))
                    {
                        throw new FaultException<InvalidExcelFormSubmissionFault>(new InvalidExcelFormSubmissionFault());
                    }

                    if (excelFormModel.AssignmentId != assignmentId)
                    {
                        throw new FaultException<InvalidExcelFormSubmissionFault>(new InvalidExcelFormSubmissionFault());
                    }

                    // Each entry's period is looked up with its own Find.
                    if (entries.Any(e => entities.BudgetPeriods.Find(e.PeriodId) == null))
                    {
                        throw new FaultException<BudgetPeriodNotFoundFault>(new BudgetPeriodNotFoundFault());
                    }

                    var updated = false;
                    if (entries.Any())
                    {
                        var dataSource = new BudgetDataSource(new BudgetDataProvider(entities));

                        foreach (var entry in entries)
                        {
                            var currentStagedNumber = dataSource.GetStagedNumber(entry);
                            if (entry.Amount.HasValue)
                            {
                                if (currentStagedNumber.Id == 0)
                                {
                                    entities.BudgetFormStagingNumbers.Add(currentStagedNumber);
                                }

                                // The update call is placed first so it runs for every entry; with
                                // updated on the left, || would skip it once an earlier entry had
                                // changed.
                                updated = UpdateStagingNumber(entities, currentStagedNumber, entry) || updated;
                            }
                            else if (currentStagedNumber.Id != 0)
                            {
                                entities.BudgetFormStagingNumbers.Remove(currentStagedNumber);
                            }
                        }
                    }

                    // The Excel file is replaced even when no amount changed.
                    UpdateExcelForm(entities, assignment, excelFormModel);

                    if (updated)
                    {
                        assignment.LastAutoSave = DateTime.UtcNow;
                    }

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Replaces an assignment's Excel form file after the role and status rule of
        /// ValidateUserCanContribute, written out inline here.
        /// </summary>
        public void UploadExcelForm(long assignmentId, BudgetFormAssignmentFileModel excelFormModel)
        {
            const string MethodName = "UploadExcelForm";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, authorizationManager.CurrentUser);

                    // Only the first contributor and the first approver of the assignment count
                    // for these checks.
                    var isContributor = assignment.Contributors.FirstOrDefault()?.Id == authorizationManager.CurrentUser.Id;
                    var isApprover = assignment.Approvers.FirstOrDefault()?.Id == authorizationManager.CurrentUser.Id;
                    var isOwner = assignment.Form.Budget.Owner?.Id == authorizationManager.CurrentUser.Id;

                    var status = (BudgetAssignmentStatus)assignment.Status;
                    // Allowed are the first contributor in Contribute or DataEntry, the first
                    // approver in Review, and the budget owner in PendingApproval with
                    // IsExcelEntryRequired set. That .Value is read only in the owner branch and
                    // throws if the flag is null. An owner who is not the approver calling in
                    // Review is refused, with true as the fault's second argument.
                    var valid = (isContributor && (status == BudgetAssignmentStatus.Contribute || status == BudgetAssignmentStatus.DataEntry))
                        || (isApprover && status == BudgetAssignmentStatus.Review)
                        || (isOwner && status == BudgetAssignmentStatus.PendingApproval && assignment.IsExcelEntryRequired.Value);

                    if (!valid)
                    {
                        throw new FaultException<InvalidContributionAssignmentStatusFault>(
                            new InvalidContributionAssignmentStatusFault(status, isOwner && !isApprover));
                    }

                    if (excelFormModel.AssignmentId != assignmentId)
                    {
                        throw new FaultException<InvalidExcelFormSubmissionFault>(new InvalidExcelFormSubmissionFault());
                    }

                    UpdateExcelForm(entities, assignment, excelFormModel);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns the assignment's Excel form to any owner or user of its budget. With no stored
        /// form, one is created from the assignment, client culture and captions; otherwise the
        /// stored bytes are regenerated. The result is saved before it is returned, so each
        /// download writes to the database.
        /// </summary>
        public FileData DownloadExcelFormAssignment(long assignmentId, CaptionDictionary<BudgetFormCaptionKey> captions)
        {
            const string MethodName = "DownloadExcelFormAssignment";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    var budget = assignment.Form.Budget;
                    AuthorizeBudgetUser(budget, authorizationManager.CurrentUser);

                    // Only the form's first Excel form is used; the file is named after the
                    // assignment, so an assignment named Sales plan yields Sales plan.xlsx.
                    var existingExcelForm = assignment.Form.ExcelForms.FirstOrDefault();
                    var clientCulture = GetClientCulture();
                    var fileName = $"{assignment.Name}.xlsx";

                    if (existingExcelForm == null)
                    {
                        var content = BudgetExcelFormCreator.Create(assignment, clientCulture, captions);
                        existingExcelForm = new BudgetExcelForm()
                        {
                            Name = fileName,
                            Data = new BudgetExcelFormData()
                            {
                                Bytes = content,
                            }
                        };

                        assignment.Form.ExcelForms.Add(existingExcelForm);
                    }
                    else
                    {
                        existingExcelForm.Name = fileName;
                        existingExcelForm.Data.Bytes = BudgetExcelFormCreator.Update(existingExcelForm.Data.Bytes, assignment, clientCulture, captions);
                    }

                    entities.SaveChanges();

                    return new FileData(existingExcelForm.Name, existingExcelForm.Data.Bytes);
                }
            }
        }

        /// <summary>
        /// Sets the entry type and moves the assignment to DataEntry whatever its current status;
        /// anyone but the first contributor is refused with InadequatePrivilegesFault.
        /// </summary>
        public void SetEntryType(long assignmentId, EntryType entryType)
        {
            const string MethodName = "SetEntryType";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment ID: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    if (assignment.Contributors.FirstOrDefault()?.Id != authManager.CurrentUser.Id)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    assignment.EntryType = (short)entryType;
                    assignment.Status = (short)BudgetAssignmentStatus.DataEntry;

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns up to 10 comments posted strictly before upToDate, newest first, and records
        /// that the caller viewed them now. Paging passes the PostedDate of the oldest comment
        /// received. A call with the current time gets the ten newest, and a call with the tenth
        /// one's date gets the next ten older ones.
        /// </summary>
        public BudgetCommentModel[] ReadComments(long assignmentId, DateTime upToDate)
        {
            const string MethodName = "ReadComments";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var user = authManager.CurrentUser;

                    var assignmentEntity = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignmentEntity == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }
                    AuthorizeAssignmentUser(assignmentEntity, user);

                    // One view record per user and assignment is created on first read and updated
                    // after that; it is saved before the comments are read.
                    var viewed = entities.BudgetCommentViews.FirstOrDefault(v => v.AssignmentId == assignmentId && v.UserId == user.Id);
                    if (viewed == null)
                    {
                        entities.BudgetCommentViews.Add(new BudgetCommentView()
                        {
                            Assignment = assignmentEntity,
                            User = user,
                            LastViewed = DateTime.UtcNow,
                        });
                    }
                    else
                    {
                        viewed.LastViewed = DateTime.UtcNow;
                    }

                    entities.SaveChanges();

                    // The date filter, ordering and Take(10) run in the database; ToModel runs in
                    // memory after AsEnumerable.
                    return entities.BudgetComments
                        .Where(c => c.AssignmentId == assignmentId && c.PostedDate < upToDate)
                        .OrderByDescending(c => c.PostedDate)
                        .Take(10)
                        .AsEnumerable()
                        .Select(c => c.ToModel())
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a comment as a participant of the assignment, saves it, then sends the
        /// notifications collected by the wrapper, and returns the comment model built by the
        /// wrapper.
        /// </summary>
        public BudgetCommentModel AddComment(long assignmentId, string message)
        {
            const string MethodName = "AddComment";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var user = authManager.CurrentUser;

                    var assignmentEntity = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignmentEntity == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignmentEntity, user);

                    var assignment = new BudgetNotifiableAssignment(assignmentEntity);
                    var comment = assignment.AddComment(user, message);
                    entities.SaveChanges();

                    SendAssignmentNotifications(entities, assignment, user);

                    return comment;
                }
            }
        }

        /// <summary>
        /// Returns a budget's scheduled notifications to its owner or any listed user, sorted with
        /// BudgetScheduledNotificationModelComparer.
        /// </summary>
        public IEnumerable<BudgetScheduledNotificationModel> ReadBudgetScheduledNotifications(long budgetId)
        {
            const string MethodName = "ReadBudgetScheduledNotifications";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var user = authManager.CurrentUser;

                    var budget = entities.BudgetEntities.Find(budgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetUser(budget, user);

                    return budget.BudgetScheduledNotifications
                        .Select(n => n.ToModel())
                        .OrderBy(n => n, new BudgetScheduledNotificationModelComparer());
                }
            }
        }

        /// <summary>
        /// Creates or updates scheduled notifications, each for a budget the caller owns or is
        /// listed on. Subject and body are regenerated from the notification type, replacing what
        /// the model carried. An existing notification must belong to the stated budget; a new one
        /// gets a daily recurrence and is saved at once. Disabled ones lose their scheduled event,
        /// and enabled ones are scheduled and their next run time stored.
        /// </summary>
        public void SaveBudgetScheduledNotifications(IEnumerable<BudgetScheduledNotificationModel> notificationModels)
        {
            const string MethodName = "SaveBudgetScheduledNotifications";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var user = authManager.CurrentUser;

                    notificationModels.ForEach(notificationModel =>
                    {
                        var budget = entities.BudgetEntities.Find(notificationModel.BudgetId);
                        if (budget == null)
                        {
                            throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                        }

                        AuthorizeBudgetUser(budget, user);

                        BudgetScheduledNotification entity;
                        string emailSubject;
                        string emailBody;

                        EmailFactory.CreateBudgetReminderEmail(notificationModel.NotificationType, GetAssignmentUri("{2}", "{3}").ToString(), out emailSubject, out emailBody);
                        notificationModel.EmailSubject = emailSubject;
                        notificationModel.EmailBody = emailBody;

                        // An Id above 0 marks an existing notification; 0 or below creates a new
                        // one.
                        if (notificationModel.Id > 0)
                        {
                            entity = entities.BudgetScheduledNotifications.Find(notificationModel.Id);
                            if (entity == null || entity.BudgetId != budget.Id)
                            {
                                throw new FaultException<BudgetScheduledNotificationNotFoundFault>(new BudgetScheduledNotificationNotFoundFault());
                            }

                            entity.EmailBody = notificationModel.EmailBody;
                            entity.EmailSubject = notificationModel.EmailSubject;
                            entity.Enabled = notificationModel.IsEnabled;
                            entity.NotificationTypeId = (int)notificationModel.NotificationType;
                            entity.NotificationTypeInterval = notificationModel.NotificationTypeInterval;
                            entity.Repeat = notificationModel.Repeat;
                            entity.RepeatFrequency = notificationModel.RepeatFrequency;
                        }
                        else
                        {
                            // The recurrence starts at the next local midnight converted to UTC:
                            // called at 15:30 local time, it starts at 00:00 local on the
                            // following day. The constructed DateTime has an unspecified kind,
                            // which ToUniversalTime treats as local.
                            var today = DateTime.Now;
                            var tomorrow = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0).AddDays(1);
                            notificationModel.SetRecurrence(RecurrenceType.Daily, tomorrow.ToUniversalTime());

                            entity = notificationModel.ToEntity();
                            budget.BudgetScheduledNotifications.Add(entity);

                            // Saved here so the new entity has its id before it is scheduled
                            // below.
                            entities.SaveChanges();
                        }

                        entity.Budget = budget;

                        // Later steps work on a model rebuilt from the entity, not on the caller's
                        // model.
                        notificationModel = entity.ToModel();
                        if (!notificationModel.IsEnabled)
                        {
                            ScheduledEventMaster.DeleteScheduledEvent(notificationModel.Id, nameof(BudgetScheduledNotificationJob));
                        }
                        else
                        {
                            // ScheduleEvent returns the model whose NextRunTime is then stored on
                            // the entity and saved at the end.
                            notificationModel = ScheduledEventMaster.ScheduleEvent(notificationModel, BudgetScheduledNotificationJob.BuildJob(notificationModel));
                            entity.NextRunTime = notificationModel.NextRunTime;
                        }
                    });

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Deletes a scheduled notification for an owner or user of its budget. The scheduled event
        /// is removed first, keyed by the notification id and the BudgetScheduledNotificationJob
        /// name, and the row afterwards.
        /// </summary>
        public void DeleteBudgetScheduledNotification(long budgetScheduledNotificationId)
        {
            const string MethodName = "DeleteBudgetScheduledNotification";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var user = authManager.CurrentUser;

                    var notification = entities.BudgetScheduledNotifications.Find(budgetScheduledNotificationId);
                    if (notification == null)
                    {
                        throw new FaultException<BudgetScheduledNotificationNotFoundFault>(new BudgetScheduledNotificationNotFoundFault());
                    }

                    var budget = entities.BudgetEntities.Find(notification.BudgetId);
                    AuthorizeBudgetUser(budget, user);

                    ScheduledEventMaster.DeleteScheduledEvent(notification.Id, nameof(BudgetScheduledNotificationJob));
                    entities.BudgetScheduledNotifications.Remove(notification);

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Enables or disables every scheduled notification of a budget, for its owner or any
        /// listed user. Enabling schedules a job for each notification from its model, disabling
        /// deletes each scheduled event, and the new Enabled flags are saved at the end.
        /// DeleteBudget calls this with false before removing a budget.
        /// </summary>
        public void ToggleBudgetScheduledNotifications(long budgetId, bool enable)
        {
            const string MethodName = "ToggleBudgetScheduledNotifications";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var user = authManager.CurrentUser;

                    var budget = entities.BudgetEntities.Find(budgetId);
                    if (budget == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetUser(budget, user);

                    budget.BudgetScheduledNotifications.ForEach(notification =>
                    {
                        var model = notification.ToModel();
                        notification.Enabled = enable;
                        if (enable)
                        {
                            ScheduledEventMaster.ScheduleEvent(model, BudgetScheduledNotificationJob.BuildJob(model));
                        }
                        else
                        {
                            ScheduledEventMaster.DeleteScheduledEvent(notification.Id, nameof(BudgetScheduledNotificationJob));
                        }
                    });

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Reloads a budget's dimension values from its data source and merges them into the stored
        /// dimensions, for the owner only. Values are matched by code: new ones are added, values
        /// gone from the source are flagged Removed rather than deleted, and dimensions absent from
        /// the budget are ignored.
        /// </summary>
        public void SyncDimensions(long budgetId)
        {
            const string MethodName = "SyncDimensions";

            using (new TraceActivity(MethodName, ClassName, MethodName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = GetCurrentBudgetOwnerAuthorizationManager(entities);

                    var budgetEntity = entities.BudgetEntities.Find(budgetId);
                    if (budgetEntity == null)
                    {
                        throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                    }

                    AuthorizeBudgetOwner(budgetEntity, authManager);

                    // The owner flag is passed as true, since the owner check above has passed.
                    var budget = budgetEntity.ToModel(authManager.CurrentUser.Id, true);

                    var dimensions = new List<DimensionModel>(budget.Dimensions);
                    // The stored GL account dimension is put first so its values are reloaded
                    // along with the others.
                    dimensions.Insert(0, budget.GLAccountDimension);

                    var settings = authManager.GetDataSourceSettings(
                        AuthorizationManager.DataSourceTarget.Internal,
                        budget.DataSource.Id.Value,
                        GetClientMachineName()).Decrypt();
                    LoadDimensionValues(dimensions, settings, budget.Company);

                    UpdateBudgetDimensions(dimensions, budgetEntity);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns true when no other budget has the same name ignoring case. A budgetId of 0
        /// checks a name for a budget not yet created; any other id must be a budget the caller
        /// owns and is excluded from the comparison. Renaming budget 7 to its own current name
        /// therefore returns true.
        /// </summary>
        public bool CheckBudgetNameUnique(long budgetId, string budgetName)
        {
            const string MethodName = "CheckBudgetNameUnique";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Budget Id: {0}, Budget Name: {1}", budgetId, budgetName))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    // The same permission test as GetCurrentBudgetOwnerAuthorizationManager,
                    // written out here.
                    if (!authManager.ToIdentity().HasWebPermission(PermissionType.EditBudgets))
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    if (budgetId != 0)
                    {
                        var budget = entities.BudgetEntities.Find(budgetId);
                        if (budget == null)
                        {
                            throw new FaultException<BudgetNotFoundFault>(new BudgetNotFoundFault());
                        }

                        AuthorizeBudgetOwner(budget, authManager);
                    }

                    return !entities.BudgetEntities.Any(b => b.Id != budgetId && b.Name.ToUpper() == budgetName.ToUpper());
                }
            }
        }

        /// <summary>
        /// Starts an entry batch: after the role and status rule of UploadExcelForm, the
        /// ChangedLastBatch flag of every staging number of the assignment is cleared.
        /// EndAssignmentEntryBatch then deletes each number whose flag is still clear, so the two
        /// calls bracket a batch in that order.
        /// </summary>
        public void StartAssignmentEntryBatch(long assignmentId)
        {
            const string MethodName = "StartAssignmentEntryBatch";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment Id: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, authManager.CurrentUser);

                    var isContributor = assignment.Contributors.FirstOrDefault()?.Id == authManager.CurrentUser.Id;
                    var isApprover = assignment.Approvers.FirstOrDefault()?.Id == authManager.CurrentUser.Id;
                    var isOwner = assignment.Form.Budget.Owner?.Id == authManager.CurrentUser.Id;

                    var status = (BudgetAssignmentStatus)assignment.Status;
                    var valid = (isContributor && (status == BudgetAssignmentStatus.Contribute || status == BudgetAssignmentStatus.DataEntry))
                        || (isApprover && status == BudgetAssignmentStatus.Review)
                        || (isOwner && status == BudgetAssignmentStatus.PendingApproval && assignment.IsExcelEntryRequired.Value);

                    if (!valid)
                    {
                        throw new FaultException<InvalidContributionAssignmentStatusFault>(
                            new InvalidContributionAssignmentStatusFault(status, isOwner && !isApprover));
                    }

                    assignment.StagingNumbers.ForEach(sn =>
                    {
                        sn.ChangedLastBatch = false;
                    });

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Ends a batch begun by StartAssignmentEntryBatch, checking the same roles and statuses
        /// again.
        /// </summary>
        public void EndAssignmentEntryBatch(long assignmentId)
        {
            const string MethodName = "EndAssignmentEntryBatch";

            using (new TraceActivity(MethodName, ClassName, MethodName, "Assignment Id: {0}", assignmentId))
            {
                using (var entities = new TelrirexServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    var assignment = entities.BudgetFormAssignments.Find(assignmentId);
                    if (assignment == null)
                    {
                        throw new FaultException<BudgetFormAssignmentNotFoundFault>(new BudgetFormAssignmentNotFoundFault());
                    }

                    AuthorizeAssignmentUser(assignment, authManager.CurrentUser);

                    var isContributor = assignment.Contributors.FirstOrDefault()?.Id == authManager.CurrentUser.Id;
                    var isApprover = assignment.Approvers.FirstOrDefault()?.Id == authManager.CurrentUser.Id;
                    var isOwner = assignment.Form.Budget.Owner?.Id == authManager.CurrentUser.Id;

                    var status = (BudgetAssignmentStatus)assignment.Status;
                    var valid = (isContributor && (status == BudgetAssignmentStatus.Contribute || status == BudgetAssignmentStatus.DataEntry))
                        || (isApprover && status == BudgetAssignmentStatus.Review)
                        || (isOwner && status == BudgetAssignmentStatus.PendingApproval && assignment.IsExcelEntryRequired.Value);

                    if (!valid)
                    {
                        throw new FaultException<InvalidContributionAssignmentStatusFault>(
                            new InvalidContributionAssignmentStatusFault(status, isOwner && !isApprover));
                    }

                    // Deletes every staging number whose ChangedLastBatch flag is still false;
                    // without a preceding StartAssignmentEntryBatch, numbers whose flag was
                    // already false are deleted as well.
                    entities.BudgetFormStagingNumbers.RemoveRange(assignment.StagingNumbers.Where(sn => !sn.ChangedLastBatch));

                    entities.SaveChanges();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends emails for the notifications a wrapped assignment has collected, only when SMTP
        /// and the given user's email settings are configured. The link points to the assignment on
        /// its budget's details page, and the text is localized with the client culture and
        /// timezone offset.
        /// </summary>
        private void SendAssignmentNotifications(TelrirexServiceEntities entities, BudgetNotifiableAssignment assignment, UserEntity user)
        {
            if (CanSendEmails(user))
            {
                var assignmentUri = GetAssignmentUri(assignment.BudgetId, assignment.Id);
                var emails = EmailFactory.CreateAssignmentEmails(assignment.GetNotifications(), new Localizer(GetClientCulture(), GetClientTimezoneOffset()), assignmentUri);
                SendEmailNotifications(entities, user, emails);
            }
        }

        /// <summary>
        /// Sends each assignment's notifications in turn, all gated on the same user.
        /// </summary>
        private void SendAssignmentNotifications(TelrirexServiceEntities entities, IEnumerable<BudgetNotifiableAssignment> assignments, UserEntity user)
        {
            foreach (var assignment in assignments)
            {
                SendAssignmentNotifications(entities, assignment, user);
            }
        }

        /// <summary>
        /// Depth of a node counted from the top along the ParentNode chain: null gives 0, a
        /// top-level node 1, its child 2, and so on.
        /// </summary>
        private int GetBudgetNodeDepth(BudgetStructureNode currentNode)
        {
            if (currentNode == null)
            {
                return 0;
            }

            if (currentNode.ParentNode == null)
            {
                return 1;
            }

            return this.GetBudgetNodeDepth(currentNode.ParentNode) + 1;
        }

        /// <summary>
        /// Height of a node's subtree: null gives 0, a node without children 1, otherwise one more
        /// than its highest child, so a node with a child that has its own child gives 3.
        /// </summary>
        private int GetBudgetNodeMaxChildDepth(BudgetStructureNode currentNode)
        {
            if (currentNode == null)
            {
                return 0;
            }

            if (currentNode.ChildNodes.Count() == 0)
            {
                return 1;
            }

            return currentNode.ChildNodes.Max(n => GetBudgetNodeMaxChildDepth(n) + 1);
        }

        /// <summary>
        /// Builds the caller's AuthorizationManager and requires the EditBudgets web permission.
        /// Owner-only operations start with it and then call AuthorizeBudgetOwner, which tests the
        /// permission again together with ownership.
        /// </summary>
        private AuthorizationManager GetCurrentBudgetOwnerAuthorizationManager(TelrirexServiceEntities entities)
        {
            var authManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

            if (!authManager.ToIdentity().HasWebPermission(PermissionType.EditBudgets))
            {
                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
            }

            return authManager;
        }

        /// <summary>
        /// Removes the assignments attached to the node and, depth first, each descendant node with
        /// its assignments; the node itself is left for the caller to remove.
        /// </summary>
        private void DeleteBudgetStructureNodeChildren(TelrirexServiceEntities entities, BudgetStructureNode node)
        {
            var nodeAssignments = entities.BudgetFormAssignments.Where(a => a.NodeId == node.Id);
            if (nodeAssignments.Count() > 0)
            {
                entities.BudgetFormAssignments.RemoveRange(nodeAssignments);
            }

            // Each child is emptied before it is removed, so deletion runs from the leaves
            // upwards.
            entities.BudgetStructureNodes.Where(n => n.ParentId == node.Id).ForEach(n =>
            {
                DeleteBudgetStructureNodeChildren(entities, n);
                entities.BudgetStructureNodes.Remove(n);
            });
        }

        /// <summary>
        /// Appends one form dimension per model, indexed 0, 1, 2 in list order with the given
        /// column flag. Filters [A, B] give A at 0 and B at 1, and columns [C] give C at 0. An
        /// unknown dimension id throws DimensionNotFoundFault with the model's name.
        /// </summary>
        private void AddFormDimensions(TelrirexServiceEntities entities, BudgetForm formEntity, List<DimensionModel> dimensionModels, bool isColumn = false)
        {
            var index = 0;
            foreach (var dimensionModel in dimensionModels)
            {
                var dimensionEntity = entities.Dimensions.Find(dimensionModel.Id);

                if (dimensionEntity == null)
                {
                    throw new FaultException<DimensionNotFoundFault>(new DimensionNotFoundFault(dimensionModel.Name));
                }

                formEntity.FormDimensions.Add(new BudgetFormDimension()
                {
                    Dimension = dimensionEntity,
                    Index = index++,
                    IsColumn = isColumn,
                });
            }
        }

        /// <summary>
        /// Copies an entry's amount onto a staging number and reports whether it changed; a change
        /// also clears Submitted. A null or equal amount changes nothing. Stored 100 with entry 150
        /// sets 150, clears Submitted and returns true; entry 100 returns false.
        /// </summary>
        private bool UpdateStagingNumber(TelrirexServiceEntities entities, BudgetFormStagingNumber currentStagedNumber, StagedEntry stagedEntry)
        {
            if (stagedEntry.Amount.HasValue)
            {
                if (currentStagedNumber.Amount != stagedEntry.Amount.Value)
                {
                    currentStagedNumber.Amount = stagedEntry.Amount.Value;
                    currentStagedNumber.Submitted = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces all Excel forms of the assignment's form with one built from the uploaded name
        /// and bytes, removing the old data rows explicitly.
        /// </summary>
        private void UpdateExcelForm(TelrirexServiceEntities entities, BudgetFormAssignment assignment, BudgetFormAssignmentFileModel excelFormModel)
        {
            // The collection is copied with ToList first, because removing entities can change
            // ExcelForms while it is being enumerated.
            assignment.Form.ExcelForms.Select(f => f).ToList().ForEach(f =>
            {
                entities.BudgetExcelFormData.Remove(f.Data);
                entities.BudgetExcelForms.Remove(f);
            });

            assignment.Form.ExcelForms.Add(new BudgetExcelForm()
            {
                Name = excelFormModel.Name,
                Data = new BudgetExcelFormData()
                {
                    Bytes = excelFormModel.AssignmentFileData,
                }
            });
        }

        /// <summary>
        /// Rebuilds a form's structure in place from the model. GL accounts go in model order with
        /// indexes from 0, filter and column dimensions through AddFormDimensions, then the
        /// selected dimension values. Each collection is cleared before refilling, and an unknown
        /// id throws before the caller's SaveChanges, so partial changes are not stored.
        /// </summary>
        private void UpdateFormStructure(TelrirexServiceEntities entities, BudgetForm form, BudgetFormModel formModel)
        {
            var index = 0;

            form.GLAccounts.Clear();
            foreach (var accountModel in formModel.GLAccounts)
            {
                var accountEntity = entities.DimensionValues.Find(accountModel.Id);
                if (accountEntity == null)
                {
                    throw new FaultException<DimensionValueNotFoundFault>(new DimensionValueNotFoundFault(accountModel.Value));
                }

                form.GLAccounts.Add(new BudgetFormGLAccount()
                {
                    DimensionValue = accountEntity,
                    Index = index++,
                });
            }

            form.FormDimensions.Clear();
            AddFormDimensions(entities, form, formModel.Filters, isColumn: false);
            AddFormDimensions(entities, form, formModel.Columns, isColumn: true);

            form.DimensionValues.Clear();
            foreach (var valueModel in formModel.DimensionValues)
            {
                var valueEntity = entities.DimensionValues.Find(valueModel.Id);
                if (valueEntity == null)
                {
                    throw new FaultException<DimensionValueNotFoundFault>(new DimensionValueNotFoundFault(valueModel.Value));
                }

                form.DimensionValues.Add(valueEntity);
            }
        }

        /// <summary>
        /// Builds an unsaved copy of a form for the new budget. GL accounts, form dimensions and
        /// selected values are remapped onto the new budget's dimensions by dimension and value id;
        /// anything not found is left out, while indexes and the column flag are kept. A regular
        /// form copies only its first assignment, with the new budget's node of the same NodeId, or
        /// null.
        /// </summary>
        private BudgetForm CopyBudgetForm(BudgetForm form, BudgetEntity budgetEntity, Dictionary<WorkItemDetail, bool> workItemDetails)
        {
            var formEntity = new BudgetForm()
            {
                Name = form.Name,
                IsTemplate = form.IsTemplate,
            };

            foreach (var account in form.GLAccounts)
            {
                var dimension = budgetEntity.Dimensions.FirstOrDefault(d => d.Id == account.DimensionValue.Dimension.Id);
                DimensionValue value;
                if ((value = dimension?.DimensionValues.FirstOrDefault(v => v.Id == account.DimensionValue.Id)) != null)
                {
                    formEntity.GLAccounts.Add(new BudgetFormGLAccount()
                    {
                        DimensionValue = value,
                        Index = account.Index,
                    });
                }
            }

            foreach (var filter in form.FormDimensions)
            {
                var dimension = budgetEntity.Dimensions.FirstOrDefault(d => d.Id == filter.Dimension.Id);
                if (dimension != null)
                {
                    formEntity.FormDimensions.Add(new BudgetFormDimension()
                    {
                        Dimension = dimension,
                        IsColumn = filter.IsColumn,
                        Index = filter.Index,
                    });
                }
            }

            foreach (var filterValue in form.DimensionValues)
            {
                var dimension = budgetEntity.Dimensions.FirstOrDefault(d => d.Id == filterValue.Dimension.Id);
                DimensionValue value;
                if ((value = dimension?.DimensionValues.FirstOrDefault(v => v.Id == filterValue.Id)) != null)
                {
                    formEntity.DimensionValues.Add(value);
                }
            }

            if (!form.IsTemplate)
            {
                var assignment = form.Assignments.FirstOrDefault();
                if (assignment != null)
                {
                    var node = budgetEntity.BudgetStructureNodes.FirstOrDefault(n => n.Id == assignment.NodeId);
                    formEntity.Assignments.Add(assignment.ToCopy(workItemDetails, node));
                }
            }

            return formEntity;
        }

        /// <summary>
        /// Classes data source settings: IsNavDataSource or IsBusinessCentralDataSource gives
        /// BudgetType.NAV, IsGpDataSource gives GP, anything else Excel. The NAV test comes first,
        /// so settings with both kinds of flag count as NAV.
        /// </summary>
        private BudgetType GetBudgetType(DataSourceSettings dataSourceSettings)
        {
            if (dataSourceSettings.IsNavDataSource ||
                dataSourceSettings.IsBusinessCentralDataSource)
            {
                return BudgetType.NAV;
            }

            if (dataSourceSettings.IsGpDataSource)
            {
                return BudgetType.GP;
            }

            return BudgetType.Excel;
        }

        /// <summary>
        /// Throws InvalidContributionAssignmentStatusFault unless the user may enter numbers in the
        /// assignment's current status, by the same rule written out in UploadExcelForm and the
        /// batch methods.
        /// </summary>
        private void ValidateUserCanContribute(long userId, BudgetFormAssignment assignment)
        {
            var isContributor = assignment.Contributors.FirstOrDefault()?.Id == userId;
            var isApprover = assignment.Approvers.FirstOrDefault()?.Id == userId;
            var isOwner = assignment.Form.Budget.Owner?.Id == userId;

            var status = (BudgetAssignmentStatus)assignment.Status;
            var valid = (isContributor && (status == BudgetAssignmentStatus.Contribute || status == BudgetAssignmentStatus.DataEntry))
                || (isApprover && status == BudgetAssignmentStatus.Review)
                || (isOwner && status == BudgetAssignmentStatus.PendingApproval && assignment.IsExcelEntryRequired.Value);

            if (!valid)
            {
                throw new FaultException<InvalidContributionAssignmentStatusFault>(
                    new InvalidContributionAssignmentStatusFault(status, isOwner && !isApprover));
            }
        }

        /// <summary>
        /// Emails are possible only when SMTP is configured and the given user's email settings are
        /// too.
        /// </summary>
        private bool CanSendEmails(UserEntity user)
        {
            return AreSmtpSettingsConfigured() && AreUserEmailSettingsConfigured(user);
        }

        /// <summary>
        /// Builds the budget details link from the TelrirexHubUrl setting, replacing its path;
        /// budget 42 gives the path Budget/Details/42.
        /// </summary>
        private Uri GetBudgetDetailsUri(long budgetId)
        {
            var path = $"Budget/Details/{budgetId}";
            var builder = new UriBuilder(ServiceSettings.Instance["TelrirexHubUrl"])
            {
                Path = path,
            };

            return builder.Uri;
        }

        /// <summary>
        /// Builds an assignment link: the budget details path plus view=1, tab=1 and the assignment
        /// id, and showComments=True when requested. Budget 7 and assignment 12 give
        /// Budget/Details/7?view=1&amp;tab=1&amp;id=12. The collection from ParseQueryString
        /// URL-encodes its values when turned into a string.
        /// </summary>
        private Uri GetAssignmentUri(string budgetId, string assignmentId, bool showComments = false)
        {
            var path = $"Budget/Details/{budgetId}";
            var builder = new UriBuilder(ServiceSettings.Instance["TelrirexHubUrl"])
            {
                Path = path,
            };

            var parameters = HttpUtility.ParseQueryString(string.Empty);
            parameters["view"] = "1";
            parameters["tab"] = "1";
            parameters["id"] = assignmentId;
            if (showComments)
            {
                parameters["showComments"] = true.ToString();
            }

            builder.Query = parameters.ToString();

            return builder.Uri;
        }

        /// <summary>
        /// Formats the numeric ids as strings and delegates to the string overload.
        /// </summary>
        private Uri GetAssignmentUri(long budgetId, long assignmentId, bool showComments = false)
        {
            return GetAssignmentUri(budgetId.ToString(), assignmentId.ToString(), showComments);
        }

        /// <summary>
        /// Rejects a name already used by a budget with a different id, compared upper-cased, and
        /// then a null or empty name.
        /// </summary>
        private void ValidateBudgetName(BudgetModel budget, TelrirexServiceEntities entities)
        {
            if (entities.BudgetEntities.Any(b => b.Id != budget.Id && b.Name.ToUpper() == budget.Name.ToUpper()))
            {
                throw new FaultException<BudgetNameConflictFault>(new BudgetNameConflictFault(budget.Name));
            }

            if (string.IsNullOrEmpty(budget.Name))
            {
                throw new FaultException<BudgetNameRequiredFault>(new BudgetNameRequiredFault());
            }
        }

        /// <summary>
        /// Requires the EditBudgets web permission and that the caller is the budget's owner; a
        /// budget without an owner fails the ownership test.
        /// </summary>
        private void AuthorizeBudgetOwner(BudgetEntity budgetEntity, AuthorizationManager authorizationManager)
        {
            if (!authorizationManager.ToIdentity().HasWebPermission(PermissionType.EditBudgets))
            {
                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
            }

            if (budgetEntity.Owner == null || budgetEntity.Owner.Id != authorizationManager.CurrentUser.Id)
            {
                throw new FaultException<BudgetOwnershipRequiredFault>(new BudgetOwnershipRequiredFault());
            }
        }

        /// <summary>
        /// Allows the owner, by OwnerId, or anyone in the budget's Users list; everyone else gets
        /// InadequatePrivilegesFault.
        /// </summary>
        private void AuthorizeBudgetUser(BudgetEntity budgetEntity, UserEntity userEntity)
        {
            if (budgetEntity.OwnerId != userEntity.Id && !budgetEntity.Users.Any(u => u.Id == userEntity.Id))
            {
                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
            }
        }

        /// <summary>
        /// Requires budget access first; the budget owner then passes for any assignment, while
        /// other users must be among the assignment's contributors or approvers.
        /// </summary>
        private void AuthorizeAssignmentUser(BudgetFormAssignment assignment, UserEntity userEntity)
        {
            AuthorizeBudgetUser(assignment.Form.Budget, userEntity);

            if (assignment.Form.Budget.Owner?.Id != userEntity.Id)
            {
                if (!assignment.Contributors.Any(u => u.Id == userEntity.Id) && !assignment.Approvers.Any(u => u.Id == userEntity.Id))
                {
                    throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                }
            }
        }

        /// <summary>
        /// Limits the tree to 10 levels: the new parent's depth plus the height of the node's
        /// subtree may not exceed 10. A parent at depth 8 with a node of height 2 totals 10 and
        /// passes; height 3 totals 11 and fails.
        /// </summary>
        private void ValidateBudgetStructureDepth(BudgetStructureNode parentNode, BudgetStructureNode node)
        {
            var parentNodeDepth = this.GetBudgetNodeDepth(parentNode);
            var nodeDepth = this.GetBudgetNodeMaxChildDepth(node);
            if ((parentNodeDepth + nodeDepth) > 10)
            {
                throw new FaultException<BudgetStructureNodeDepthLimitFault>(new BudgetStructureNodeDepthLimitFault());
            }
        }

        /// <summary>
        /// Converts period models into entities with a short Index counting from 0 in input order.
        /// Custom periods keep their name; others get the start date's full month name in the
        /// current culture, a space and the year. In an unchecked context the short index wraps
        /// negative after 32767 periods.
        /// </summary>
        private List<BudgetPeriod> GetBudgetPeriods(IEnumerable<BudgetPeriodModel> periodModels)
        {
            var periodEntities = new List<BudgetPeriod>();
            short index = 0;
            foreach (var period in periodModels)
            {
                periodEntities.Add(new BudgetPeriod
                {
                    Type = (short)period.PeriodType,
                    Index = index++,
                    Name = period.PeriodType == BudgetPeriodType.Custom ? period.Name : $"{period.StartDate.ToString("MMMM")} {period.StartDate.Year}",
                    StartDate = period.StartDate,
                    EndDate = period.EndDate,
                });
            }

            return periodEntities;
        }

        /// <summary>
        /// Its code matches the G/L ACCOUNT case in GetNavDimensionValues, so its values are read
        /// with that account query.
        /// </summary>
        private DimensionModel GetGLAccountDimension()
        {
            return new DimensionModel("G/L ACCOUNT", "G/L Account", true);
        }

        /// <summary>
        /// Reads a company's dimension list: NAV-type settings read dimension records, and every
        /// other budget type reads GP account segments.
        /// </summary>
        private List<DimensionModel> GetDimensions(DataSourceSettings settings, string company)
        {
            var dimensions = new List<DimensionModel>();

            if (GetBudgetType(settings) == BudgetType.NAV)
            {
                QueryDataSource(settings, company, dataSource =>
                {
                    dimensions.AddRange(GetNavDimensions(dataSource));
                });
            }
            else
            {
                QueryDataSource(settings, company, dataSource =>
                {
                    dimensions.AddRange(GetGpSegments(dataSource));
                });
            }

            return dimensions;
        }

        /// <summary>
        /// Opens a data source from the settings, opens the company, runs the callback and disposes
        /// the source. An InvalidCompanyException from OpenCompany becomes an InvalidCompanyFault
        /// naming the company; other errors pass through unchanged.
        /// </summary>
        private void QueryDataSource(DataSourceSettings settings, string company, Action<ITelrirexDataSource> executeQuery)
        {
            using (var dataSource = JetDataSourceFactory.CreateDataSource(DataSourceInfo.Create(settings)))
            {
                dataSource.Open();
                try
                {
                    dataSource.OpenCompany(company);
                }
                catch (InvalidCompanyException ex)
                {
                    throw new FaultException<InvalidCompanyFault>(new InvalidCompanyFault(ex.Company));
                }

                executeQuery(dataSource);
            }
        }

        /// <summary>
        /// Appends values to each dimension model's Values using one opened data source for all
        /// dimensions. Excel-type settings match neither branch, so their models keep whatever
        /// values they already have.
        /// </summary>
        private void LoadDimensionValues(IEnumerable<DimensionModel> dimensionModels, DataSourceSettings settings, string company)
        {
            if (GetBudgetType(settings) == BudgetType.NAV)
            {
                QueryDataSource(settings, company, dataSource =>
                {
                    // AddRange appends, so values are added to any the model already holds.
                    dimensionModels.ForEach(d => d.Values.AddRange(GetNavDimensionValues(dataSource, d)));
                });
            }
            else if (GetBudgetType(settings) == BudgetType.GP)
            {
                QueryDataSource(settings, company, dataSource =>
                {
                    dimensionModels.ForEach(d => d.Values.AddRange(GetGpSegmentValues(dataSource, d)));
                });
            }
        }

        /// <summary>
        /// Merges fresh dimension models into the budget's dimensions, matched by Code; dimensions
        /// not on the budget are skipped. Values are merged by UpdateBudgetDimensionValues, and
        /// stored values whose Code is missing from the fresh entity are flagged Removed. Stored
        /// codes A, B, C with fresh codes A, C, D update A and C, add D and flag B.
        /// </summary>
        private void UpdateBudgetDimensions(IEnumerable<DimensionModel> dimensions, BudgetEntity budget)
        {
            foreach (var dimension in dimensions)
            {
                var dimensionEntity = budget.Dimensions.FirstOrDefault(d => d.Code == dimension.Code);
                if (dimensionEntity != null)
                {
                    var updatedDimensionEntity = dimension.ToEntity();
                    UpdateBudgetDimensionValues(updatedDimensionEntity.DimensionValues, dimensionEntity.DimensionValues);
                    // Except compares by Code only and hashes the code string, so entity identity
                    // plays no part.
                    dimensionEntity.DimensionValues
                        .Except(updatedDimensionEntity.DimensionValues, new EqualityEvaluator<DimensionValue>((dv1, dv2) => dv1.Code == dv2.Code, dv => dv.Code.GetHashCode()))
                        .ForEach(rv => rv.Removed =true);
                }
            }
        }

        /// <summary>
        /// Merges fresh values into the stored collection by Code, recursing through children, and
        /// returns the merged entities in input order. A known code gets Code, Value, Index and
        /// Totaling copied and Removed cleared; an unknown code adds the fresh entity. Children are
        /// looked up in the same collection as their parents and attached under their merged
        /// parent.
        /// </summary>
        private IEnumerable<DimensionValue> UpdateBudgetDimensionValues(IEnumerable<DimensionValue> dimensionValues, ICollection<DimensionValue> budgetDimensionValues)
        {
            var updatedValues = new List<DimensionValue>();

            foreach (var value in dimensionValues)
            {
                var budgetValue = budgetDimensionValues.FirstOrDefault(dv => dv.Code == value.Code);
                if (budgetValue == null)
                {
                    budgetValue = value;
                    budgetDimensionValues.Add(budgetValue);
                }
                else
                {
                    budgetValue.Code = value.Code;
                    budgetValue.Value = value.Value;
                    budgetValue.Index = value.Index;
                    budgetValue.Totaling = value.Totaling;
                    budgetValue.Removed = false;
                }

                foreach (var child in UpdateBudgetDimensionValues(value.Children, budgetDimensionValues))
                {
                    // A child with the same code is taken out first, so each code appears once
                    // among the children and the merged child is appended at the end.
                    var duplicate = budgetValue.Children.FirstOrDefault(c => c.Code == child.Code);
                    if (duplicate != null)
                    {
                        budgetValue.Children.Remove(duplicate);
                    }

                    budgetValue.Children.Add(child);
                }

                updatedValues.Add(budgetValue);
            }

            return updatedValues;
        }

        #region Nav

        /// <summary>
        /// Reads a company's dimension records into models whose name falls back to the code when
        /// blank; rows with a blank code are skipped.
        /// </summary>
        private DimensionModel[] GetNavDimensions(ITelrirexDataSource dataSource)
        {
            var queryInfo = new QueryInfo(QueryTypes.Records, "348", new[] { 1.ToString(), 2.ToString() });

            var values = (object[,])dataSource.ExecuteQuery(queryInfo);
            var ret = new List<DimensionModel>();
            var rowCount = values.GetLength(0);
            for (var i = 0; i < rowCount; i++)
            {
                // Column 0 holds the code and column 1 the name, in the order the two fields are
                // requested above.
                var code = values[i, 0].ToString();
                var name = values[i, 1].ToString();

                if (!string.IsNullOrWhiteSpace(code))
                {
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        name = code;
                    }

                    var dimensionModel = new DimensionModel(code, name, false);

                    // Only dimensions that have values are kept.
                    var navDimensionValues = GetNavDimensionValues(dataSource, dimensionModel);
                    // The values fetched for this test are not attached to the model.
                    if (navDimensionValues.Any())
                    {
                        ret.Add(dimensionModel);
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Picks the query for a dimension's values. The G/L ACCOUNT code reads account records and
        /// shows values as code plus name; any other code reads values filtered by that code. Both
        /// request four fields in code, name, indentation, totaling order and turn off the default
        /// sort; QueryDimensionValues derives nesting from the order rows arrive in.
        /// </summary>
        private DimensionValueModel[] GetNavDimensionValues(ITelrirexDataSource dataSource, DimensionModel dimensionModel)
        {
            QueryInfo queryInfo;
            bool includeCodeInValue;

            switch (dimensionModel.Code)
            {
                case "G/L ACCOUNT":
                    queryInfo = new QueryInfo(QueryTypes.Records, "15", new[] { 1.ToString(), 2.ToString(), 19.ToString(), 34.ToString() });
                    queryInfo.ApplyDefaultSort = false;
                    includeCodeInValue = true;
                    break;

                default:
                    queryInfo = new QueryInfo(QueryTypes.Records, "349", new[] { 2.ToString(), 3.ToString(), 8.ToString(), 5.ToString() });
                    queryInfo.StringFilters.Add(1.ToString(), dimensionModel.Code);
                    queryInfo.ApplyDefaultSort = false;
                    includeCodeInValue = false;
                    break;
            }

            return QueryDimensionValues(dataSource, queryInfo, includeCodeInValue);
        }

        /// <summary>
        /// Turns the query rows into a forest of value models using an indentation stack. A row
        /// with a blank code is not added, yet its indentation still closes deeper open levels.
        /// With includeCodeInValue, code 1000 and name Cash become 1000 - Cash, and a blank name
        /// becomes the code alone.
        /// </summary>
        private DimensionValueModel[] QueryDimensionValues(ITelrirexDataSource dataSource, QueryInfo query, bool includeCodeInValue)
        {
            // Query must return code, name, indentation, totaling
            var valuesArray = (object[,])dataSource.ExecuteQuery(query);
            var valueStack = new Stack<DimensionValueIndentation>();
            var rowCount = valuesArray.GetLength(0);
            for (var i = 0; i < rowCount; i++)
            {
                // The indentation must arrive boxed as an int; unboxing any other numeric type
                // throws InvalidCastException.
                var indentation = (int)valuesArray[i, 2];
                // Attaches every open value deeper than this row's indentation to its parent
                // before the row itself is pushed.
                UnwindValueStack(valueStack, indentation);

                var code = valuesArray[i, 0].ToString();
                var name = valuesArray[i, 1].ToString();
                var totaling = valuesArray[i, 3].ToString();

                if (!string.IsNullOrWhiteSpace(code))
                {
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        name = code;
                    }

                    if (includeCodeInValue && name != code)
                    {
                        name = code + " - " + name;
                    }

                    valueStack.Push(new DimensionValueIndentation(new DimensionValueModel(code, name, totaling), indentation));
                }
            }

            // A final unwind to level 0 attaches everything still open, leaving only top-level
            // values on the stack.
            UnwindValueStack(valueStack, 0);

            // A Stack enumerates from the top, so Reverse restores row order; rows A(0), B(1),
            // C(2), D(1), E(0) return [A, E], with B and D under A and C under B.
            return valueStack.Select(dvs => dvs.DimensionValue).Reverse().ToArray();
        }

        /// <summary>
        /// Pops each value indented deeper than the target level and adds it to the children of the
        /// value below, recursing first so deeper values reach their own parents. The bottom entry
        /// is never popped. For row E(0) with stack A0, B1, D1: D is popped, the inner call pops B
        /// into A, then D is added to A, leaving A0.
        /// </summary>
        private void UnwindValueStack(Stack<DimensionValueIndentation> valueStack, int indentation)
        {
            var run = false;
            if (valueStack.Count > 1)
            {
                if (valueStack.Peek().Indentation > indentation)
                {
                    var previousValue = valueStack.Pop();
                    UnwindValueStack(valueStack, previousValue.Indentation - 1);
                    valueStack.Peek().DimensionValue.Children.Add(previousValue.DimensionValue);

                    // When the popped value's parent level is not the target, another pass
                    // follows; with stack A0, B1, C3 and target 0, C goes into B and the repeated
                    // pass puts B into A.
                    run = previousValue.Indentation - 1 != indentation;
                }
            }

            if (run)
            {
                UnwindValueStack(valueStack, indentation);
            }
        }

        /// <summary>
        /// Pairs a value model with the indentation of its row while it waits on the stack.
        /// </summary>
        private struct DimensionValueIndentation
        {
            public DimensionValueModel DimensionValue { get; }

            public int Indentation { get; }

            public DimensionValueIndentation(DimensionValueModel dimensionValue, int indentation)
            {
                this.DimensionValue = dimensionValue;
                this.Indentation = indentation;
            }
        }

        #endregion

        #region Gp

        /// <summary>
        /// Builds one model per GP account segment, numbered from 1. Name holds the plain segment
        /// number, which GetGpSegmentValues filters on, and Code holds a TagResources.Segment
        /// label. Segments that return no values are dropped.
        /// </summary>
        private DimensionModel[] GetGpSegments(ITelrirexDataSource dataSource)
        {
            var gpSchema = (GpDataSourceSchema)dataSource.Schema;
            var dimensionModels = new List<DimensionModel>();
            for (var i = 0; i < gpSchema.AccountSegmentCount; i++)
            {
                var dimensionName = (i + 1).ToString();
                var dimensionModel = new DimensionModel(string.Format(TagResources.Segment, dimensionName), dimensionName, false);

                var gpDimensionValues = GetGpSegmentValues(dataSource, dimensionModel);
                if (gpDimensionValues.Any())
                {
                    dimensionModels.Add(dimensionModel);
                }
            }

            return dimensionModels.ToArray();
        }

        private DimensionValueModel[] GetGpSegmentValues(ITelrirexDataSource dataSource, DimensionModel dimensionModel)
        {
            // The segment number is matched as a string filter against the model's Name.
            var queryInfo = new QueryInfo(QueryTypes.Records, "GL40200", new[] { "SGMNTID", "DSCRIPTN" });
            queryInfo.StringFilters.Add("SGMTNUMB", dimensionModel.Name);

            return QuerySegmentValues(dataSource, queryInfo);
        }

        /// <summary>
        /// Reads a flat list of code and description rows, skipping blank codes, with no hierarchy
        /// and empty totaling. Code 100 with name Sales gives 100 - Sales, while a blank name or
        /// one equal to the code ignoring case gives just 100.
        /// </summary>
        private DimensionValueModel[] QuerySegmentValues(ITelrirexDataSource dataSource, QueryInfo query)
        {
            var valuesArray = (object[,])dataSource.ExecuteQuery(query);

            var dimensionValueModels = new List<DimensionValueModel>();
            var rowCount = valuesArray.GetLength(0);

            for (var i = 0; i < rowCount; i++)
            {
                var code = valuesArray[i, 0].ToString();
                var name = valuesArray[i, 1].ToString();

                if (!string.IsNullOrWhiteSpace(code))
                {
                    name = string.IsNullOrWhiteSpace(name) || code.Equals(name, StringComparison.OrdinalIgnoreCase) ? code : code + " - " + name;
                    var dimension = new DimensionValueModel(code, name, string.Empty);
                    dimensionValueModels.Add(dimension);
                }
            }

            return dimensionValueModels.ToArray();
        }

        #endregion

        #endregion
    }
}
