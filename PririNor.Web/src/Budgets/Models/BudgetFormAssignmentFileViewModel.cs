using System;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;

namespace PririNor.Web.Areas.Budgets.Models
{
    /// <summary>View model for a file attached to a budget form assignment.</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BudgetFormAssignmentFileViewModel
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the assignment id.
        /// </summary>
        /// <value>The assignment id.</value>
        public long AssignmentId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BudgetFormAssignmentFileViewModel"/> class.
        /// </summary>
        public BudgetFormAssignmentFileViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BudgetFormAssignmentFileViewModel"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="assignmentId">The assignment id.</param>
        /// <param name="url">The url.</param>
        public BudgetFormAssignmentFileViewModel(long id, string name, long assignmentId, string url)
        {
            // Whitespace-only names are rejected as well as null ones.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Assignment identifiers below 1 are refused, so zero and negative values never reach
            // the model. The file id itself is not checked.
            if (assignmentId < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(assignmentId));
            }

            // The url must be present, so every file view model built this way can be linked to.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            Id = id;
            Name = name;
            AssignmentId = assignmentId;
            Url = url;
        }
    }
}
