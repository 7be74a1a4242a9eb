/*
 * Holds one budget form for data-contract serialization. It carries the form's id, name and
 * template flag, the selected GL accounts, filters, columns and dimension values, and cached name
 * strings and counters. Lists are exposed through read-only properties that create their backing
 * fields on first read. Only those private fields are serialized, so a deserialized instance with
 * no list data still returns an empty list. Equals compares every data member, lists pairwise in
 * order. GetHashCode sums member hashes, so the order of items inside a list does not change the
 * hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting {
	[Obfuscation( Exclude = true )]
	[DataContract( Name = "BudgetFormModel", Namespace = "https://budgeting.example/ServiceTier/Schemas/2015/3" )]
	class BudgetFormModel : IExtensibleDataObject {
		/// <summary>
		/// Chains to the main constructor with id -1, so the name check still applies.
		/// </summary>
		public BudgetFormModel( string name, bool isTemplate = false ) : this( -1, name, isTemplate ) { }

		public BudgetFormModel( long id, string name, bool isTemplate = false ) {
			// Only null or empty names are rejected, so a name of spaces such as "  " passes.
			// These checks run only for objects built in code, because data-contract
			// deserialization does not call constructors.
			if( string.IsNullOrEmpty( name ) ) {
				throw new ArgumentNullException( "name" );
			}

			Id = id;
			Name = name;

			IsTemplate = isTemplate;
		}


		#region IExtensibleDataObject

		/// <summary>
		/// Keeps members from newer contract versions that this type does not declare, so they
		/// survive a read and write round trip.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion // IExtensibleDataObject

		[DataMember]
		public long Id { get; set; }
		[DataMember]
		public string Name { get; set; }

		public List<DimensionValueModel> GLAccounts {
			// The field, not this property, is serialized. If the payload has no list, the field
			// stays null until this getter first runs and stores a new empty list.
			get { return myGlAccounts ?? ( myGlAccounts = new List<DimensionValueModel>() ); }
		}
		[DataMember]
		private List<DimensionValueModel> myGlAccounts;

		[DataMember]
		public long DefaultAssignmentId { get; set; }

		public List<DimensionModel> Filters {
			get { return myFilters ?? ( myFilters = new List<DimensionModel>() ); }
		}
		[DataMember]
		private List<DimensionModel> myFilters;

		public List<DimensionModel> Columns {
			get { return myColumns ?? ( myColumns = new List<DimensionModel>() ); }
		}
		[DataMember]
		private List<DimensionModel> myColumns;

		public List<DimensionValueModel> DimensionValues {
			get { return myDimensionValues ?? ( myDimensionValues = new List<DimensionValueModel>() ); }
		}
		[DataMember]
		private List<DimensionValueModel> myDimensionValues;

		[DataMember]
		public int UnsubmittedEntryCount { get; set; }

		[DataMember]
		public bool IsTemplate { get; set; }

		[DataMember]
		public CompletionType CompletionType { get; set; }

		[DataMember]
		public string GlAccountNames { get; set; }

		[DataMember]
		public string FilterNames { get; set; }

		[DataMember]
		public string ColumnNames { get; set; }

		[DataMember]
		public long? NodeId { get; set; }

		public override bool Equals( object obj ) {
			if( obj == null || GetType() != obj.GetType() ) return false;

			var other = ( BudgetFormModel )obj;

			if( Id != other.Id ) return false;
			if( !Name.IsEquivalentTo( other.Name ) ) return false;
			// The count check must come first. The next line indexes other.GLAccounts by this
			// list's positions, which would go out of range if this list were longer. Two lists
			// are equal only with the same elements in the same order.
			if( GLAccounts.Count != other.GLAccounts.Count ) return false;
			if( GLAccounts.Where( ( m, i ) => !m.Equals( other.GLAccounts[i] ) ).Any() ) return false;
			if( DefaultAssignmentId != other.DefaultAssignmentId ) return false;
			if( Filters.Count != other.Filters.Count ) return false;
			if( Filters.Where( ( m, i ) => !m.Equals( other.Filters[i] ) ).Any() ) return false;
			if( Columns.Count != other.Columns.Count ) return false;
			if( Columns.Where( ( m, i ) => !m.Equals( other.Columns[i] ) ).Any() ) return false;
			if( DimensionValues.Count != other.DimensionValues.Count ) return false;
			if( DimensionValues.Where( ( m, i ) => !m.Equals( other.DimensionValues[i] ) ).Any() ) return false;
			if( UnsubmittedEntryCount != other.UnsubmittedEntryCount ) return false;
			if( IsTemplate != other.IsTemplate ) return false;
			if( CompletionType != other.CompletionType ) return false;
			if( !GlAccountNames.IsEquivalentTo( other.GlAccountNames ) ) return false;
			if( !FilterNames.IsEquivalentTo( other.FilterNames ) ) return false;
			if( !ColumnNames.IsEquivalentTo( other.ColumnNames ) ) return false;
			if( NodeId != other.NodeId ) return false;

			return true;
		}

		public override int GetHashCode() {
			// Each list contributes the sum of its non-null element hashes, and that sum wraps on
			// overflow instead of throwing.
			return
				Id.GetHashCode() +
				Name.ToLower().GetHashCode() +
				DefaultAssignmentId.GetHashCode() +
				UnsubmittedEntryCount.GetHashCode() +
				IsTemplate.GetHashCode() +
				CompletionType.GetHashCode() +
				( GlAccountNames?.GetHashCode() ?? 0 ) +
				( FilterNames?.GetHashCode() ?? 0 ) +
				( ColumnNames?.GetHashCode() ?? 0 ) +
				NodeId.GetHashCode() +
				GLAccounts.Where( dimension => dimension != null ).Aggregate( 0, ( sum, dimension ) => unchecked( sum + dimension.GetHashCode() ) ) +
				Filters.Where( filter => filter != null ).Aggregate( 0, ( sum, filter ) => unchecked( sum + filter.GetHashCode() ) ) +
				Columns.Where( column => column != null ).Aggregate( 0, ( sum, column ) => unchecked( sum + column.GetHashCode() ) ) +
				DimensionValues.Where( value => value != null ).Aggregate( 0, ( sum, value ) => unchecked( sum + value.GetHashCode() ) );
		}
	}
}
