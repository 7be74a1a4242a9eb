/*
 * Describes a table index as an ordered array of key column names plus a clustered flag, with
 * value equality over both.
 */
using GartaDex;

using System.Linq;
using System.Runtime.Serialization;

namespace Telrirex.Data.Ado
{
	[DataContract]
	internal class Index
	{
		[DataMember]
		private string[] myKeyColumns;
		public string[] KeyColumns
        {
			get { return myKeyColumns; }
		}

        [DataMember]
        public bool IsClustered { get; private set; }

        public Index( string[] keyColumns, bool isClustered )
		{
			myKeyColumns = keyColumns;
			IsClustered = isClustered;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			Index value = (Index)obj;
			// Order matters here: the same columns in another order are not equal.
			if (!this.KeyColumns.SequenceEqual(value.KeyColumns))
			{
				return false;
			}
			if (IsClustered != value.IsClustered)
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hashCode = IsClustered.GetHashCode();
			// Summing the key hashes ignores order, so any two indexes that Equals accepts get the
			// same hash.
			this.KeyColumns.ForEach( k => hashCode += k.GetHashCode() );
			return hashCode;
		}
	}
}
