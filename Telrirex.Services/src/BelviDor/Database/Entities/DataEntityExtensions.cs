using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Telrirex.Services;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using Identity = Telrirex.Services.Shared.Models.Identity;

namespace BelviDor.Database.Entities
{
    /// <summary>
    /// Static and internal, so these extensions apply only inside this assembly, wherever the
    /// BelviDor.Database.Entities namespace is imported.
    /// </summary>
    internal static class DataEntityExtensions
    {
        /// <summary>
        /// Builds the model for one value and, when includeChildren is true, for its whole subtree.
        /// Passing false gives the node alone with an empty Children list. Once the walk starts,
        /// nested calls use the default true, so every level below the first is loaded as well.
        /// </summary>
        public static DimensionValueModel ToModel(this DimensionValue dimensionValue, bool includeChildren = true)
        {
            if (dimensionValue == null)
                throw new ArgumentNullException("dimensionValue");

            var dimensionValueModel = new DimensionValueModel(dimensionValue.Id, dimensionValue.Code, dimensionValue.Value, dimensionValue.Totaling, dimensionValue.Removed);

            if (includeChildren)
                dimensionValueModel.Children.AddRange(dimensionValue.Children.OrderBy(c => c.Index).Select(c => c.ToModel()));

            return dimensionValueModel;
        }

        /// <summary>
        /// Turns a dimension model and its value tree into a new entity graph. Ids are copied from
        /// the models as they are. Removed is not set on any value entity, so the values keep that
        /// property's default.
        /// </summary>
        public static Dimension ToEntity(this DimensionModel dimensionModel)
        {
            if (dimensionModel == null)
                throw new ArgumentNullException("dimensionModel");

            var dimension = new Dimension { Id = dimensionModel.Id, Code = dimensionModel.Code, Name = dimensionModel.Name, IsMainAccount = dimensionModel.IsMainAccount };

            // The lambda calls itself, so it is declared null first and assigned afterwards. Every
            // node at every depth is added to dimension.DimensionValues, and is also linked to its
            // parent through Children.
            Func<DimensionValueModel, int, DimensionValue> convertValue = null;
            convertValue = (dimensionValueModel, currentIndex) =>
            {
                // DimensionId comes from the dimension model, not from the value model, so every
                // value in the tree is tied to the dimension being built.
                var entity = new DimensionValue { Id = dimensionValueModel.Id, DimensionId = dimensionModel.Id, Code = dimensionValueModel.Code, Value = dimensionValueModel.Value, Index = currentIndex, Totaling = dimensionValueModel.Totaling };
                // The value goes into the flat list before its children are converted, so
                // DimensionValues ends up in pre-order: a root, then its whole subtree, then the
                // next root.
                dimension.DimensionValues.Add(entity);
                // Each child list is indexed from 0 on its own. For example, two roots get 0 and
                // 1, and each root's children also start at 0.
                var childIndex = 0;
                entity.Children.AddRange(dimensionValueModel.Children.Select(c => convertValue(c, childIndex++)));
                return entity;
            };

            var index = 0;
            // Roots are numbered 0, 1, 2 in the order of dimensionModel.Values. The entity that
            // convertValue returns is not used here, because the root has already been added to
            // DimensionValues inside the lambda.
            dimensionModel.Values.ForEach(v => convertValue(v, index++));

            return dimension;
        }

        /// <summary>
        /// Maps only the dimension's own fields, and the model it returns has no values. Callers
        /// that need values add them afterwards, as the budget form conversion does with the form's
        /// chosen values.
        /// </summary>
        public static DimensionModel ToModel(this Dimension dimension)
        {
            if (dimension == null)
                throw new ArgumentNullException("dimension");

            return new DimensionModel(dimension.Id, dimension.Code, dimension.Name, dimension.IsMainAccount);
        }

        /// <summary>
        /// Makes a separate copy of a dimension and its value tree. Ids, codes, values and Totaling
        /// are kept. DimensionId and Removed are not set on the copied values.
        /// </summary>
        public static Dimension ToCopy(this Dimension dimension)
        {
            if (dimension == null)
                throw new ArgumentNullException("dimension");

            var copy = new Dimension { Id = dimension.Id, Code = dimension.Code, Name = dimension.Name, IsMainAccount = dimension.IsMainAccount };

            Func<DimensionValue, int, DimensionValue> copyValue = null;
            copyValue = (dimensionValue, currentIndex) =>
            {
                var entity = new DimensionValue { Id = dimensionValue.Id, Code = dimensionValue.Code, Value = dimensionValue.Value, Index = currentIndex, Totaling = dimensionValue.Totaling };
                copy.DimensionValues.Add(entity);
                var childIndex = 0;
                // The source children are entities, so they are sorted by their stored Index
                // before numbering. For example, children stored with Index 3 and 7 become 0 and 1
                // in the copy.
                entity.Children.AddRange(dimensionValue.Children.OrderBy(v => v.Index).Select(c => copyValue(c, childIndex++)));
                return entity;
            };

            var index = 0;
            // Only roots start the walk, and children are reached through the recursion, so each
            // value is copied exactly once. Stored Index order is kept, but the numbers are packed
            // again starting from 0.
            dimension.DimensionValues.Where(d => d.Parent == null).OrderBy(v => v.Index).ForEach(v => copyValue(v, index++));

            return copy;
        }

        /// <summary>
        /// Maps only Id, Name and IsTemplate. Assignments, dimensions and GL accounts on the model
        /// are not carried onto the entity.
        /// </summary>
        public static BudgetForm ToEntity(this BudgetFormModel form)
        {
            if (form == null)
                throw new ArgumentNullException("form");

            return new BudgetForm
            {
                Id = form.Id,
                Name = form.Name,
                IsTemplate = form.IsTemplate
            };
        }

        /// <summary>
        /// Builds a form model. The summary fields are always filled: node, default assignment,
        /// completion type, and the comma-joined names of GL accounts, columns and filters. The
        /// full dimension lists are filled only when loadDimensions is true.
        /// </summary>
        public static BudgetFormModel ToModel(this BudgetForm formEntity, bool loadDimensions = false)
        {
            if (formEntity == null)
                throw new ArgumentNullException("formEntity");

            // The three assignment fields come from the first assignment alone. With no
            // assignments, NodeId is null, DefaultAssignmentId is 0 and CompletionType is the enum
            // value 0. Each name list is joined in Index order. For example, GL accounts with
            // Index 1 and 0 and codes 4000 and 1000 give "1000, 4000".
            var formModel = new BudgetFormModel(formEntity.Id, formEntity.Name, formEntity.IsTemplate)
            {
                NodeId = formEntity.Assignments?.FirstOrDefault()?.NodeId,
                DefaultAssignmentId = formEntity.Assignments?.FirstOrDefault()?.Id ?? 0,
                CompletionType = (CompletionType)(formEntity.Assignments?.FirstOrDefault()?.CompletionType ?? 0),
                GlAccountNames = string.Join(", ", formEntity.GLAccounts.OrderBy(gl => gl.Index).Select(gl => gl.DimensionValue.Code)),
                ColumnNames = string.Join(", ", formEntity.FormDimensions.Where(fd => fd.IsColumn).OrderBy(fd => fd.Index).Select(fd => fd.Dimension.Name)),
                FilterNames = string.Join(", ", formEntity.FormDimensions.Where(fd => !fd.IsColumn).OrderBy(fd => fd.Index).Select(fd => fd.Dimension.Name))
            };

            if (loadDimensions)
            {
                // GL accounts are converted with includeChildren false, so each appears as a
                // single value without its subtree.
                formModel.GLAccounts.AddRange(formEntity.GLAccounts.OrderBy(gl => gl.Index).Select(gl => gl.DimensionValue.ToModel(false)));

                // Form dimensions are visited in Index order, and that order is kept separately in
                // Columns and in Filters. For example, a column at Index 0, a filter at 1 and a
                // column at 2 give Columns in the order 0, 2 and Filters with 1.
                foreach (var dimension in formEntity.FormDimensions.OrderBy(fd => fd.Index))
                {
                    var dimensionModel = dimension.Dimension.ToModel();
                    // Values are grouped per dimension through DimensionId. Each column or filter
                    // holds only this form's chosen values, not the whole dimension.
                    dimensionModel.Values.AddRange(formEntity.DimensionValues.Where(v => v.DimensionId == dimension.DimensionId).Select(v => v.ToModel()));
                    if (dimension.IsColumn)
                        formModel.Columns.Add(dimensionModel);
                    else
                        formModel.Filters.Add(dimensionModel);
                }

                // The same values are also listed flat on the form model, whatever their
                // dimension, and each is converted together with its children.
                foreach (var value in formEntity.DimensionValues)
                {
                    formModel.DimensionValues.Add(value.ToModel());
                }
            }

            return formModel;
        }

        /// <summary>
        /// Builds a budget entity from the model. Periods, users, dimensions and structure nodes
        /// are not mapped here; only the overall date range is taken from the periods.
        /// </summary>
        public static BudgetEntity ToEntity(this BudgetModel budget, long ownerId, DateTime createdDate)
        {
            if (budget == null)
                throw new ArgumentNullException("budget");

            return new BudgetEntity
            {
                Id = budget.Id,
                Name = budget.Name,
                Description = budget.Description,
                OwnerId = ownerId,
                DataSourceId = budget.DataSource.Id.Value,
                Company = budget.Company,
                StartDate = budget.Periods.FirstOrDefault()?.StartDate ?? new DateTime(),
                EndDate = budget.Periods.LastOrDefault()?.EndDate ?? new DateTime(),
                CreatedDate = createdDate
            };
        }

