/*
 * Keys accounts by their account string and records each added account's index in
 * SortedAccountIndexes, in the order the accounts were added.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Runtime.Serialization; using System.Text; using GartaDex; namespace Telrirex.Data.Ado {

	[DataContract]
	class GpAccountDictionary : DictionaryBase<string, GpAccount> {
		public List<int> SortedAccountIndexes { get; } = new List<int>();

		public GpAccountDictionary() {
		}

		public GpAccountDictionary(IEnumerable<KeyValuePair<string, GpAccount>> accounts)
			: base(accounts) {
		}

		/// <summary>
		/// Null accounts are ignored, so they add neither an entry nor an index.
		/// </summary>
		public void Add(GpAccount account) {
			if (account != null) {
				Dictionary.Add(account.AccountString, account);
				SortedAccountIndexes.Add(account.AccountIndex);
			}
		}

		/// <summary>
		/// Both overrides discard the supplied key and go through Add(GpAccount), so the key is
		/// always the account's own AccountString.
		/// </summary>
		public override void Add(KeyValuePair<string, GpAccount> item) {
			Add(item.Value);
		}

		public override void Add(string key, GpAccount value) {
			Add(value);
		}
	}
}
