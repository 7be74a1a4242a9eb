/*
 * Data contract for a file attached to a budget form assignment, holding its id, name, owning
 * assignment id and, optionally, the file bytes. One constructor requires the bytes and the other
 * leaves them null, so the same type can describe a file with or without its content. Equals and
 * GetHashCode handle both forms.
 */
using System.Linq;
using System;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BudgetFormAssignmentFileModel", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetFormAssignmentFileModel
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public long AssignmentId { get; set; }
        [DataMember]
        public byte[] AssignmentFileData { get; set; }

        /// <summary>
        /// Name must contain non-whitespace text, and assignmentId must be at least 1. A
        /// whitespace-only name throws ArgumentNullException rather than ArgumentException. Id is
        /// not checked, so 0 or a negative id is accepted.
        /// </summary>
        public BudgetFormAssignmentFileModel(long id, string name, long assignmentId, byte[] assignmentFileData)
        {
            if(string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentNullException(nameof(name));
            }

            if(assignmentId < 1) {
                throw new ArgumentOutOfRangeException(nameof(assignmentId));
            }

            Id = id;
            Name = name;
            AssignmentId = assignmentId;
            AssignmentFileData = assignmentFileData ?? throw new ArgumentNullException(nameof(assignmentFileData));
        }

        /// <summary>
        /// Runs the same checks as the constructor above but leaves AssignmentFileData null.
        /// </summary>
        public BudgetFormAssignmentFileModel(long id, string name, long assignmentId)
        {
            if(string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentNullException(nameof(name));
            }

            if(assignmentId < 1) {
                throw new ArgumentOutOfRangeException(nameof(assignmentId));
            }

            Id = id;
            Name = name;
            AssignmentId = assignmentId;
        }

        public override bool Equals(object obj)
        {
            if(obj is null || GetType() != obj.GetType()) {
                return false;
            }
            var other = (BudgetFormAssignmentFileModel)obj;

            if(Id != other.Id) {
                return false;
            }

            if(!Name.IsEquivalentTo(other.Name)) {
                return false;
            }

            if(AssignmentId != other.AssignmentId) {
                return false;
            }

            // Fails when exactly one side has data, so a model built with bytes never equals one
            // built without them.
            if((AssignmentFileData is null) ^ (other.AssignmentFileData is null)) {
                return false;
            }
            // Content compares byte by byte, and the hash uses only the array length, so
            // equal copies in separate arrays hash alike.
            if(AssignmentFileData != null && !AssignmentFileData.SequenceEqual(other.AssignmentFileData)) {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Lowercases Name before hashing. A null AssignmentFileData adds 0, and an empty array
            // also adds 0 because 0.GetHashCode() is 0. The two therefore hash alike, while Equals
            // still tells them apart.
            return Id.GetHashCode() + (Name?.ToLower().GetHashCode() ?? 0) + AssignmentId.GetHashCode() + (AssignmentFileData?.Length.GetHashCode() ?? 0);
        }
    }
}