        /// <summary>
        /// Builds the budget model as seen by userId, with ownership and access flags and the
        /// periods in order. Dimensions and the structure tree are added only when
        /// includeAssociatedModels is true.
        /// </summary>
        public static BudgetModel ToModel(this BudgetEntity budgetEntity, long userId, bool includeAssociatedModels = false)
        {
            if (budgetEntity == null)
                throw new ArgumentNullException("budgetEntity");

            // DataSource must be loaded. Its Type is cast straight to DataSourceType.
            var dataSourceModel = new DataSourceModel(budgetEntity.DataSource.Id, budgetEntity.DataSource.Name, (DataSourceType) budgetEntity.DataSource.Type);
            var dataSourceSettings = budgetEntity.DataSource.Settings;
            // A missing owner becomes -1, which no user Id matches, so access then depends only on
            // budget membership.
            var ownerId = budgetEntity.OwnerId ?? -1;

            // The owner counts as authorized even when not listed in Users. For example, with
            // OwnerId 5 and Users {7}, user 5 is owner and authorized, user 7 is authorized only,
            // and user 9 is neither.
            var budget = new BudgetModel(budgetEntity.Id, budgetEntity.Name, budgetEntity.Description, dataSourceModel,
                budgetEntity.Company, budgetEntity.CreatedDate)
            {
                IsCurrentUserOwner = ownerId == userId,
                IsCurrentUserAuthorized = ownerId == userId || budgetEntity.Users.Any(u => u.Id == userId)
            };

            // Periods are added in the order of their stored Index.
            foreach (var period in budgetEntity.Periods.OrderBy(p => p.Index))
            {
                budget.Periods.Add(new BudgetPeriodModel(period.Id, (BudgetPeriodType)period.Type, period.Name, period.StartDate, period.EndDate));
            }

            if (includeAssociatedModels)
            {
                // A main-account dimension becomes GLAccountDimension. If more than one is
                // flagged, the last one visited wins. Both kinds are converted without their
                // values.
                foreach (var dimension in budgetEntity.Dimensions)
                {
                    if (dimension.IsMainAccount)
                        budget.GLAccountDimension = dimension.ToModel();
                    else
                        budget.Dimensions.Add(dimension.ToModel());
                }

                // Only roots are converted here. Each root's subtree is found by ParentId inside
                // the node conversion, which searches the budget's whole node list.
                foreach (var node in budgetEntity.BudgetStructureNodes.Where(n => n.ParentId == null).OrderBy(n => n.OrderNumber))
                {
                    budget.BudgetStructureNodes.Add(node.ToModel(budgetEntity.BudgetStructureNodes));
                }
            }

            return budget;
        }

        public static BudgetType GetBudgetType(this BudgetEntity budgetEntity)
        {
            if (budgetEntity == null)
                throw new ArgumentNullException("budgetEntity");

            // Only Gp-family data sources produce Loading budgets. A missing data source, or a
            // missing type, means Manual.
            return (budgetEntity.DataSource?.Type != null && DataSourceSettings.IsDataSourceTypeGp((DataSourceType)budgetEntity.DataSource.Type)) ? BudgetType.Loading : BudgetType.Manual;
        }

        /// <summary>
        /// Copies a tree of structure nodes, given as a flat collection, into the budget. Roots are
        /// the nodes with no ParentId, and deeper levels are reached only through each node's
        /// ChildNodes. A node that has a ParentId but is not listed in any copied parent's
        /// ChildNodes is therefore not copied.
        /// </summary>
        public static void CopyStructureNodes(this BudgetEntity budget, ICollection<BudgetStructureNode> nodes)
        {
            if (budget == null)
                throw new ArgumentNullException("budget");

            if (nodes == null)
                throw new ArgumentNullException("nodes");

            // Each root and its whole subtree are added to budget.BudgetStructureNodes flat, and
            // are also linked through ChildNodes. Ids are kept, and CreatedDate is reset to now.
            nodes.Where(n => n.ParentId == null).OrderBy(n => n.OrderNumber).ForEach(n =>
            {
                // addNode is declared before it is assigned, so that its lambda can call itself
                // for each child.
                Func<BudgetStructureNode, BudgetStructureNode> addNode = null;

                // BudgetId and ParentId are not set on the copies. A copy is tied to the budget
                // through BudgetStructureNodes and to its parent through ChildNodes.
                var node = new BudgetStructureNode
                {
                    Id = n.Id,
                    Name = n.Name,
                    OrderNumber = n.OrderNumber,
                    CreatedDate = DateTime.UtcNow
                };

                budget.BudgetStructureNodes.Add(node);

                addNode = childNode =>
                {
                    var copyNode = new BudgetStructureNode
                    {
                        Id = childNode.Id,
                        Name = childNode.Name,
                        OrderNumber = childNode.OrderNumber,
                        CreatedDate = DateTime.UtcNow
                    };

                    budget.BudgetStructureNodes.Add(copyNode);
                    // Children are visited in OrderNumber order, but their OrderNumber values are
                    // copied as they are rather than renumbered, unlike the dimension copies
                    // above.
                    copyNode.ChildNodes.AddRange(childNode.ChildNodes.OrderBy(c => c.OrderNumber).Select(c => addNode(c)));
                    return copyNode;
                };

                node.ChildNodes.AddRange(n.ChildNodes.OrderBy(c => c.OrderNumber).Select(c => addNode(c)));
            });
        }

        /// <summary>
        /// Adds to the budget one copy of each source notification whose type has a template. Id,
        /// BudgetId, LastRunTime, NextRunTime and ErrorStatus are not set on the copies.
        /// </summary>
        public static void CopyScheduledNotifications(this BudgetEntity budget,
            BudgetScheduledNotificationModel[] notificationTemplates,
            ICollection<BudgetScheduledNotification> notifications)
        {
            if (budget == null)
                throw new ArgumentNullException("budget");

            if (notificationTemplates == null)
                throw new ArgumentNullException("notificationTemplates");

            if (notifications == null)
                throw new ArgumentNullException("notifications");

            notifications.ForEach(n =>
            {
                // A notification is copied only if a template of the same type exists. The subject
                // and body always come from the template, and the schedule comes from the source
                // notification.
                var notificationModel =
                    notificationTemplates.FirstOrDefault(t => (int)t.NotificationType == n.NotificationTypeId);

                if (notificationModel != null)
                {
                    var copyNotification = new BudgetScheduledNotification
                    {
                        EmailBody = notificationModel.EmailBody,
                        EmailSubject = notificationModel.EmailSubject,
                        Enabled = n.Enabled,
                        NotificationTypeId = n.NotificationTypeId,
                        NotificationTypeInterval = n.NotificationTypeInterval,
                        Repeat = n.Repeat,
                        RepeatFrequency = n.RepeatFrequency,
                        Recurrence = n.Recurrence,
                        RecurrenceTypeId = n.RecurrenceTypeId,
                        TimeZone = n.TimeZone
                    };

                    budget.BudgetScheduledNotifications.Add(copyNotification);
                }
                
            });
        }

        /// <summary>
        /// Builds an assignment model with amounts, status, people, the form and its filter values.
        /// userId only decides HasUnreadComments, which keeps its default when userId is null.
        /// </summary>
        public static BudgetFormAssignmentModel ToModel(this BudgetFormAssignment assignment,
            long? userId = null, bool loadFormDimensions = false)
        {
            if (assignment == null)
                throw new ArgumentNullException("assignment");

            // Only the first contributor and the first approver are used. With none, ContributorId
            // or ApproverId becomes -1, and Contributor is null.
            var contributor = assignment.Contributors.FirstOrDefault();
            var approver = assignment.Approvers.FirstOrDefault();
            var owner = assignment.Form?.Budget?.Owner;
            // RemainingBudgetingAmount subtracts every staged amount from the allotted amount. For
            // example, 1000 with staging rows of 200 and 300 leaves 500. LastSubmission is the
            // latest operation timestamp among the budget numbers, or null when there are none.
            // SpecifyKind only labels the stored deadline as UTC and does not shift it. Form must
            // be loaded, because the form conversion throws on null.
            var assignmentModel = new BudgetFormAssignmentModel
            {
                Id = assignment.Id,
                Name = assignment.Name,
                Instructions = assignment.Instructions,
                BudgetingAmount = assignment.BudgetingAmount,
                RemainingBudgetingAmount = assignment.BudgetingAmount - assignment.StagingNumbers.Sum(sn => sn.Amount),
                Deadline = DateTime.SpecifyKind(assignment.Deadline, DateTimeKind.Utc),
                LastSubmission = assignment.BudgetNumbers.OrderByDescending(bn => bn.Operation.Timestamp).FirstOrDefault()
                    ?.Operation.Timestamp,
                LastAutoSave = assignment.LastAutoSave,
                Status = (BudgetAssignmentStatus) assignment.Status,
                FormId = assignment.FormId,
                ContributorId = contributor?.Id ?? -1,
                Contributor = contributor?.ToIdentity(),
                ApproverId = approver?.Id ?? -1,
                BudgetId = assignment.Form?.Budget?.Id ?? -1,
                BudgetName = assignment.Form?.Budget?.Name ?? string.Empty,
                EntryType = (EntryType) assignment.EntryType,
                CompletionType = (CompletionType) assignment.CompletionType,
                Form = assignment.Form.ToModel(loadFormDimensions),
                NodeId = assignment.NodeId,
                IsExcelEntryRequired = assignment.IsExcelEntryRequired ?? false
            };

            // For example, if the user last viewed at 10:00, a comment posted at 09:30 counts as
            // read and one posted at 10:05 makes HasUnreadComments true.
            if (userId != null)
            {
                // A comment is unread if it was posted after this user's last view. A user who has
                // never viewed the assignment sees every comment as unread.
                assignmentModel.HasUnreadComments = assignment.BudgetComments.Any(c => c.PostedDate > (
                                                        assignment.BudgetCommentViews.FirstOrDefault(v =>
                                                            v.UserId == userId.Value)?.LastViewed ??
                                                        DateTime.MinValue));
            }

            // The approver and the owner are the single users of their roles.
            if (approver != null)
                assignmentModel.Approvers.Add(approver.ToIdentity());
            if (owner != null)
                assignmentModel.Owners.Add(owner.ToIdentity());

            // Each filter dimension of the form gives one pair: the dimension's Name, and the
            // Value of the first form value with that DimensionId, or an empty string when there
            // is none. With no form, the whole chain is skipped.
            assignment.Form?.FormDimensions.Where(d => !d.IsColumn).ForEach(d => assignmentModel.FormFilters.Add(new KeyValuePair<string, string>(d.Dimension.Name, assignment.Form?.DimensionValues.FirstOrDefault(v => v.DimensionId == d.DimensionId)?.Value ?? string.Empty)));
            // Files are listed by Id, name and assignment Id only. Their contents are not put on
            // the model.
            assignmentModel.Files.AddRange(assignment.Files.Select(f => new BudgetFormAssignmentFileModel(f.Id, f.Name, f.AssignmentId)));
            return assignmentModel;
        }

