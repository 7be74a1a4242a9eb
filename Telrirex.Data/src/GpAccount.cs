/*
 * Holds one account as an immutable, data-contract-serializable value: its account string, numeric
 * index, description and profit-and-loss flag. Two accounts are equal when they have the same
 * runtime type, equivalent account strings, the same index and the same flag; Description takes no
 * part in equality.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Runtime.Serialization; using System.Text; using GartaDex; namespace Telrirex.Data.Ado {

	[DataContract]
	class GpAccount {
		[DataMember]
		public string AccountString { get; private set; }
		[DataMember]
		public int AccountIndex { get; private set; }
		[DataMember]
		public string Description { get; private set; }
		[DataMember]
		public bool IsPnLAccount { get; private set; }

		public GpAccount(string account, int index, string description, bool isPnLAccount) {
			AccountString = account;
			AccountIndex = index;
			Description = description;
			IsPnLAccount = isPnLAccount;
		}

		public override bool Equals(object obj) {
			if (obj == null || GetType() != obj.GetType())
				return false;

			GpAccount account = (GpAccount)obj;
			// Account strings are compared with IsEquivalentTo rather than ==.
			if (!AccountString.IsEquivalentTo(account.AccountString))
				return false;

			return AccountIndex == account.AccountIndex && IsPnLAccount == account.IsPnLAccount;
		}

		public override int GetHashCode() {
			return 0 ^ AccountString.GetHashCode() ^ AccountIndex.GetHashCode() ^ IsPnLAccount.GetHashCode();
		}
	}
}
