/*
 * Assignment of a budget form, carrying name, deadline, instructions, amount and status codes. It
 * links budget numbers, staging numbers, files, comments and per-user comment views to one form
 * and an optional structure node, with approvers and contributors as two separate user
 * collections.
 */
using System;
using System.Collections.Generic;

namespace BelviDor.Database.Entities
{
    public class BudgetFormAssignment
    {
        /// <summary>
        /// Starts all seven collections empty, so a fresh assignment never exposes a null
        /// collection.
        /// </summary>
        public BudgetFormAssignment()
        {
            this.BudgetNumbers = new HashSet<BudgetNumber>();
            this.StagingNumbers = new HashSet<BudgetFormStagingNumber>();
            this.Files = new HashSet<BudgetFormAssignmentFile>();
            this.Approvers = new HashSet<UserEntity>();
            this.Contributors = new HashSet<UserEntity>();
            this.BudgetCommentViews = new HashSet<BudgetCommentView>();
            this.BudgetComments = new HashSet<BudgetComment>();
        }
        public long Id { get; set; }
        public long FormId { get; set; }
        public System.DateTime LastAutoSave { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// decimal stores base-10 values exactly, so 0.1 plus 0.2 sums to 0.3.
        /// </summary>
        public decimal BudgetingAmount { get; set; }
        public System.DateTime Deadline { get; set; }
        public string Instructions { get; set; }
        /// <summary>
        /// Status, EntryType and CompletionType are short codes whose meanings are not defined in
        /// this class.
        /// </summary>
        public short Status { get; set; }
        public short EntryType { get; set; }
        /// <summary>
        /// Nullable, so an assignment need not belong to a structure node.
        /// </summary>
        public Nullable<long> NodeId { get; set; }
        public short CompletionType { get; set; }
        /// <summary>
        /// Nullable bool allows a third, unset state besides true and false.
        /// </summary>
        public Nullable<bool> IsExcelEntryRequired { get; set; }
    
        public virtual ICollection<BudgetNumber> BudgetNumbers { get; set; }
        public virtual BudgetForm Form { get; set; }
        public virtual ICollection<BudgetFormStagingNumber> StagingNumbers { get; set; }
        public virtual ICollection<BudgetFormAssignmentFile> Files { get; set; }
        public virtual ICollection<UserEntity> Approvers { get; set; }
        public virtual ICollection<UserEntity> Contributors { get; set; }
        public virtual BudgetStructureNode BudgetStructureNode { get; set; }
        public virtual ICollection<BudgetCommentView> BudgetCommentViews { get; set; }
        public virtual ICollection<BudgetComment> BudgetComments { get; set; }
    }
}