        /// <summary>
        /// Creates a new assignment for another structure node. Name, completion type and the Excel
        /// flag always carry over. Instructions, amount, people and attachments carry over only
        /// when their workItemDetails flag is true. Status, deadline, entry type and auto-save time
        /// start fresh.
        /// </summary>
        public static BudgetFormAssignment ToCopy(this BudgetFormAssignment assignment,
            Dictionary<WorkItemDetail, bool> workItemDetails, BudgetStructureNode node)
        {
            if (assignment == null)
                throw new ArgumentNullException("assignment");

            if (workItemDetails == null)
                throw new ArgumentNullException("workItemDetails");

            // The keys AssignmentMessage, BudgetAllocation and Attachments are always read.
            // UsersAndGroups is read unless the completion type is OwnerApprovalUploadOwner. A
            // missing key throws KeyNotFoundException. Status becomes New for
            // OwnerApprovalUploadOwner and Unassigned for any other completion type. EntryType is
            // always reset to Web, and the deadline is computed from the current UTC time.
            var assignmentCopy = new BudgetFormAssignment
            {
                Name = assignment.Name,
                LastAutoSave = DateTime.UtcNow,
                Deadline = DateUtility.ToNextHalfHourIncrement(DateTime.UtcNow),
                CompletionType = assignment.CompletionType,
                Status = assignment.CompletionType == (short)CompletionType.OwnerApprovalUploadOwner ? (short)BudgetAssignmentStatus.New : (short)BudgetAssignmentStatus.Unassigned,
                EntryType = (short) EntryType.Web,
                IsExcelEntryRequired = assignment.IsExcelEntryRequired,
                Instructions = workItemDetails[WorkItemDetail.AssignmentMessage] ? assignment.Instructions : string.Empty,
                BudgetingAmount = workItemDetails[WorkItemDetail.BudgetAllocation] ? assignment.BudgetingAmount : decimal.Zero,
                BudgetStructureNode = node
            };

            // The workItemDetails dictionary must contain the keys Assignees, Files, Instructions
            // and PlanningAmount, or indexing it throws. Assignees are always carried over for
            // OwnerApprovalUploadOwner.
            if (assignment.CompletionType == (short) CompletionType.OwnerApprovalUploadOwner || workItemDetails[WorkItemDetail.UsersAndGroups])
            {
                // Only the first contributor and the first approver are kept, each in a
                // one-element array. The same user entity instances are referenced, not copied.
                var contributor = assignment.Contributors.FirstOrDefault();
                var approver = assignment.Approvers.FirstOrDefault();

                if (contributor != null)
                    assignmentCopy.Contributors = new[] { contributor };

                if (approver != null)
                    assignmentCopy.Approvers = new[] { approver };
            }

            if (workItemDetails[WorkItemDetail.Attachments])
                assignmentCopy.Files.AddRange(assignment.Files.Select(f => new BudgetFormAssignmentFile{Name = f.Name, BudgetFormAssignmentFileData = new BudgetFormAssignmentFileData{Data = f.BudgetFormAssignmentFileData.Data} }));

            return assignmentCopy;
        }

        /// <summary>
        /// Converts a node and, when nodeEntities is given, its whole subtree found by ParentId.
        /// With null nodeEntities, the node comes back with no children.
        /// </summary>
        public static BudgetStructureNodeModel ToModel(this BudgetStructureNode node, IEnumerable<BudgetStructureNode> nodeEntities)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            var nodeModel = new BudgetStructureNodeModel(node.Id, node.Name, node.BudgetId, node.ParentId, node.OrderNumber, DateTime.SpecifyKind(node.CreatedDate, DateTimeKind.Utc));

            // Children are found by ParentId among all the nodes of the budget. The cost is
            // quadratic in the number of nodes.
            nodeEntities?.Where(f => f.ParentId == nodeModel.Id).OrderBy(c => c.OrderNumber).ForEach(c =>
            {
                nodeModel.ChildNodes.Add(c.ToModel(nodeEntities));
            });

            return nodeModel;
        }

        /// <summary>
        /// Builds a new dashboard entity graph with one page entity per model page, each holding
        /// the serialized visuals that belong to it.
        /// </summary>
        public static DashboardEntity ToEntity(this Dashboard dashboard)
        {
            if (dashboard == null)
                throw new ArgumentNullException("dashboard");

            //Cannot handle where we are passed a dashboard with no pages.
            if(dashboard.Pages.Count == 0)
                throw new InvalidOperationException("The dashboard contains no pages and is therefore invalid.");

            var dashboardEntity = new DashboardEntity();

            // Without an Id on the model, the entity keeps its default Id.
            if (dashboard.Id.HasValue)
                dashboardEntity.Id = dashboard.Id.Value;

            dashboardEntity.DataSourceId = dashboard.DataSourceId;
            dashboardEntity.Description = dashboard.Description;
            dashboardEntity.Cube = dashboard.Cube;
            dashboardEntity.ImageBytes = dashboard.ImageByteString;
            // Filters are stored as JSON text, and the dashboard ToModel reads them back with
            // FromJson.
            dashboardEntity.Filters = dashboard.Filters.ToJson();
            dashboardEntity.Height = dashboard.Height;
            dashboardEntity.Width = dashboard.Width;
            dashboardEntity.GridSize = dashboard.GridSize;
            dashboardEntity.Theme = dashboard.Theme;
            dashboardEntity.ModifiedDate = dashboard.ModifiedDate;
            dashboardEntity.IsShared = dashboard.IsShared;
            dashboardEntity.Version = dashboard.Version;
            dashboardEntity.UpdateDataSourceRequired = dashboard.UpdateDataSourceRequired;

            // A lock is recorded only as the locking user's Id. With no lock or no locking user,
            // LockingUserId keeps its default.
            if (dashboard.DashboardLock != null && dashboard.DashboardLock.LockingUser != null)
                dashboardEntity.LockingUserId = dashboard.DashboardLock.LockingUser.Id;

            dashboardEntity.Name = dashboard.Name;

            // Visuals with an empty PageId, or with PageId equal to the first page, go to the
            // first page. Every other visual goes only to the page whose Id matches its PageId.
            var defaultPageId = dashboard.Pages.First().Id;

            dashboardEntity.Pages.Clear();

            //Handling visuals in the odd scenario where they are not assigned to a page, should never occur, but we'll default them to the first available page as is done elsewhere.
            foreach (var page in dashboard.Pages)
            {
                // This overload sets no DashboardId. The page is tied to its dashboard by being
                // added to Pages.
                var pageEntity = page.ToEntity();
                var currentPage = page;
                // Because && binds tighter than ||, the test reads (empty or first-page PageId,
                // while on the first page) or PageId equals this page. For pages A (first) and B,
                // visuals with an empty PageId or A go to A, and visuals with B go to B. A visual
                // whose PageId matches no page is added to no page.
                foreach (var visual in dashboard.Visuals.Where(v => (v.PageId == Guid.Empty || v.PageId == defaultPageId) && currentPage.Id == defaultPageId || v.PageId == currentPage.Id))
                {
                    // PageId is written back onto the model, so that visuals which had an empty
                    // PageId now point at the first page.
                    visual.PageId = currentPage.Id;
                    pageEntity.Visuals.Add(visual.ToEntity());
                }

                dashboardEntity.Pages.Add(pageEntity);
            }

            return dashboardEntity;
        }

        /// <summary>
        /// Builds a DashboardInfo for one user: pages in OrderId order, the modified date labelled
        /// UTC, the lock type relative to currentUser, and filters parsed from the stored JSON.
        /// Visuals are not converted here.
        /// </summary>
        public static DashboardInfo ToModel(this DashboardEntity dashboardEntity, UserEntity currentUser)
        {
            if (dashboardEntity == null)
                throw new ArgumentNullException("dashboardEntity");

            if (currentUser == null)
                throw new ArgumentNullException("currentUser");

            var model = new DashboardInfo(dashboardEntity.DataSourceId, dashboardEntity.Id, dashboardEntity.Name, dashboardEntity.Cube, dashboardEntity.Description)
            {
                ImageByteString = dashboardEntity.ImageBytes,
                Height = dashboardEntity.Height,
                Width = dashboardEntity.Width,
                GridSize = dashboardEntity.GridSize,
                Theme = dashboardEntity.Theme,
                IsShared = dashboardEntity.IsShared,
                Version = dashboardEntity.Version,
                UpdateDataSourceRequired = dashboardEntity.UpdateDataSourceRequired
            };

            model.Pages.AddRange(dashboardEntity.Pages.OrderBy(page => page.OrderId).Select(page => page.ToModel()));
            model.ModifiedDate = DateTime.SpecifyKind(dashboardEntity.ModifiedDate, DateTimeKind.Utc);

            if (dashboardEntity.LockingUser != null)
            {
                // For example, with LockingUser Id 4, user 4 sees CurrentUser and every other user
                // sees OtherUser. Without a locking user, the model's lock is left as its
                // constructor set it.
                model.DashboardLock.Type = currentUser.Id == dashboardEntity.LockingUser.Id ? DashboardLockType.CurrentUser : DashboardLockType.OtherUser;
                model.DashboardLock.LockingUser = dashboardEntity.LockingUser.ToModel();
            }

            // A null or empty Filters column leaves the filter list empty and is not parsed.
            if (!string.IsNullOrEmpty(dashboardEntity.Filters))
            {
                model.Filters.AddRange(dashboardEntity.Filters.FromJson<Collection<StringFilterPair>>());
            }

            return model;
        }

        /// <summary>
        /// The page Guid is stored in its string form, which the page ToModel turns back with
        /// Guid.Parse. DashboardId is set here so that the page can join a dashboard that is
        /// already stored.
        /// </summary>
        public static DashboardPageEntity ToEntity(this DashboardPage page, long dashboardId)
        {
            if (page == null)
                throw new ArgumentNullException("page");

            return new DashboardPageEntity { Id = page.Id.ToString(), Name = page.Name, OrderId = page.OrderId, DashboardId = dashboardId };
        }

        /// <summary>
        /// Same mapping as the overload above, but without DashboardId. It is used for pages added
        /// through a new dashboard's Pages collection.
        /// </summary>
        public static DashboardPageEntity ToEntity(this DashboardPage page)
        {
            if (page == null)
                throw new ArgumentNullException("page");

            return new DashboardPageEntity { Id = page.Id.ToString(), Name = page.Name, OrderId = page.OrderId };
        }

        public static DashboardPage ToModel(this DashboardPageEntity page)
        {
            if (page == null)
                throw new ArgumentNullException("page");

            // Guid.Parse throws FormatException when the stored Id is not a valid Guid string.
            return new DashboardPage(Guid.Parse(page.Id), page.Name, page.OrderId);
        }

        /// <summary>
        /// Resolves the settings with no user and no machine. IsDefault is not set, user override
        /// rows match only a null User, and machine rows never match because the machine name is
        /// null.
        /// </summary>
        public static DataSourceSettings ToModel(this DataSource dataSource)
        {
            return dataSource.ToModel(null, null);
        }

