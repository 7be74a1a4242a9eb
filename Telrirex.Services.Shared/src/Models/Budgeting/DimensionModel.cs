/*
 * Represents one budget dimension: a code, a name, a main-account flag and an owned list of
 * DimensionValueModel entries. The list is created lazily from its serialized private field.
 * Equals compares the strings exactly with == and compares Values pairwise in order. GetHashCode
 * sums the value hashes regardless of their order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Services.Shared.Models.Budgeting {
	[Obfuscation( Exclude = true )]
	[DataContract( Name = "DimensionModel", Namespace = "https://budgeting.example/ServiceTier/Schemas/2015/3" )]
	[DebuggerDisplay( "{Code,nq} - {Name,nq}, Values: {Values.Count}" )]
	class DimensionModel : IExtensibleDataObject {
		/// <summary>
		/// Defaults the id to 0, the lowest value the main constructor allows.
		/// </summary>
		public DimensionModel( string code, string name, bool isMainAccount = false ) : this( 0, code, name, isMainAccount ) { }

		public DimensionModel( long id, string code, string name, bool isMainAccount = false ) {
			// Rejects negative ids, so the -1 default used by the budget and form models would
			// throw here. Name is validated before code, so when both are blank the exception
			// names name.
			if( id < 0 ) {
				throw new ArgumentOutOfRangeException( "id" );
			}

			if( string.IsNullOrWhiteSpace( name ) ) {
				throw new ArgumentNullException( "name" );
			}

			if( string.IsNullOrWhiteSpace( code ) ) {
				throw new ArgumentNullException( "code" );
			}

			Id = id;
			Code = code;
			Name = name;
			IsMainAccount = isMainAccount;
		}


		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public string Code { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public bool IsMainAccount { get; set; }

		public List<DimensionValueModel> Values {
			get { return myValues ?? ( myValues = new List<DimensionValueModel>() ); }
		}
		[DataMember]
		private List<DimensionValueModel> myValues;


		#region IExtensibleDataObject

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		public override bool Equals( object obj ) {
			if( obj == null || GetType() != obj.GetType() ) return false;

			var other = ( DimensionModel )obj;

			if( Id != other.Id ) return false;
			if( Code != other.Code ) return false;
			if( Name != other.Name ) return false;
			if( IsMainAccount != other.IsMainAccount ) return false;
			// Counts are compared before other.Values is indexed, so positions stay in range. Each
			// element's Equals recurses into that value's children.
			if( Values.Count != other.Values.Count ) return false;
			if( Values.Where( ( m, i ) => !m.Equals( other.Values[i] ) ).Any() ) return false;

			return true;
		}

		/// <summary>
		/// Null values are skipped and the sum wraps on overflow. Reordering Values leaves the hash
		/// unchanged, which still agrees with the ordered Equals because equal lists hold the same
		/// elements.
		/// </summary>
		public override int GetHashCode() {
			return
				Id.GetHashCode() +
				( Code?.GetHashCode() ?? 0 ) +
				( Name?.GetHashCode() ?? 0 ) +
				IsMainAccount.GetHashCode() +
				Values
					.Where( value => value != null )
					.Aggregate( 0, ( sum, value ) => unchecked( sum + value.GetHashCode() ) );
		}
	}
}
