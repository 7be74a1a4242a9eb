/*
 * Holds a whole budget for data-contract serialization: identity, description, data source,
 * company and creation date. It also holds its forms, dimensions, periods, structure nodes, GL
 * account dimension and the current user's flags. Id, DataSource, Company and CreatedDate have
 * private setters, so only the constructor or the serializer sets them. Collections use the same
 * lazy pattern as the form model. Equals walks the data members in turn and delegates to each
 * element type's own Equals for forms, dimensions, periods and nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting {
	[Obfuscation( Exclude = true )]
	[DataContract( Name = "BudgetModel", Namespace = "https://budgeting.example/ServiceTier/Schemas/2015/3" )]
	class BudgetModel : IExtensibleDataObject {
		/// <summary>
		/// Chains with id -1; unlike DimensionModel, this type accepts a negative id.
		/// </summary>
		public BudgetModel( string name, string description, DataSourceModel dataSource, string company, DateTime createdDate ) : this( -1, name, description, dataSource, company, createdDate ) { }

		public BudgetModel( long id, string name, string description, DataSourceModel dataSource, string company, DateTime createdDate ) {
			// Name must contain a non-space character. A null description or company becomes an
			// empty string, while a null data source throws.
			if( string.IsNullOrWhiteSpace( name ) ) {
				throw new ArgumentNullException( "name" );
			}

			Id = id;
			Name = name;
			Description = description ?? string.Empty;
			DataSource = dataSource ?? throw new ArgumentNullException( "dataSource" );
			Company = company ?? string.Empty;
			CreatedDate = createdDate;
		}


		[DataMember]
		public long Id { get; private set; }
		
		[DataMember]
		public string Name { get; set; }
		
		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public DataSourceModel DataSource { get; private set; }

		[DataMember]
		public string Company { get; private set; }

		[DataMember]
		public DateTime CreatedDate { get; private set; }

		public List<BudgetFormModel> Forms {
			// The serialized field may be null after deserialization; this getter replaces it with
			// an empty list on first read.
			get { return myForms ?? ( myForms = new List<BudgetFormModel>() ); }
		}
		[DataMember]
		private List<BudgetFormModel> myForms;

		public List<DimensionModel> Dimensions {
			get { return myDimensions ?? ( myDimensions = new List<DimensionModel>() ); }
		}
		[DataMember]
		private List<DimensionModel> myDimensions;

		public List<BudgetPeriodModel> Periods {
			get { return myPeriods ?? ( myPeriods = new List<BudgetPeriodModel>() ); }
		}
		[DataMember]
		private List<BudgetPeriodModel> myPeriods;

		public List<BudgetStructureNodeModel> BudgetStructureNodes {
			get { return myBudgetStructureNodes ?? ( myBudgetStructureNodes = new List<BudgetStructureNodeModel>() ); }
		}
		[DataMember]
		private List<BudgetStructureNodeModel> myBudgetStructureNodes;

		[DataMember]
		public DimensionModel GLAccountDimension { get; set; }

		[DataMember]
		public bool IsCurrentUserAuthorized { get; set; }

		[DataMember]
		public bool IsCurrentUserOwner { get; set; }

		#region IExtensibleDataObject

		/// <summary>
		/// Carries members that this contract does not declare through a serialization round trip.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		public override bool Equals( object obj ) {
			if( obj == null || GetType() != obj.GetType() ) return false;

			var other = ( BudgetModel )obj;

			if( Id != other.Id ) return false;
			if( !Name.IsEquivalentTo( other.Name ) ) return false;
			if( !Description.IsEquivalentTo( other.Description ) ) return false;
			// The constructor refuses a null data source, so it is dereferenced here without a
			// check.
			if( !DataSource.Equals( other.DataSource ) ) return false;
			if( !Company.IsEquivalentTo( other.Company ) ) return false;
			if( CreatedDate != other.CreatedDate ) return false;
			// Each list is compared by count first, then element by element at matching positions,
			// so the indexing into the other list stays in range.
			if( Forms.Count != other.Forms.Count ) return false;
			if( Forms.Where( ( m, i ) => !m.Equals( other.Forms[i] ) ).Any() ) return false;
			if( Dimensions.Count != other.Dimensions.Count ) return false;
			if( Dimensions.Where( ( m, i ) => !m.Equals( other.Dimensions[i] ) ).Any() ) return false;
			if( Periods.Count != other.Periods.Count ) return false;
			if( Periods.Where( ( m, i ) => !m.Equals( other.Periods[i] ) ).Any() ) return false;
			if( BudgetStructureNodes.Count != other.BudgetStructureNodes.Count ) return false;
			if( BudgetStructureNodes.Where( ( m, i ) => !m.Equals( other.BudgetStructureNodes[i] ) ).Any() ) return false;
			// Exclusive or: if exactly one side is null the models differ. For example, null
			// against a dimension gives true ^ false, so false is returned. When both are null,
			// the next line is skipped as well.
			if( GLAccountDimension == null ^ other.GLAccountDimension == null ) return false;
			if( GLAccountDimension != null && !GLAccountDimension.Equals( other.GLAccountDimension ) ) return false;
			if( IsCurrentUserAuthorized != other.IsCurrentUserAuthorized ) return false;
			if( IsCurrentUserOwner != other.IsCurrentUserOwner ) return false;

			return true;
		}

		/// <summary>
		/// Description has its own fallback because its public setter can store null after
		/// construction. Null list entries are left out of the sums, and each list sum wraps on
		/// overflow.
		/// </summary>
		public override int GetHashCode() {
			return
				Id.GetHashCode() +
				Name.ToLower().GetHashCode() +
				( Description ?? string.Empty ).ToLower().GetHashCode() +
				DataSource.GetHashCode() +
				Company.ToLower().GetHashCode() +
				CreatedDate.GetHashCode() +
				GLAccountDimension?.GetHashCode() ??
				(
					IsCurrentUserAuthorized.GetHashCode() +
					IsCurrentUserOwner.GetHashCode() +
					Periods
						.Where( period => period != null )
						.Aggregate( 0, ( sum, period ) => unchecked( sum + period.GetHashCode() ) ) +
					BudgetStructureNodes
						.Where( node => node != null )
						.Aggregate( 0, ( sum, node ) => unchecked( sum + node.GetHashCode() ) ) +
					Forms
						.Where( form => form != null )
						.Aggregate( 0, ( sum, form ) => unchecked( sum + form.GetHashCode() ) ) +
					Dimensions
						.Where( dimension => dimension != null )
						.Aggregate( 0, ( sum, dimension ) => unchecked( sum + dimension.GetHashCode() ) ) );
		}
	}
}
