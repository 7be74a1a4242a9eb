/*
 * A serializable list of data views that can be looked up by an Id string, using IsEquivalentTo
 * for the match.
 */
using GartaDex;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Telrirex.Data.Ado
{
	[DataContract, KnownType( typeof( NlDataView ) )]
	internal class NlDataViewCollection : CollectionBase<NlDataView>
	{
		#region Properties
		/// <summary>
		/// Scans in order and returns the first view whose Id matches. When none matches it throws,
		/// so callers unsure of the Id should check Contains first.
		/// </summary>
		public NlDataView this[string dataviewId]
		{
			get
			{
				foreach (NlDataView budget in this)
				{
					if (budget.Id.IsEquivalentTo( dataviewId ))
					{
						return budget;
					}
				}

				throw new ArgumentOutOfRangeException( "dataviewId" );
			}
		}
		#endregion Properties

		#region Constructor
		public NlDataViewCollection() : base() { }
		public NlDataViewCollection( IEnumerable<NlDataView> budgets ) : base( budgets ) { }
		#endregion Constructor

		#region Methods
		public bool Contains( string dataviewId )
		{
			return this.Any( budget => budget.Id.IsEquivalentTo( dataviewId ) );
		}
		#endregion Methods
	}
}