        /// <summary>
        /// Builds the settings model in three steps. TryCreateSettings makes the shell from the
        /// entity's type, LoadDataSourceSettings resolves each stored setting's value for this user
        /// and machine, and each resolved setting is then placed either flat or in the named
        /// collection it belongs to.
        /// </summary>
        public static DataSourceSettings ToModel(this DataSource dataSource, UserEntity user, string machine)
        {
            if (dataSource == null)
                throw new ArgumentNullException("dataSource");

            DataSourceSettings settings;
            // A data source whose Type is not a defined DataSourceType yields null, and its
            // settings are not read.
            if (TryCreateSettings(dataSource, user, out settings))
            {
                foreach (var setting in LoadDataSourceSettings(dataSource, user, machine))
                {
                    // The stored scope travels with the resolved value, so a User or Machine
                    // scoped setting keeps its scope on the model even when the shared value was
                    // used.
                    var settingValue = new SettingValue<string>(setting.Value, (SettingScope)setting.Scope);

                    if (!string.IsNullOrEmpty(setting.CollectionName))
                    {
                        // A collection is created the first time its name appears. For example,
                        // settings Host and Port that both name collection Nodes give one Nodes
                        // collection holding two values.
                        if (!settings.SettingCollections.Contains(setting.CollectionName))
                            settings.SettingCollections.Add(new SettingCollection<string>(setting.CollectionName));

                        settings.SettingCollections[setting.CollectionName].Values.Add(new Setting<string>(setting.Name, settingValue, setting.IsEncrypted));
                    }
                    else
                    {
                        settings.Settings.Add(new Setting<string>(setting.Name, settingValue, setting.IsEncrypted));
                    }
                }

                // Indexing "Server" requires that a Gp data source always has a flat (not
                // collection) setting with that name.
                if (dataSource.Type == (int)DataSourceType.GreatPlains)
                    settings.IsDoubleHopDataSource = IsDoubleHop(settings.Settings["Server"].Value, machine);
            }

            return settings;
        }

        /// <summary>
        /// A full update with no user or machine. IsShared is taken from the model, every value is
        /// written to the shared column, and no user's default data source is changed.
        /// </summary>
        public static IEnumerable<Setting> Update(this DataSource dataSource, DataSourceSettings settings)
        {
            return dataSource.Update(settings, null, null, true);
        }

        /// <summary>
        /// Writes the model onto the data source and returns the settings that were detached
        /// because the model no longer names them. With updateAll true, the shared definition is
        /// being saved, so IsShared and each setting's scope may change. With false, it is a
        /// per-user save: scopes are kept, and User or Machine scoped values go into override rows.
        /// </summary>
        public static IEnumerable<Setting> Update(this DataSource dataSource, DataSourceSettings settings, UserEntity user, string machine, bool updateAll)
        {
            if (dataSource == null)
                throw new ArgumentNullException("dataSource");

            if(settings == null)
                throw new ArgumentNullException("settings");

            if (settings.Id.HasValue)
            {
                // A model that carries an Id must refer to this same data source. A model without
                // an Id is accepted as it is.
                if(settings.Id.Value != dataSource.Id)
                    throw new ArgumentException("The settings id must match that of the data source being updated.");
            }

            // Name is always overwritten, even on a per-user update.
            dataSource.Name = settings.Name;
            
            if(updateAll)
                dataSource.IsShared = settings.IsShared;

            // The default data source is a per-user choice. It is recorded only on per-user
            // updates, never when the shared definition is saved.
            if (user != null && settings.IsDefault && !updateAll)
                user.DefaultDataSource = dataSource;

            var settingNames = dataSource.UpdateDataSource(settings, user, machine, updateAll);

            // Collect the removed settings into a list before deleting them, so that the Settings
            // collection is not changed while it is being enumerated. The removed settings are
            // returned so the caller can delete them from the store.
            var removedSettings = dataSource.Settings.Where(setting => !settingNames.Contains(setting.Name)).ToList();
            removedSettings.ForEach(s => dataSource.Settings.Remove(s));

            return removedSettings;
        }

        /// <summary>
        /// Builds a new data source entity from the model. Flat settings are added first, then each
        /// collection's settings with CollectionName set, each one converted by ConvertSetting.
        /// </summary>
        public static DataSource ToEntity(this DataSourceSettings settings, UserEntity user = null, string machine = null)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            var dataSource = new DataSource { Name = settings.Name, Type = (int)settings.Type, IsShared = settings.IsShared };

            // Without an Id on the model, the entity keeps its default Id.
            if (settings.Id != null)
                dataSource.Id = settings.Id.Value;

            foreach (var setting in settings.Settings)
            {
                var s = ConvertSetting(setting, user, machine);
                dataSource.Settings.Add(s);
            }

            foreach (var setCollections in settings.SettingCollections)
            {
                foreach (var setting in setCollections.Values)
                {
                    var s = ConvertSetting(setting, user, machine);
                    // CollectionName is set after conversion, because ConvertSetting is not given
                    // the collection.
                    s.CollectionName = setCollections.Name;
                    dataSource.Settings.Add(s);
                }
            }

