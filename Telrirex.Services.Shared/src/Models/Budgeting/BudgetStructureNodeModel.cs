/*
 * Serializable node of a budget's tree: each node names its budget, optional parent and sort
 * position, and owns an ordered list of child nodes. Equals and GetHashCode recurse through
 * ChildNodes, so comparing two nodes compares their whole subtrees. IExtensibleDataObject keeps
 * unknown members across a deserialize-and-serialize round trip.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
	[Obfuscation(Exclude = true)]
	[DataContract(
		Namespace = RequestInfo.JetServiceNamespace,
		Name = "BudgetStructureNodeModel")]
	internal class BudgetStructureNodeModel : IExtensibleDataObject
	{
        #region Properties

        /// <summary>
        /// Set only by the constructor or by the serializer, which can write private setters.
        /// </summary>
        [DataMember]
		public long? Id { get; private set; }
        [DataMember]
        public string Name { get; set; }

		[DataMember]
		public long BudgetId { get; set; }
		
		[DataMember]
		public long? ParentId { get; set; }

		[DataMember]
		public int? OrderNumber { get; set; }

		[DataMember]
		public System.DateTime? CreatedDate { get; set; }

        #endregion

        #region Child Properties

        /// <summary>
        /// The constructor never assigns this field, so ChildNodes creates the list on first read;
        /// a deserialized node whose data lacks this member also starts with null here.
        /// </summary>
        [DataMember]
		private System.Collections.Generic.List<BudgetStructureNodeModel> myChildNodes;

		public System.Collections.Generic.List<BudgetStructureNodeModel> ChildNodes => myChildNodes ?? ( myChildNodes = new System.Collections.Generic.List<BudgetStructureNodeModel>( ) );

		#endregion
		#region IExtensibleDataObject

		public ExtensionDataObject ExtensionData { get; set; }

        #endregion
        #region Constructors

        public BudgetStructureNodeModel(
            long? id,
            string name,
            long budgetId,
            long? parentId,            
            int? orderNumber = default(int?),
            System.DateTime? createdDate = null)
        {
            // Empty names are rejected as well as null ones, both reported as
            // ArgumentNullException.
            if (string.IsNullOrEmpty(value: name))
            {
                throw new System.ArgumentNullException(
                    paramName: nameof(name));
            }

            this.Id = id;
            this.Name = name;
            this.BudgetId = budgetId;
            this.ParentId = parentId;
            this.OrderNumber = orderNumber;
            this.CreatedDate = createdDate;
        }

        #endregion
        #region Equality Methods

        public override bool Equals(object obj)
		{
			if(obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			BudgetStructureNodeModel other = (BudgetStructureNodeModel)obj;

			if(this.Id != other.Id)
			{
				return false;
			}

			if(!this.Name.IsEquivalentTo(other.Name))
			{
				return false;
			}

			if(this.BudgetId != other.BudgetId)
			{
				return false;
			}

			if(this.ParentId != other.ParentId)
			{
				return false;
			}

			if(this.OrderNumber != other.OrderNumber)
			{
				return false;
			}

			if(this.CreatedDate != other.CreatedDate)
			{
				return false;
			}

			// Children must match pairwise in list order, so the same nodes in another order make
			// the trees unequal; each pair is compared with this same method, which walks the
			// whole subtree.
			if(this.ChildNodes.Count != other.ChildNodes.Count)
			{
				return false;
			}

			if(this.ChildNodes.Where((m, i) => !m.Equals(other.ChildNodes[i])).Any())
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			// Adds the field hashes, with Name lower-cased, to the sum of the children's hashes;
			// null children are skipped. Because child hashes are added, reordering children
			// leaves the hash unchanged even though Equals then returns false.
			return Id.GetHashCode() +
					Name.ToLower().GetHashCode() +
					BudgetId.GetHashCode() +
					ParentId.GetHashCode() +
					OrderNumber.GetHashCode() +
					CreatedDate.GetHashCode() +
					ChildNodes.Where(node => node != null).Aggregate(0, (sum, node) => unchecked(sum + node.GetHashCode()));
		}

		#endregion
	}
}
