using System;
using System.Linq;
using BelviDor.Database.Entities;
using Telrirex.Services.Budgeting;
using Telrirex.Services.RefreshManagement;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using Xunit;

namespace Backend.Tests.ServicesPart
{
    [Collection("ServiceSettings.config")]
    public class BudgetingAndRefreshTests
    {
        // An after-deadline reminder goes out the given number of days after the deadline, and a repeating
        // deadline reminder first goes out on its own day, never in the days before it.
        [Fact]
        public void Deadline_reminders_go_out_on_their_days_after_the_deadline()
        {
            var assignment = new BudgetFormAssignment { Status = (short)BudgetAssignmentStatus.Submitted, Deadline = new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc) };
            DateTime deadlineDay = assignment.Deadline.ToLocalTime().Date;
            var afterDeadline = new BudgetScheduledNotificationModel { NotificationType = BudgetNotificationType.AfterDeadline, NotificationTypeInterval = 2 };
            var repeating = new BudgetScheduledNotificationModel { NotificationType = BudgetNotificationType.Deadline, NotificationTypeInterval = 5, Repeat = true, RepeatFrequency = 2 };

            Assert.Single(BudgetScheduledNotificationJob.GetBudgetFormAssignmentNotifications(afterDeadline, new[] { assignment }, deadlineDay.AddDays(2)));
            Assert.Empty(BudgetScheduledNotificationJob.GetBudgetFormAssignmentNotifications(repeating, new[] { assignment }, deadlineDay.AddDays(1)));
            Assert.Single(BudgetScheduledNotificationJob.GetBudgetFormAssignmentNotifications(repeating, new[] { assignment }, deadlineDay.AddDays(7)));
        }

        // The owner moving an approved work item to another section leaves it approved: nothing is sent back.
        [Fact]
        public void Owner_moving_an_approved_work_item_sends_nothing_back()
        {
            var owner = new UserEntity { Id = 1, Name = "owner" };
            var assignment = new BudgetFormAssignment { Id = 5, Name = "Q1", Status = (short)BudgetAssignmentStatus.Approved, Form = new BudgetForm { Name = "Q1", Budget = new BudgetEntity { Id = 3, Owner = owner } } };
            var notifiable = new BudgetNotifiableAssignment(assignment);
            var model = assignment.ToModel();
            model.NodeId = 7;

            notifiable.Update(model, owner, null);

            Assert.Equal(7, assignment.NodeId);
            Assert.Empty(assignment.BudgetComments);
            Assert.Empty(notifiable.GetNotifications());
        }

        // A slicer whose query finds no rows keeps none of its selected values.
        [Fact]
        public void A_slicer_whose_query_finds_no_rows_drops_its_selection()
        {
            var slicer = new Slicer { Id = Guid.NewGuid(), Member = "[Region]" };
            slicer.SlicerFilterValues.Add("East");

            FilterBuilder.SynchronizeSlicerFilterValues(slicer, new DataVisualResult(slicer.Id, new object[0][]));

            Assert.Empty(slicer.SlicerFilterValues);
        }

        // A slicer still linked to a deleted chart finds the slicers of its other charts.
        [Fact]
        public void Related_slicers_pass_over_a_deleted_chart()
        {
            var chart = new PerformanceTile { Id = Guid.NewGuid() };
            var slicer = new Slicer { Id = Guid.NewGuid(), DataVisualOptions = new SlicerOptions { ChartAssociations = { Guid.NewGuid().ToString(), chart.Id.ToString() } } };
            var other = new Slicer { Id = Guid.NewGuid(), DataVisualOptions = new SlicerOptions { ChartAssociations = { chart.Id.ToString() } } };
            var all = new DataVisualBase[] { chart, slicer, other };

            var related = AssociationUtility.GetRelatedSlicers(slicer, AssociationUtility.GetAssociations(slicer, all), all).ToList();

            Assert.Same(other, Assert.Single(related));
        }
    }
}
