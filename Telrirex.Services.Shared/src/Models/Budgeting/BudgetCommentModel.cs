/*
 * Describes one comment posted on a budget: its text, posting time, poster and the poster's roles,
 * plus a message type. All eight members are data contract members. Equals and GetHashCode give
 * the class value semantics over those members, so separate copies compare as the same comment.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models.Budgeting
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "BudgetCommentModel", Namespace = CommonConstants.DataContractNamespace)]
    internal class BudgetCommentModel : IExtensibleDataObject
    {
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public DateTime PostedDate { get; set; }
        [DataMember]
        public long? PosterId { get; set; }
        [DataMember]
        public string Poster { get; set; }
        [DataMember]
        public bool PosterIsOwner { get; set; }
        [DataMember]
        public bool PosterIsApprover { get; set; }
        [DataMember]
        public bool PosterIsContributor { get; set; }
        [DataMember]
        public BudgetCommentMessageType MessageType { get; set; }
       
        /// <summary>
        /// The three role flags are not parameters. They start false and must be set through their
        /// properties after construction. MessageType defaults to None.
        /// </summary>
        public BudgetCommentModel(string message, DateTime postedDate, long? posterId, string poster, BudgetCommentMessageType messageType = BudgetCommentMessageType.None)
        {
            Message = message;
            PostedDate = postedDate;
            PosterId = posterId;
            Poster = poster;
            MessageType = messageType;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Compares all eight members. Strings use ordinal == and nullable PosterId uses lifted ==,
        /// so two null PosterIds count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is null || GetType() != obj.GetType()) {
                return false;
            }
            var other = (BudgetCommentModel)obj;

            if(Message != other.Message) {
                return false;
            }

            if(PostedDate != other.PostedDate) {
                return false;
            }

            if(PosterId != other.PosterId) {
                return false;
            }

            if(Poster != other.Poster) {
                return false;
            }

            if(PosterIsOwner != other.PosterIsOwner) {
                return false;
            }

            if(PosterIsApprover != other.PosterIsApprover) {
                return false;
            }

            if(PosterIsContributor != other.PosterIsContributor) {
                return false;
            }

            if(MessageType != other.MessageType) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sums the member hashes, with a null Message or Poster contributing 0. Because the sum is
        /// commutative, a comment with only PosterIsOwner set hashes the same as one with only
        /// PosterIsApprover set, and Equals is what tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return
                (Message?.GetHashCode() ?? 0) +
                PostedDate.GetHashCode() +
                PosterId.GetHashCode() +
                (Poster?.GetHashCode() ?? 0) +
                PosterIsOwner.GetHashCode() +
                PosterIsApprover.GetHashCode() +
                PosterIsContributor.GetHashCode() +
                MessageType.GetHashCode();

        }
    }
}
