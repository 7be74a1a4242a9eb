/*
 * Represents a dimension value identified by code and value text, with a totaling string, a
 * removed flag and nested child values. The Children list forms a tree. Equals and GetHashCode
 * recurse down that tree, so two values match only if their whole subtrees match position by
 * position.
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
	[DataContract( Name = "DimensionValueModel", Namespace = "https://budgeting.example/ServiceTier/Schemas/2015/3" )]
	[DebuggerDisplay( "{Code,nq} - {Value,nq}, Children: {Children.Count}" )]
	class DimensionValueModel : IExtensibleDataObject {
		/// <summary>
		/// This shorter form always sets the id to 0 and removed to false.
		/// </summary>
		public DimensionValueModel( string code, string value, string totaling = "" ) : this( 0, code, value, totaling ) { }

		public DimensionValueModel( long id, string code, string value, string totaling = "", bool removed = false ) {
			// The id must be at least 0, and code is checked before value, so the exception names
			// the first blank argument in that order.
			if( id < 0 ) {
				throw new ArgumentOutOfRangeException( "id" );
			}

			if( string.IsNullOrWhiteSpace( code ) ) {
				throw new ArgumentNullException( "code" );
			}

			if( string.IsNullOrWhiteSpace( value ) ) {
				throw new ArgumentNullException( "value" );
			}

			Id = id;
			Code = code;
			Value = value;
			// A null totaling is stored as an empty string, so a value built with null compares
			// equal to one built with the default.
			Totaling = totaling ?? string.Empty;
			Removed = removed;
		}


		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public string Code { get; set; }

		[DataMember]
		public string Value { get; set; }

		[DataMember]
		public string Totaling { get; set; }

		[DataMember]
		public bool Removed { get; set; }

		public List<DimensionValueModel> Children {
			get { return myChildren ?? ( myChildren = new List<DimensionValueModel>() ); }
		}
		[DataMember]
		private List<DimensionValueModel> myChildren;


		#region IExtensibleDataObject

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		public override bool Equals( object obj ) {
			if( obj == null || GetType() != obj.GetType() ) return false;

			var other = ( DimensionValueModel )obj;

			if( Id != other.Id ) return false;
			if( Code != other.Code ) return false;
			if( Value != other.Value ) return false;
			if( Totaling != other.Totaling ) return false;
			if( Removed != other.Removed ) return false;
			if( Children.Count != other.Children.Count ) return false;
			// Children are compared by index after the count check. Each call recurses: a value
			// whose two children each hold one child makes Equals visit both levels.
			if( Children.Where( ( m, i ) => !m.Equals( other.Children[i] ) ).Any() ) return false;

			return true;
		}

		/// <summary>
		/// The children sum skips nulls and wraps on overflow, and each child's hash already
		/// includes its own children.
		/// </summary>
		public override int GetHashCode() {
			return
				Id.GetHashCode() +
				( Code?.GetHashCode() ?? 0 ) +
				( Value?.GetHashCode() ?? 0 ) +
				( Totaling?.GetHashCode() ?? 0 ) +
				Removed.GetHashCode() +
				Children
					.Where( child => child != null )
					.Aggregate( 0, ( sum, child ) => unchecked( sum + child.GetHashCode() ) );
		}
	}
}
