using System;
using System.Linq;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
	/// <summary>
	/// Describes how a source table links to a dimension table. It covers three cases: dimension
	/// set entries (table 480), budgets (table 361), and a generic form derived from the primary
	/// keys.
	/// </summary>
	internal class NavDimRelation
	{
		#region Private Fields
		private string myDimCode;
		private NavLinkCollection myLinks;
		#endregion

		#region Properties
		public NavTableInfo DimTable { get; private set; }

		public NavTableInfo SourceTable { get; private set; }

		public NavLinkCollection Links
		{
			get { return myLinks ?? (myLinks = new NavLinkCollection()); }
		}

		public NavFieldInfo CodeField { get; private set; }

		public NavFieldInfo ValueField { get; private set; }

		public string DimCode
		{
			// The stored code is exposed with an "@@" prefix. Clone passes the raw field so the
			// prefix is not doubled.
			get { return "@@" + myDimCode; }
			set { myDimCode = value; }
		}

		public string DimValue { get; set; }
		#endregion Properties

		#region Constructors
		private NavDimRelation(NavTableInfo sourceTable, NavTableInfo dimTable)
		{
			DimTable = dimTable ?? throw new ArgumentNullException("dimTable");
			SourceTable = sourceTable ?? throw new ArgumentNullException("sourceTable");

			if (dimTable.Number == 480)
			{
				// The dimension set entry dimension relationship is based off of the DimensionSetID field in the source table, which always must have
				// a value of 480. So no need to look at any other fields.
				AddDimensionSetLinks(sourceTable);
				return;
			}

			if (dimTable.Number == 361)
			{
				AddBudgetLinks(sourceTable, dimTable);
				return;
			}

			AddLinks(sourceTable, dimTable);
		}
		#endregion Constructors

		/// <summary>
		/// Argument nulls still throw. Any failure while building links, such as a missing field,
		/// is logged and reported as false.
		/// </summary>
		public static bool TryCreateNavDimRelation(NavTableInfo sourceTable, NavTableInfo dimTable, out NavDimRelation dimRelation)
		{
			if (sourceTable == null)
			{
				throw new ArgumentNullException("sourceTable");
			}
			if (dimTable == null)
			{
				throw new ArgumentNullException("dimTable");
			}
			try
			{
				dimRelation = new NavDimRelation(sourceTable, dimTable);
				return true;
			}
			catch (Exception exception)
			{
				JetLogger.Instance.Log(exception);
				dimRelation = null;
				return false;
			}
		}


		#region Methods
		public NavStringFilterCollection GetDimFilters()
		{
			NavStringFilterCollection filters = new NavStringFilterCollection();

			// These two NavDimRelation types base the query off the information in source table, which doesn't have a table number
			// constraint so don't add it
			if (DimTable.Number != 480
				&& DimTable.Number != 361)
			{
				// Field 1 of a generic dimension table holds the source table number.
				filters.Add(new NavFilterInfo<string>(DimTable.NavFields[1], SourceTable.Number.ToString(), false));
			}
			filters.Add(new NavFilterInfo<string>(CodeField, DimCode, false));
			filters.Add(new NavFilterInfo<string>(ValueField, DimValue, false));

			return filters;
		}

		/// <summary>
		/// The constructor rebuilds the links from the two tables. Only the field and code values
		/// are copied.
		/// </summary>
		public NavDimRelation Clone()
		{
			return new NavDimRelation(SourceTable, DimTable)
			{
				CodeField = CodeField,
				ValueField = ValueField,
				DimCode = myDimCode,
				DimValue = DimValue
			};
		}
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			NavDimRelation dimRelationObj = (NavDimRelation)obj;

			if (!SourceTable.Equals(dimRelationObj.SourceTable))
			{
				return false;
			}
			if (!DimTable.Equals(dimRelationObj.DimTable))
			{
				return false;
			}
			if (!CodeField.Equals(dimRelationObj.CodeField))
			{
				return false;
			}
			if (!ValueField.Equals(dimRelationObj.ValueField))
			{
				return false;
			}
			if (!DimCode.Equals(dimRelationObj.DimCode))
			{
				return false;
			}
			if (!DimValue.Equals(dimRelationObj.DimValue))
			{
				return false;
			}
			if (!Links.Equals(dimRelationObj.Links))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// XOR of the same values Equals compares, so equal relations get equal hashes. DimValue
		/// must be set, or this and Equals throw.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 0;
			hash ^= SourceTable.GetHashCode();
			hash ^= DimTable.GetHashCode();
			hash ^= CodeField.GetHashCode();
			hash ^= ValueField.GetHashCode();
			hash ^= DimCode.GetHashCode();
			hash ^= DimValue.GetHashCode();
			hash ^= Links.GetHashCode();
			return hash;
		}
		#endregion Methods

		#region Private Methods
		private void AddDimensionSetLinks(NavTableInfo sourceTable)
		{
			CodeField = NavTables.DimensionSetEntry.NavFields.DimensionCode;
			ValueField = NavTables.DimensionSetEntry.NavFields.DimensionValueCode;

			NavFieldInfo sourceField = sourceTable.NavFields[480];
			Links.Add(new NavLink(NavTables.DimensionSetEntry.NavFields.DimensionSetID, sourceField));
		}

		private void AddBudgetLinks(NavTableInfo sourceTable, NavTableInfo dimTable)
		{
			CodeField = dimTable.NavFields[2];
			ValueField = dimTable.NavFields[3];

			NavFieldInfo budgetNameLinkField = dimTable.NavFields[1];
			NavFieldInfo sourceField = sourceTable.NavFields[1];

			Links.Add(new NavLink(budgetNameLinkField, sourceField));
		}

		/// <summary>
		/// In the dimension key, the last field is the code, the key fields in between link to the
		/// source key by position, and the first field is not linked. For example, with a dim key
		/// (Table, No., Code) and a source key (No.), No. links to the source's first key field.
		/// Dimension fields beyond the source key's length get a null link, which acts as a
		/// wildcard.
		/// </summary>
		private void AddLinks(NavTableInfo sourceTable, NavTableInfo dimTable)
		{
			// The assumption is made here that we only want to keep the
			// first key in the link. This is to avoid unnecessary 
			// complexity

			NavKeyFieldCollection dimKey = dimTable.PrimaryKey.Fields;
			NavKeyFieldCollection sourceKey = sourceTable.PrimaryKey.Fields;

			// The last field in the key is the code field. The next field
			// is the value field.
			CodeField = dimKey[dimKey.Count - 1];
			// The value field is assumed to be the field numbered right after the code field.
			ValueField = dimTable.NavFields[CodeField.Number + 1];

			for (int index = 1; index < dimKey.Count - 1; index++)
			{
				NavFieldInfo dimField = dimKey[index];
				if (index <= sourceKey.Count)
				{
					NavFieldInfo sourceField = sourceKey[index - 1];
					Links.Add(new NavLink(dimField, sourceField));
				}
				else
				{
					// If the dimension key contains more fields we
					// simply apply a wild card
					Links.Add(new NavLink(dimField, null));
				}
			}
		}
		#endregion Private Methods
	}
}
