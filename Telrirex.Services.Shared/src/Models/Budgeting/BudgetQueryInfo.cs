/*
 * Abstract data-contract base that carries a budget name for query requests and gives derived
 * types value equality on that name alone.
 */
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting
{
	[Obfuscation(Exclude = true)]
	[DataContract(
		Namespace = RequestInfo.JetServiceNamespace,
		Name = "BudgetQueryInfo")]
	internal abstract class BudgetQueryInfo
	{
		#region Properties

		[DataMember]
		public string Budget { get; set; }

		#endregion
		#region Equality Methods

		public override bool Equals(object obj)
		{
			// The exact-type check means instances of two different subclasses are never equal,
			// even with the same Budget.
			if(obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			BudgetQueryInfo other = (BudgetQueryInfo)obj;

			// The XOR rejects the case where exactly one side is null; after that, two nulls
			// match, and otherwise the strings must match ordinally.
			return !(this.Budget == null ^ other.Budget == null) &&
					(this.Budget == null || this.Budget.Equals(other.Budget));
		}

		#endregion
		#region Hashing Methods

		public override int GetHashCode()
		{
			// XOR with 0 leaves the hash unchanged, and a null Budget hashes to 0, in line with
			// Equals treating two nulls as equal.
			return 0 ^ (Budget?.GetHashCode() ?? 0);
		}

		#endregion
	}
}