            return dataSource;
        }

        /// <summary>
        /// Only Id, Name and the parent's Id are mapped. A folder with no ParentFolder gets a null
        /// ParentId.
        /// </summary>
        public static FolderEntity ToEntity(this Folder model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            return new FolderEntity {Id = model.Id, Name = model.Name, ParentId = model.ParentFolder?.Id};
        }

        /// <summary>
        /// The given folder is marked as the current one, so its direct children are always loaded.
        /// recursive decides whether deeper levels are loaded too.
        /// </summary>
        public static Folder ToModel(this FolderEntity folderEntity, JetServiceEntities entities, AuthorizationManager authorizationManager,
            IEnumerable<FolderEntity> folderEntities, IEnumerable<ReportEntity> reportEntities, bool isRoot, bool recursive)
        {
            return folderEntity.ToModel(entities, authorizationManager, folderEntities, reportEntities, isRoot, true, recursive);
        }

        /// <summary>
        /// Collects every descendant of a folder, not just its direct children, by matching
        /// ParentId in the flat folderEntities list. Each level is appended before its own children
        /// are searched. For A with children B and C, where B has child D, the list becomes B, C,
        /// D. The list passed in is the one returned, and anything already in it stays at the
        /// front.
        /// </summary>
        public static List<FolderEntity> GetChildFolderEntities(this FolderEntity folderEntity,
            List<FolderEntity> childFolderEntities, List<FolderEntity> folderEntities)
        {
            if (folderEntity == null)
                throw new ArgumentNullException("folderEntity");

            if (childFolderEntities == null)
                throw new ArgumentNullException("childFolderEntities");

            if (folderEntities == null)
                throw new ArgumentNullException("folderEntities");

            var tempList = folderEntities.Where(f => f.ParentId.HasValue && f.ParentId.Value == folderEntity.Id).ToList();

            if (tempList.Any())
            {
                childFolderEntities.AddRange(tempList);
                foreach (var unproccessedFolderEntity in tempList)
                {
                    unproccessedFolderEntity.GetChildFolderEntities(childFolderEntities, folderEntities);
                }
            }

            return childFolderEntities;
        }

        /// <summary>
        /// Builds the path from the top folder down by recursing up through ParentFolder first,
        /// then adding this folder's name and a slash. For Root &gt; Sales &gt; East the result is
        /// "Root/Sales/East/".
        /// </summary>
        public static string GetFolderPath(this FolderEntity folderEntity, string folderPath = null)
        {
            if (folderEntity == null)
                throw new ArgumentNullException("folderEntity");

            if (folderPath == null)
                folderPath = string.Empty;

            if (folderEntity.ParentFolder != null)
                folderPath = GetFolderPath(folderEntity.ParentFolder, folderPath);

            // A folder with a null or empty name adds nothing. An unnamed top folder above Sales
            // and East therefore gives "Sales/East/".
            if (!string.IsNullOrEmpty(folderEntity.Name))
                return folderPath + folderEntity.Name + "/";

            return folderPath;
        }

        /// <summary>
        /// Builds an Identity of type Group and adds each of the group's web permissions, cast to
        /// PermissionType.
        /// </summary>
        public static Identity ToModel(this GroupEntity group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            var identity = new Identity(group.Id, group.Domain, group.Name, (SecurityLevel)group.Type, group.CanCreateDataSources, IdentityType.Group, null, group.EmailAddress, uuid: group.Uuid);
            group.GroupWebPermissions.ForEach(p => identity.WebPermissions.Add((PermissionType) p.PermissionType));
            return identity;
        }

        /// <summary>
        /// Builds a new user entity from a user identity. Id, Uuid, permissions, CeipUserId and
        /// CeipOptIn are not copied, and a group identity is rejected.
        /// </summary>
        public static UserEntity ToUser(this Identity identity)
        {
            if (identity == null)
                throw new ArgumentNullException();

            if (identity.Type == IdentityType.Group)
                throw new ArgumentException("The specified user is really a group.");

            return new UserEntity
            {
                Name = identity.Name,
                Domain = identity.Domain,
                DomainId = identity.DomainId,
                Type = (int)identity.SecurityLevel,
                CanCreateDataSources = identity.CanCreateDataSources,
                FullName = identity.FullName,
                EmailAddress = identity.EmailAddress,
                O365EmailAddress = identity.O365EmailAddress
            };
        }

        /// <summary>
        /// Builds a new group entity from a group identity, and a user identity is rejected. Only
        /// name, domain, domain Id, security level, data source permission and email address are
        /// copied.
        /// </summary>
        public static GroupEntity ToGroup(this Identity identity)
        {
            if (identity == null)
                throw new ArgumentNullException();

            if (identity.Type == IdentityType.User)
                throw new ArgumentException("The specified group is really a user.");

            return new GroupEntity 
            {
                Name = identity.Name, 
                DomainId = identity.DomainId, 
                Domain = identity.Domain,
                Type = (int)identity.SecurityLevel, 
                CanCreateDataSources = identity.CanCreateDataSources,
                EmailAddress = identity.EmailAddress
            };
        }

        /// <summary>
        /// Reloads each entity from the database, replacing any unsaved changes to it. ToList reads
        /// the whole sequence before any reload runs.
        /// </summary>
        public static void Refresh(this JetServiceEntities entityContext, IEnumerable<object> collectionToRefresh)
        {
            foreach (var entity in collectionToRefresh.ToList())
            {
                entityContext.Entry(entity).Reload();
            }
        }

        /// <summary>
        /// Single-entity form of the method above. Reload queries the database for this one entity.
        /// </summary>
        public static void Refresh(this JetServiceEntities entityContext, object entity)
        {
            entityContext.Entry(entity).Reload();
        }

        /// <summary>
        /// Casts the context to IObjectContextAdapter to reach the ObjectContext behind it.
        /// </summary>
        public static ObjectContext GetObjectContext(this JetServiceEntities entityContext)
        {
            return ((IObjectContextAdapter) entityContext).ObjectContext;
        }

        /// <summary>
        /// Updates a stored dashboard in place from the model and saves at once. Scalar fields are
        /// copied first, then every page is deleted and rebuilt with its visuals, and SaveChanges
        /// then writes it all. IsShared is not changed here.
        /// </summary>
        public static void UpdateDashboard(this JetServiceEntities entities, Dashboard dashboardToSave)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            if (dashboardToSave == null)
                throw new ArgumentNullException("dashboardToSave");

            // The dashboard must already exist, because the result of Find is used without a null
            // check.
            var dashboardToUpdate = entities.DashboardEntities.Find(dashboardToSave.Id);
            dashboardToUpdate.DataSourceId = dashboardToSave.DataSourceId;
            dashboardToUpdate.Cube = dashboardToSave.Cube;
            dashboardToUpdate.Description = dashboardToSave.Description;
            dashboardToUpdate.Filters = dashboardToSave.Filters.ToJson();
            dashboardToUpdate.Height = dashboardToSave.Height;
            dashboardToUpdate.ImageBytes = dashboardToSave.ImageByteString;

            // DashboardLock must be set on the model. With no locking user, the stored
            // LockingUserId is left as it was.
            if(dashboardToSave.DashboardLock.LockingUser != null)
                dashboardToUpdate.LockingUserId = dashboardToSave.DashboardLock.LockingUser.Id;
            
            dashboardToUpdate.Name = dashboardToSave.Name;
            dashboardToUpdate.Theme = dashboardToSave.Theme;
            dashboardToUpdate.Width = dashboardToSave.Width;
            dashboardToUpdate.GridSize = dashboardToSave.GridSize;
            dashboardToUpdate.ModifiedDate = dashboardToSave.ModifiedDate;
            dashboardToUpdate.Version = dashboardToSave.Version;
            dashboardToUpdate.UpdateDataSourceRequired = dashboardToSave.UpdateDataSourceRequired;

            // Old pages are deleted and rebuilt, and visuals are attached again from the model.
            entities.DashboardPageEntities.RemoveRange(dashboardToUpdate.Pages);
            // New pages carry the stored dashboard's Id explicitly.
            dashboardToUpdate.Pages.AddRange(dashboardToSave.Pages.Select(page => page.ToEntity(dashboardToUpdate.Id)));

            // The first saved page is the default. A dashboard with no pages throws here.
            var defaultPageId = Guid.Parse(dashboardToUpdate.Pages.First().Id);
            // Visuals are added in model order, so each page keeps the relative order of its
            // visuals.
            foreach (var visual in dashboardToSave.Visuals)
            {
                //Special Handling for bootstrapping dashboards that see this due to not setting visual board ids properly during developmental stages before release.
                if(visual.PageId == Guid.Empty)
                    visual.PageId = defaultPageId;

                // First throws if a visual names a page that is not in the saved pages.
                dashboardToUpdate.Pages.First(p => Guid.Parse(p.Id) == visual.PageId).Visuals.Add(visual.ToEntity());
            }

            // One SaveChanges call writes the field changes, the page deletions and the new pages
            // and visuals together.
            entities.SaveChanges();
        }

        /// <summary>
        /// Turns a comma-separated address line into EmailAddress objects, giving each address the
        /// display name of the first user stored with it. Every user row is read to build the
        /// lookup. For two fragments where only the first matches a user, the result is that user's
        /// entry, with the stored spelling of the address, then an unnamed entry for the second.
        /// Empty fragments are kept as empty addresses.
        /// </summary>
        public static IEnumerable<EmailAddress> GetEmailAddresses(this JetServiceEntities entities, string addressLine)
        {
            var emailAddresses = new List<EmailAddress>();
            // Addresses are matched ignoring case, and the first user with a given address wins.
            var addresses = new Dictionary<string, EmailAddress>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var user in entities.UserEntities)
            {
                // Blank addresses are skipped, and a later user whose address differs only in case
                // is ignored. The display name is FullName unless it is null, otherwise Name.
                if(!string.IsNullOrWhiteSpace(user.EmailAddress) && !addresses.ContainsKey(user.EmailAddress))
                    addresses.Add(user.EmailAddress, new EmailAddress(user.FullName ?? user.Name, user.EmailAddress));
            }

            // Fragments are not trimmed, so " a@b" does not match "a@b". An unmatched fragment
            // becomes an address with no name.
            foreach (var addressFragment in addressLine.Split(","))
            {
                if (addresses.ContainsKey(addressFragment))
                    emailAddresses.Add(addresses[addressFragment]);
                else
                    emailAddresses.Add(new EmailAddress(string.Empty, addressFragment));
            }

            return emailAddresses;
        }

        /// <summary>
        /// Returns null when no user has this Id.
        /// </summary>
        public static UserEntity FindUser(this JetServiceEntities entities, long id)
        {
            return entities.UserEntities.FirstOrDefault(u => u.Id == id);
        }

        /// <summary>
        /// Case is ignored by upper-casing both sides, and the first matching group is returned.
        /// </summary>
        public static GroupEntity FindGroup(this JetServiceEntities entities, string name, string domain)
        {
            return entities.GroupEntities.FirstOrDefault(g => domain.ToUpper() == g.Domain.ToUpper() && name.ToUpper() == g.Name.ToUpper());
        }

        public static GroupEntity FindGroup(this JetServiceEntities entities, long id)
        {
            return entities.GroupEntities.FirstOrDefault(g => g.Id == id);
        }

        /// <summary>
        /// True when FindGroup finds a group with this Id.
        /// </summary>
        public static bool GroupExists(this JetServiceEntities entities, long id)
        {
            return entities.FindGroup(id) != null;
        }

        /// <summary>
        /// Asks the authorization manager whether its current user may access the report, then
        /// passes that flag and that user to the private conversion.
        /// </summary>
        public static Report ToModel(this ReportEntity reportEntity, JetServiceEntities entities,
            AuthorizationManager authorizationManager, ScheduledTaskEntity scheduledTaskEntity = null, bool defaultReportOptions = false)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            if (authorizationManager == null)
                throw new ArgumentNullException("authorizationManager");

            var userHasAccess = authorizationManager.UserHasAccess(reportEntity);

            return reportEntity.ToModel(entities, authorizationManager.CurrentUser, userHasAccess, scheduledTaskEntity, defaultReportOptions);
        }

        public static ReportVersionEntity CurrentVersion(this ReportEntity report)
        {
            if (report == null)
                throw new ArgumentNullException("report");

            // The current version is the one with the highest Version number. A report with no
            // versions throws.
            var currentVersion = report.Versions.OrderByDescending(v => v.Version).FirstOrDefault();

            if (currentVersion == null)
                throw new InvalidOperationException("No report versions exist for the report: '" + report.Name + "'.");

            return currentVersion;
        }

        /// <summary>
        /// sortOrder is stored as Sort, which orders the options when versions and runs are read
        /// back.
        /// </summary>
        public static ReportOptionEntity ToEntity(this ReportOption reportOption, short sortOrder)
        {
            if (reportOption == null)
                throw new ArgumentNullException("reportOption");

            return new ReportOptionEntity
            {
                Id = reportOption.Id,
                Title = reportOption.Title,
                Value = reportOption.Value,
                HasLookup = reportOption.HasLookup,
                IsDataSource = reportOption.IsDataSource,
                Sort = sortOrder
            };
        }

        /// <summary>
        /// Numbers the options 0, 1, 2 in enumeration order, so Sort keeps the caller's order. The
        /// counter is a short.
        /// </summary>
        public static ICollection<ReportOptionEntity> ToEntities(this IEnumerable<ReportOption> reportOptions)
        {
            if (reportOptions == null)
                throw new ArgumentNullException("reportOptions");
            var sortOrder = (short)0;
            var reportOptionEntities = new List<ReportOptionEntity>();
            foreach (var reportOption in reportOptions)
            {
                reportOptionEntities.Add(reportOption.ToEntity(sortOrder++));
            }

            return reportOptionEntities;
        }

        /// <summary>
        /// Null entries are skipped, and a null collection gives an empty list. IsDataSource is
        /// always false in the result, whatever the entity holds.
        /// </summary>
        public static ICollection<ReportOption> ToModel(this ICollection<ReportOptionEntity> reportOptionEntities)
        {
            var reportOptions = new List<ReportOption>();

            if (reportOptionEntities != null)
            {
                foreach (var reportOption in reportOptionEntities)
                {
                    if (reportOption != null)
                    {
                        var modelOption = new ReportOption(reportOption.Id, reportOption.Title, reportOption.Value, reportOption.HasLookup, false);
                        reportOptions.Add(modelOption);
                    }
                }
            }

            return reportOptions;
        }

        /// <summary>
        /// Builds run info with the runner's display name, the runtime labelled UTC, and the
        /// options ordered by their option's Sort. ExceptionInfo is parsed only when one is stored.
        /// User and ReportVersion must be loaded, and the display name uses FullName unless it is
        /// null.
        /// </summary>
        public static ReportRunInfo ToModel(this ReportRun reportRun, ScheduledTaskEntity scheduledTaskEntity = null)
        {
            if (reportRun == null)
                throw new ArgumentNullException("reportRun");

            ExceptionInfo exceptionInfo = null;
            if (reportRun.ExceptionInfo != null)
            {
                exceptionInfo = ExceptionInfo.Parse(reportRun.ExceptionInfo);
            }

            var userName = reportRun.User.FullName ?? reportRun.User.Name;
            var status = (ReportStatus)reportRun.Status;
            var runtime = DateTime.SpecifyKind(reportRun.Runtime, DateTimeKind.Utc);
            // presetTaskName is null when no task is given.
            var presetTaskName = scheduledTaskEntity?.Name;
            var runInfo = new ReportRunInfo(reportRun.Id, reportRun.ReportVersion.Version, userName, reportRun.ScheduledTaskId, status, runtime, reportRun.Duration, exceptionInfo, reportRun.Logged, presetTaskName);

            // Each option takes its metadata from the option definition and its value from the
            // run.
            runInfo.Options.AddRange(reportRun.Options.OrderBy(o => o.Option.Sort).Select(o => new ReportOption(o.Option.Id, o.Option.Title, o.Value, o.Option.HasLookup, o.Option.IsDataSource)));

            return runInfo;
        }

        /// <summary>
        /// Builds a version model with publisher, last run and options. Option values come from the
        /// version. Unless defaultReportOptions is true, each value is then replaced by the user's
        /// saved value for that option Id.
        /// </summary>
        public static ReportVersion ToModel(this ReportVersionEntity version, JetServiceEntities entities, UserEntity user, ScheduledTaskEntity scheduledTaskEntity = null, bool defaultReportOptions = false)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            if (entities == null)
                throw new ArgumentNullException("entities");

            if (user == null)
                throw new ArgumentNullException("user");

            ExceptionInfo exceptionInfo = null;
            if (version.ExceptionInfo != null)
            {
                exceptionInfo = ExceptionInfo.Parse(version.ExceptionInfo);
            }
            
            var status = (ReportVersionStatus)version.Status;
            // The publisher name falls back to Name when FullName is null, and to an empty string
            // when there is no publisher.
            var publisher = version.Publisher != null ? (version.Publisher.FullName ?? version.Publisher.Name) : string.Empty;
            // PublishTime must have a value, or .Value throws.
            var publishTime = DateTime.SpecifyKind(version.PublishTime.Value, DateTimeKind.Utc);
            // The last run is looked up for this user and, when a task is given, for that task.
            // When there is none, runInfo stays null.
            var runInfoEntity = version.LastRun(entities, user, scheduledTaskEntity);
            var runInfo = runInfoEntity?.ToModel(scheduledTaskEntity);
            var reportVersion = new ReportVersion(version.Id, version.Version, version.ReportId, publisher, publishTime,
                status, exceptionInfo, version.FileExtension, runInfo);
            reportVersion.Options.AddRange(version.Options.OrderBy(o => o.Sort).Select(o => new ReportOption(o.Id, o.Title, o.Value, o.HasLookup, o.IsDataSource)));

            //If this is not a preset it is a default report for which we must grab any values associated with this user.
            if (defaultReportOptions == false)
            {
                foreach (var option in reportVersion.Options)
                {
                    // Matched by option Id. For example, a version option with Id 12 and value
                    // East, plus a user row for option 12 with West, gives West.
                    var userOption = user.UserReportOptions.FirstOrDefault(o => o.OptionId == option.Id);
                    if (userOption != null)
                    {
                        option.Value = userOption.Value;
                    }
                }
            }
            return reportVersion;
        }

        /// <summary>
        /// Returns this user's most recent run of this version by Runtime, or null when there is
        /// none.
        /// </summary>
        public static ReportRun LastRun(this ReportVersionEntity reportVersion, JetServiceEntities entities, UserEntity user, ScheduledTaskEntity scheduledTaskEntity = null)
        {
            if (reportVersion == null)
                throw new ArgumentNullException("reportVersion");

            if (entities == null)
                throw new ArgumentNullException("entities");

            if (user == null)
                throw new ArgumentNullException("user");

            var reportRuns = entities.ReportRuns.Where(h => h.ReportVersionId == reportVersion.Id && h.UserId == user.Id);

            // With no task, runs from the preset are excluded. With a task, only that task's runs
            // count.
            if(scheduledTaskEntity == null)
                reportRuns = reportRuns.Where(h => h.ScheduledTaskId == null || h.Status != (int)ReportStatus.RanOnPreset);
            else
                reportRuns = reportRuns.Where(h => h.ScheduledTaskId == scheduledTaskEntity.Id);

            // For example, take a 09:00 run from a task with status RanOnPreset and an 08:00 run
            // with no task. Without a task, 08:00 is returned. With that task, 09:00 is returned.
            return reportRuns.OrderByDescending(v => v.Runtime).FirstOrDefault();
        }

        /// <summary>
        /// Carries each user's saved prompt values from the old version to the new one, matched by
        /// option title. A value moves only when the title is unique among the new version's
        /// options and the user has exactly one saved value with that title on the old version. Old
        /// rows are not removed. For titles Region, Region and Year, only Year can carry over.
        /// </summary>
        public static void MigrateUserReportOptions(this ReportVersionEntity newVersion, ReportVersionEntity oldVersion, IEnumerable<UserEntity> reportUsers)
        {
            if (newVersion == null)
                throw new ArgumentNullException("newVersion");

            if (oldVersion == null)
                throw new ArgumentNullException("oldVersion");

            if (reportUsers == null)
                throw new ArgumentNullException("reportUsers");

            foreach (var reportUser in reportUsers)
            {
                //Any report which does not have matching titles cannot have its prompt values carried forward.
                var reportUserOptions = reportUser.UserReportOptions.Where(o => o.ReportOption.ReportVersionId == oldVersion.Id);

                foreach (var option in newVersion.Options)
                {
                    // The count runs over all the new options for each option, so a title shared
                    // by two options excludes both of them.
                    if (newVersion.Options.Count(o => o.Title == option.Title) == 1)
                    {
                        var reportUserOption =
                            reportUserOptions.FirstOrDefault(o => o.ReportOption.Title == option.Title);

                        if (reportUserOption != null &&
                            reportUserOptions.Count(o => o.ReportOption.Title == option.Title) == 1)
                        {
                            reportUser.UserReportOptions.Add(new UserReportOption
                            {
                                ReportOption = option,
                                Value = reportUserOption.Value
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each task's option values for the new version, using the same title rule as
        /// MigrateUserReportOptions. Unlike that method, every new option gets a row, falling back
        /// to the new version's own value.
        /// </summary>
        public static void CreateScheduledTaskReportOptionsFromReportVersion(this ReportVersionEntity newVersion, ReportVersionEntity oldVersion, IEnumerable<ScheduledTaskEntity> taskEntities)
        {
            if (newVersion == null)
                throw new ArgumentNullException("newVersion");

            if (oldVersion == null)
                throw new ArgumentNullException("oldVersion");

            if (taskEntities == null)
                throw new ArgumentNullException("taskEntities");

            foreach (var taskEntity in taskEntities)
            {

                //Any report which does not have matching titles cannot have its prompt values carried forward.
                var taskReportOptions = taskEntity.ScheduledTaskReportOptions.Where(o => o.ReportOption.ReportVersionId == oldVersion.Id);
                // The task's options are rebuilt from scratch, one per option in the new version.
                // Each uses the old value if it carries over, and the new default otherwise.
                taskEntity.ScheduledTaskReportOptions = new List<ScheduledTaskReportOption>();
                foreach (var option in newVersion.Options)
                {
                    
                    // The new version's value is used whenever no single old value matches.
                    var defaultOptionValue = option.Value;

                    if (newVersion.Options.Count(o => o.Title == option.Title) == 1)
                    {
                        var taskOption = taskReportOptions.FirstOrDefault(o => o.ReportOption.Title == option.Title);

                        if (taskOption != null && taskReportOptions.Count(o => o.ReportOption.Title == option.Title) == 1)
                        {
                            defaultOptionValue = taskOption.Value;
                        }
                    }

                    taskEntity.ScheduledTaskReportOptions.Add(new ScheduledTaskReportOption
                    {
                        ReportOption = option,
                        Value = defaultOptionValue
                    });
                }
            }
        }

        /// <summary>
        /// Converts a task with no access check. Each report is built with userHasAccess false, and
        /// its options come from the version without the user's saved values.
        /// </summary>
        public static ScheduledTask ToModel(this ScheduledTaskEntity scheduledTaskEntity, JetServiceEntities entities, UserEntity userEntity)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            return scheduledTaskEntity.ToModel(reportEntity => reportEntity.ToModel(entities, userEntity, false /* No UserHasAccess since we don't filter for this anyway*/, scheduledTaskEntity, true));
        }

        /// <summary>
        /// The same conversion, but each report goes through the authorization manager, so its
        /// access flag reflects the current user. Options again skip the user's saved values.
        /// </summary>
        public static ScheduledTask ToModel(this ScheduledTaskEntity scheduledTaskEntity, JetServiceEntities entities, AuthorizationManager authorizationManager)
        {
            return scheduledTaskEntity.ToModel(reportEntity => reportEntity.ToModel(entities, authorizationManager, scheduledTaskEntity, true));
        }

        /// <summary>
        /// Recurrence is serialized to JSON and the error status is narrowed to short.
        /// ClientTimeZoneOffset is always 0, and reports and option values are not mapped here.
        /// </summary>
        public static ScheduledTaskEntity ToEntity(this ScheduledTask scheduledTask)
        {
            if (scheduledTask == null)
                throw new ArgumentNullException();

            return new ScheduledTaskEntity
            {
                Id = scheduledTask.Id,
                Name = scheduledTask.Name,
                OwnerId = scheduledTask.Owner?.Id,
                Enabled = scheduledTask.IsEnabled,
                Recurrence = scheduledTask.Recurrence.ToJson(),
                LastRunTime = scheduledTask.LastRunTime,
                NextRunTime = scheduledTask.NextRunTime,
                Domain = scheduledTask.Domain,
                Username = scheduledTask.UserName,
                Password = scheduledTask.Password,
                RecurrenceTypeId = (int)scheduledTask.RecurrenceType,
                ClientTimeZoneOffset = 0, //Not used. Kept in tact pending compatibility decision.
                ReportCulture = scheduledTask.ReportCulture,
                EmailTo = scheduledTask.EmailTo,
                EmailSubject = scheduledTask.EmailSubject,
                EmailBody = scheduledTask.EmailBody,
                ErrorStatus = (short)scheduledTask.ErrorStatus,
                TimeZone = scheduledTask.TimeZone
            };
        }

        /// <summary>
        /// Builds an Identity for a user with web permissions and two budgeting flags. IsBudgetUser
        /// is set when the user belongs to any budget, and HasBudgetingRole when they approve or
        /// contribute to any assignment.
        /// </summary>
        public static Identity ToIdentity(this UserEntity user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            var identity = new Identity(user.Id, user.Domain, user.Name, (SecurityLevel)user.Type, user.CanCreateDataSources, uuid: user.Uuid,
                fullName: user.FullName, emailAddress: user.EmailAddress, 
                ceipUserId: user.CeipUserId, ceipOptIn: user.CeipOptIn, office365Email: user.O365EmailAddress)
            {
                IsGroupUser = user.IsGroupUser
            };

            user.UserWebPermissions.ForEach(p => identity.WebPermissions.Add((PermissionType) p.PermissionType));

            identity.IsBudgetUser = user.UserBudgets.Any();
            identity.HasBudgetingRole = user.ApprovalAssignments.Any() || user.ContributingAssignments.Any();

            return identity;
        }

        /// <summary>
        /// Maps only the basic profile fields, with no permissions or budgeting flags.
        /// </summary>
        public static User ToModel(this UserEntity user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            return new User(user.Id, user.Name, user.Domain, user.FullName, user.DomainId, user.EmailAddress);
        }

        /// <summary>
        /// The name falls back to Name when FullName is null, empty or whitespace, and to an empty
        /// string when the chosen value is null. For example, FullName " " with Name "user1" gives
        /// "user1".
        /// </summary>
        public static EmailAddress ToEmailAddress(this UserEntity user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            return new EmailAddress(user.Id)
            {
                Name = (string.IsNullOrWhiteSpace(user.FullName) ? user.Name : user.FullName) ?? string.Empty,
                Address = user.EmailAddress
            };
        }

        /// <summary>
        /// Picks the concrete visual class from the stored Type and deserializes the JSON in Model
        /// into it.
        /// </summary>
        public static VisualBase ToModel(this VisualEntity visualEntity)
        {
            if (visualEntity == null)
                throw new ArgumentNullException();

            // The cast does not check that Type is a defined VisualType, so an unknown number
            // reaches the default branch.
            var visType = (VisualType) visualEntity.Type;
            switch (visType)
            {
                case VisualType.Chart:
                    // Every chart is parsed as ChartBase first, only to read its ChartType.
                    var chartBase = visualEntity.Model.FromJson<ChartBase>();
                    // Bubble chart types are read a second time as BubbleChart, so their extra
                    // fields are kept.
                    if (chartBase.ChartType == ChartType.BubbleFinancial || chartBase.ChartType == ChartType.BubbleChart)
                    {
                        return visualEntity.Model.FromJson<BubbleChart>();                
                    }
                    return chartBase;
                case VisualType.Pivot:
                    return visualEntity.Model.FromJson<DataGrid>();
                case VisualType.RangeSlicer:
                    return visualEntity.Model.FromJson<RangeSlicer>();
                case VisualType.Slicer:
                    return visualEntity.Model.FromJson<Slicer>();
                case VisualType.Image:
                    return visualEntity.Model.FromJson<ImageVisual>();
                case VisualType.Text:
                    return visualEntity.Model.FromJson<TextVisual>();
                case VisualType.PerformanceTile:
                    return visualEntity.Model.FromJson<PerformanceTile>();

                default:
                    // A visual type not listed here yields null.
                    return null;
            }            
        }

        /// <summary>
        /// Model is filled from visual.ToString(), which the visual ToModel reads back with
        /// FromJson. ToString must therefore give the form that FromJson expects. Id and PageId are
        /// stored as Guid strings.
        /// </summary>
        public static VisualEntity ToEntity(this VisualBase visual)
        {
            if (visual == null)
                throw new ArgumentNullException("visual");

            return new VisualEntity
            {
                Id = visual.Id.ToString(),
                Model = visual.ToString(),
                Type = (int) visual.VisualType,
                PageId = visual.PageId.ToString()
            };
        }

        /// <summary>
        /// The poster name prefers the poster's FullName, then their Name, then the PosterName
        /// stored on the comment, so a comment with no linked Poster still shows PosterName.
        /// </summary>
        public static BudgetCommentModel ToModel(this BudgetComment comment)
        {
            if (comment == null)
                throw new ArgumentNullException("comment");

            var commentModel =
                new BudgetCommentModel(
                    comment.Message,
                    comment.PostedDate,
                    comment.Poster?.Id,
                    comment.Poster?.FullName ?? comment.Poster?.Name ?? comment.PosterName,
                    (BudgetCommentMessageType) comment.MessageType);

            // Role flags are set only when PosterId has a value, and then the assignment, its
            // form, budget, approvers and contributors must be loaded. A poster can hold several
            // roles; for example, an owner who is also an approver gets both flags.
            if (comment.PosterId != null)
            {
                commentModel.PosterIsOwner = comment.PosterId.Value == comment.Assignment.Form.Budget.OwnerId;
                commentModel.PosterIsApprover = comment.Assignment.Approvers.Select(a => a.Id).Contains(comment.PosterId.Value);
                commentModel.PosterIsContributor = comment.Assignment.Contributors.Select(a => a.Id).Contains(comment.PosterId.Value);
            }

            return commentModel;
        }

        /// <summary>
        /// Budget must be loaded. Owner is null when the budget has no owner.
        /// </summary>
        public static BudgetScheduledNotificationModel ToModel(this BudgetScheduledNotification notification)
        {
            if (notification == null)
                throw new ArgumentNullException("notification");

            var owner = notification.Budget.Owner?.ToModel();
            return new BudgetScheduledNotificationModel(notification.Recurrence, notification.RecurrenceTypeId, notification.LastRunTime, notification.NextRunTime)
            {
                Id = notification.Id, 
                IsEnabled = notification.Enabled,
                Owner = owner,
                TimeZone = notification.TimeZone,
                BudgetId = notification.BudgetId, 
                NotificationType = (BudgetNotificationType) notification.NotificationTypeId,
                NotificationTypeInterval = notification.NotificationTypeInterval, 
                Repeat = notification.Repeat, 
                RepeatFrequency = notification.RepeatFrequency,
                EmailBody = notification.EmailBody,
                EmailSubject = notification.EmailSubject,
                ErrorStatus = (ScheduledTaskErrorStatus)notification.ErrorStatus
            };
        }

        /// <summary>
        /// Recurrence goes back to JSON text, the form that the model's constructor receives in
        /// ToModel. Owner is not mapped back.
        /// </summary>
        public static BudgetScheduledNotification ToEntity(this BudgetScheduledNotificationModel notification)
        {
            if (notification == null)
                throw new ArgumentNullException("notification");

            return new BudgetScheduledNotification
            {
                Id = notification.Id,
                Enabled = notification.IsEnabled,
                Recurrence = notification.Recurrence.ToJson(),
                LastRunTime = notification.LastRunTime,
                NextRunTime = notification.NextRunTime,
                RecurrenceTypeId = (int)notification.RecurrenceType,
                EmailSubject = notification.EmailSubject,
                EmailBody = notification.EmailBody,
                BudgetId = notification.BudgetId,
                NotificationTypeId = (int)notification.NotificationType,
                NotificationTypeInterval = notification.NotificationTypeInterval,
                Repeat = notification.Repeat,
                RepeatFrequency = notification.RepeatFrequency,
                TimeZone = notification.TimeZone,
                ErrorStatus = (short)notification.ErrorStatus
            };
        }

        /// <summary>
        /// Shared body of both public task conversions, where toModel decides how each report is
        /// built. Reconciling the options has to come after the report loop, because it reads each
        /// report's current version options.
        /// </summary>
        private static ScheduledTask ToModel(this ScheduledTaskEntity scheduledTaskEntity, Func<ReportEntity, Report> toModel)
        {
            if (scheduledTaskEntity == null)
                throw new ArgumentNullException("scheduledTaskEntity");

            // Owner comes from the task's User navigation and is null when that is null.
            var userEntity = scheduledTaskEntity.User;
            var owner = userEntity?.ToModel();
            var scheduledTask = new ScheduledTask(
                scheduledTaskEntity.Recurrence,
                scheduledTaskEntity.RecurrenceTypeId,
                scheduledTaskEntity.LastRunTime,
                scheduledTaskEntity.NextRunTime)
            {
                Id = scheduledTaskEntity.Id,
                Name = scheduledTaskEntity.Name,
                IsEnabled = scheduledTaskEntity.Enabled,
                Owner = owner,
                Domain = scheduledTaskEntity.Domain,
                UserName = scheduledTaskEntity.Username,
                ReportCulture = scheduledTaskEntity.ReportCulture,
                TimeZone = scheduledTaskEntity.TimeZone
            };

            scheduledTask.SetEncryptedDomain(scheduledTaskEntity.Domain);
            scheduledTask.SetEncryptedUserName(scheduledTaskEntity.Username);
            // Only whether a password exists is exposed. The stored password itself is never put
            // on the model.
            scheduledTask.HasPassword = !string.IsNullOrWhiteSpace(scheduledTaskEntity.Password);

            foreach (var report in scheduledTaskEntity.Reports)
            {
                scheduledTask.Reports.Add(toModel(report));
            }

            scheduledTask.ReconcileReportOptions(scheduledTaskEntity);

            scheduledTask.EmailTo = scheduledTaskEntity.EmailTo;
            scheduledTask.EmailSubject = scheduledTaskEntity.EmailSubject;
            scheduledTask.EmailBody = scheduledTaskEntity.EmailBody;
            scheduledTask.ErrorStatus = (ScheduledTaskErrorStatus)scheduledTaskEntity.ErrorStatus;

            return scheduledTask;
        }

        /// <summary>
        /// Builds a report model with owner, folder path and sharing flag, plus its current version
        /// converted for this user. DataSource must be loaded, and the report needs at least one
        /// version or CurrentVersion throws.
        /// </summary>
        private static Report ToModel(this ReportEntity reportEntity, JetServiceEntities entities,
            UserEntity user, bool userHasAccess, ScheduledTaskEntity scheduledTaskEntity = null, bool defaultReportOptions = false)
        {
            if(reportEntity == null)
                throw new ArgumentNullException("reportEntity");

            if (user == null)
                throw new ArgumentNullException("user");

            var owner = reportEntity.Owner?.ToModel();
            var folderPath = reportEntity.Folder?.GetFolderPath(null);
            // A report counts as shared when any group or user is listed, or when it is shared
            // globally.
            var hasSharedPermissions = reportEntity.SharedGroups.Count > 0 ||
                                       reportEntity.SharedUsers.Count > 0 || reportEntity.IsSharedGlobally;
            // Ownership is compared by Uuid. A report with no owner matches only a user whose Uuid
            // is null.
            var userIsOwner = user.Uuid == reportEntity.Owner?.Uuid;
            return new Report(reportEntity.Id, reportEntity.Name, reportEntity.Description, reportEntity.DataSource.Id, reportEntity.DataSource.Name, reportEntity.Company,
                reportEntity.CurrentVersion().ToModel(entities, user, scheduledTaskEntity, defaultReportOptions), owner, reportEntity.IsSharedGlobally, reportEntity.FolderId, userHasAccess, userIsOwner, folderPath, hasSharedPermissions);
        }

        /// <summary>
        /// Builds a folder model with its parent chain and item count. Children are converted only
        /// for the current folder, or at every level when recursive is true.
        /// </summary>
        private static Folder ToModel(this FolderEntity folderEntity, JetServiceEntities entities,
            AuthorizationManager authorizationManager, IEnumerable<FolderEntity> folderEntities,
            IEnumerable<ReportEntity> reportEntities, bool isRoot, bool isCurrentFolder, bool recursive)
        {
            if (folderEntity == null)
                throw new ArgumentNullException("folderEntity");

            if (entities == null)
                throw new ArgumentNullException("entities");

            if (authorizationManager == null)
                throw new ArgumentNullException("authorizationManager");

            // Names are sorted naturally once, so every child list built from these sequences
            // keeps that order.
            folderEntities = folderEntities.OrderByNatural(f => f.Name);
            reportEntities = reportEntities.OrderByNatural(r => r.Name);

            var folderPath = folderEntity.GetFolderPath(null);
            // The parent is built without children (neither current nor recursive), so each level
            // up only counts its items.
            var parentFolder = folderEntities.ToList()
                .Find(f => f.Id == folderEntity.ParentId)
                ?.ToModel(entities, authorizationManager, folderEntities, reportEntities, false, false, false);

            var folder = new Folder(folderEntity.Id, folderEntity.Name, parentFolder, folderPath)
            {
                IsRootFolder = isRoot
            };

            // These sequences are deferred, so the count and the conversions below each filter the
            // sorted lists again.
            var childFolders = folderEntities.Where(f => f.ParentId == folderEntity.Id);
            var childReports = reportEntities.Where(r => r.FolderId == folderEntity.Id);

            // ItemCount counts direct children only, even when they are not loaded.
            folder.ItemCount = childFolders.Count() + childReports.Count();

            if (isCurrentFolder || recursive)
            {
                // Child folders are built with isCurrentFolder false, so below the first level
                // they get children only when recursive is true. Each child also builds its own
                // parent chain again.
                folder.ChildFolders.AddRange(childFolders.Select(f => f.ToModel(entities, authorizationManager, folderEntities, reportEntities, false, false, recursive)));
                // Reports go through the public conversion, so each report's access flag is
                // checked with the authorization manager.
                folder.Reports.AddRange(childReports.Select(r => r.ToModel(entities, authorizationManager)));
            }

            return folder;
        }

        /// <summary>
        /// Returns false and leaves settings null when Type is not a defined DataSourceType value.
        /// Id is copied only when it is positive, so an entity with Id 0 gives a model without an
        /// Id.
        /// </summary>
        private static bool TryCreateSettings(DataSource dataSource, UserEntity user, out DataSourceSettings settings)
        {
            settings = null;
            if (Enum.IsDefined(typeof (DataSourceType), dataSource.Type))
            {
                var type = (DataSourceType) dataSource.Type;

                settings = new DataSourceSettings(dataSource.Name, type, dataSource.IsShared, true);

                if (dataSource.Id > 0)
                    settings.Id = dataSource.Id;

                if (user != null)
                {
                    // IsDefault compares the user's default data source with this one by Id.
                    settings.IsDefault = user.DefaultDataSource != null && user.DefaultDataSource.Id == dataSource.Id;
                }

                return true;
            }

            return false;
        }

        private static IEnumerable<Setting> LoadDataSourceSettings(DataSource dataSource, UserEntity user, string machine)
        {
            var settings = new List<Setting>();

            // Every stored setting gets a value. The shared value is the fallback, and a user or
            // machine override replaces it only when the setting's scope matches and this user has
            // a row. For a machine row, the machine name must also match, ignoring case.
            foreach (var t in dataSource.Settings.Select(setting => new
            {
                setting.Name,
                scope = (SettingScope) setting.Scope,
                setting.CollectionName,
                sharedValue = setting.Value,
                userSetting = setting.UserSettings.FirstOrDefault(us => us.User == user),
                machineSetting = setting.MachineSettings.FirstOrDefault(ms => ms.User == user && ms.Machine.Equals(machine, StringComparison.InvariantCultureIgnoreCase)),
                setting.IsEncrypted
            }))
            {
                var newSetting = new Setting
                {
                    Name = t.Name,
                    Scope = (int)t.scope,
                    CollectionName = t.CollectionName,
                    Value = t.sharedValue,
                    IsEncrypted = t.IsEncrypted
                };

                // For example, a User-scoped setting with shared value A and a row of B for this
                // user resolves to B. A Machine-scoped setting with no matching row stays A.
                if (t.scope == SettingScope.User && t.userSetting != null)
                    newSetting.Value = t.userSetting.Value;

                else if (t.scope == SettingScope.Machine && t.machineSetting != null)
                    newSetting.Value = t.machineSetting.Value;

                settings.Add(newSetting);
            }

            return settings;
        }

        /// <summary>
        /// Returns true only when both hops are remote: the client is not this server, and the
        /// database server is not local. One remote hop alone returns false.
        /// </summary>
        private static bool IsDoubleHop(string databaseMachine, string clientMachine)
        {
            var count = 0;

            if (!StringExtensions.IsEquivalentTo(clientMachine, Environment.MachineName))
                count++;

            if (!DatabaseUtility.IsLocalServer(databaseMachine))
                count++;

            return count == 2;
        }

        /// <summary>
        /// Writes every incoming setting, flat ones and those inside collections, and returns all
        /// their names. The caller deletes any stored setting whose name is not in this list, so a
        /// setting missing from the model is removed from the data source.
        /// </summary>
        private static IEnumerable<string> UpdateDataSource(this DataSource dataSource, DataSourceSettings settings, UserEntity user, string machine, bool updateAll)
        {
            var settingNames = new List<string>();

            foreach (var modelSetting in settings.Settings)
            {
                // Every name is recorded, including that of a setting created just now, so new
                // settings are not removed by the caller.
                settingNames.Add(modelSetting.Name);
                UpdateDataSourceSetting(dataSource, user, machine, modelSetting, updateAll);
            }

            foreach (var modelSetCollection in settings.SettingCollections)
            {
                foreach (var modelSetting in modelSetCollection.Values)
                {
                    settingNames.Add(modelSetting.Name);
                    UpdateDataSourceSetting(dataSource, user, machine, modelSetting, updateAll, modelSetCollection.Name);
                }
            }

            return settingNames;
        }

        private static void UpdateDataSourceSetting(DataSource dataSource, UserEntity user, string machine, Setting<string> setting, bool updateAll, string collectionName = null)
        {
            // Settings are matched by name alone, not by collection. A name that appears both flat
            // and in a collection, or in two collections, updates the same stored row, and the
            // last one written sets its CollectionName.
            var settingToUpdate = dataSource.Settings.FirstOrDefault(s => s.Name == setting.Name);
            if (settingToUpdate == null)
            {
                // A new setting starts with the incoming scope and IsEncrypted flag. The
                // IsEncrypted flag of an existing setting is not changed here.
                settingToUpdate = new Setting { Name = setting.Name, Scope = (int)setting.Value.Scope, IsEncrypted = setting.IsEncrypted };
                dataSource.Settings.Add(settingToUpdate);

                // A newly created setting has no scope stored yet, so it always takes the incoming
                // scope and value, even during a per-user update.
                updateAll = true;
            }

            UpdateSetting(settingToUpdate, setting.Value.Scope, user, machine, setting.Value.Value, updateAll, collectionName);
        }

        private static void UpdateSetting(Setting setting, SettingScope scope, UserEntity user, string machine, string value, bool updateAll, string collectionName = null)
        {
            // Only a full update may change a setting's scope. A per-user or per-machine update
            // keeps the stored scope and ignores the scope sent by the client.
            if (updateAll)
                setting.Scope = (int) scope;
            else
                scope = (SettingScope) setting.Scope;

            // CollectionName is overwritten on every update, so a setting sent flat clears a
            // previously stored collection name.
            setting.CollectionName = collectionName;

            // With no user, or a shared setting in a full update, the value goes into the shared
            // column. A shared-scope setting changed in a per-user update falls through every
            // branch, so its value stays as it is.
            if (user == null || (scope == SettingScope.None && updateAll))
                setting.Value = value;
            else if(scope == SettingScope.User)
                setting.UpdateUserSetting(user, value);
            else if (scope == SettingScope.Machine)
                setting.UpdateMachineSetting(user, machine, value);

            // Overrides that no longer match the scope are removed. For example, switching a
            // setting from Machine to User drops every machine override, for all users.
            if(scope != SettingScope.Machine)
                setting.MachineSettings.Clear();

            if(scope != SettingScope.User)
                setting.UserSettings.Clear();
        }

        /// <summary>
        /// Finds this user's override row by comparing the User with ==, and creates the row on the
        /// first write.
        /// </summary>
        private static void UpdateUserSetting(this Setting setting, UserEntity user, string value)
        {
            var userSetting = setting.UserSettings.FirstOrDefault(us => us.User == user);
            if (userSetting == null)
            {
                userSetting = new UserSetting { User = user };
                setting.UserSettings.Add(userSetting);
            }

            userSetting.Value = value;
        }

        /// <summary>
        /// Both the user and the machine name must match, the name ignoring case, so HOST1 and
        /// host1 share one row. A different machine gets its own row.
        /// </summary>
        private static void UpdateMachineSetting(this Setting setting, UserEntity user, string machine, string value)
        {
            var machineSetting =
                setting.MachineSettings.FirstOrDefault(
                    ms =>
                        ms.User == user && ms.Machine.Equals(machine, StringComparison.InvariantCultureIgnoreCase));
            if (machineSetting == null)
            {
                machineSetting = new MachineSetting { User = user, Machine = machine };
                setting.MachineSettings.Add(machineSetting);
            }

            machineSetting.Value = value;
        }

        private static Setting ConvertSetting(Setting<string> setting, UserEntity user, string machine)
        {
            // The scope and IsEncrypted flag are kept whichever branch runs below. When there is
            // no user but a machine name is given, a User or Machine scoped value still goes into
            // an override row, whose User is null.
            var s = new Setting { Name = setting.Name, Scope = (int)setting.Value.Scope, IsEncrypted = setting.IsEncrypted };

            // With no user and no machine, the value is stored as shared, whatever its scope.
            // Otherwise a User or Machine scoped value is stored only as an override row, and the
            // shared value is left unset.
            if (setting.Value.Scope == SettingScope.None || (user == null && String.IsNullOrEmpty(machine)))
                s.Value = setting.Value.Value;
            else if (setting.Value.Scope == SettingScope.User)
                s.UserSettings.Add(new UserSetting { User = user, Value = setting.Value.Value });
            else if (setting.Value.Scope == SettingScope.Machine)
                s.MachineSettings.Add(new MachineSetting { User = user, Machine = machine, Value = setting.Value.Value });

            return s;
        }

        /// <summary>
        /// Fills task.ReportOptions with one entry per option of each report's current version, in
        /// two groups per report: first the task's saved values, then the report's own options that
        /// the task has no value for. For a version with options 1, 2 and 3 and a task value for 2,
        /// the list gets 2 with the task value, then 1 and 3.
        /// </summary>
        private static void ReconcileReportOptions(this ScheduledTask task, ScheduledTaskEntity scheduledTaskEntity)
        {
            task.Reports.ForEach(report =>
            {
                // Task values override the report's options, matched by option Id. Options the
                // task has no value for keep the report's value.
                var taskOptionsForReport = scheduledTaskEntity.ScheduledTaskReportOptions.Where(
                    opt => report.CurrentVersion.Options.Select(o => o.Id).Contains(opt.ReportOption.Id));

                taskOptionsForReport.ForEach(option =>
                    task.ReportOptions.Add(new ReportOption(option.ReportOption.Id, option.ReportOption.Title, option.Value, option.ReportOption.HasLookup, option.ReportOption.IsDataSource)));

                report.CurrentVersion.Options.Where(
                        opt => !taskOptionsForReport.Select(o => o.ReportOption.Id).Contains(opt.Id))
                    .ForEach(option => task.ReportOptions.Add(option));
            });
        }
    }
}
