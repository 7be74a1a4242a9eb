/*
 * Filters one measure with up to two comparisons joined by an operator. The implicit conversion to
 * StringFilterPair produces the measure name and a combined filter expression built from these
 * parts. Equality and hashing cover every field except ExtensionData.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "CubeMeasureFilter", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class CubeMeasureFilter : IExtensibleDataObject
	{
		/// <summary>
		/// An empty or null measure throws ArgumentNullException.
		/// </summary>
		public CubeMeasureFilter(string measure)
		{
			if (string.IsNullOrEmpty(measure))
			{
				throw new ArgumentNullException(@"measure");
			}

			this.Measure = measure;
		}

		[DataMember(Name = "measure")]
		public string Measure { get; private set; }

		[DataMember(Name = "comparer1")]
		public string Comparer1 { get; set; }

		[DataMember(Name = "comparer2")]
		public string Comparer2 { get; set; }

		[DataMember(Name = "operator")]
		public string Operator { get; set; }

		[DataMember(Name = "value1")]
		public string Value1 { get; set; }

		[DataMember(Name = "value2")]
		public string Value2 { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// A comparison is used only when its comparer is non-empty. The operator is placed between
		/// the two parts only when both are present. For example, "&gt;" with "10", "&lt;" with
		/// "20" and operator "&amp;" give "&gt;10&amp;&lt;20". Comparer1 "=" with "5" and no
		/// Comparer2 gives "5", and no comparers at all give an empty string.
		/// </summary>
		public static implicit operator StringFilterPair(CubeMeasureFilter filter)
		{
			string filterValue;
			var firstFilterValue = string.Empty;
			var secondFilterValue = string.Empty;

			if (!string.IsNullOrEmpty(filter.Comparer1))
			{
				firstFilterValue = GetFilterValue(filter.Comparer1, filter.Value1);
			}

			if (!string.IsNullOrEmpty(filter.Comparer2))
			{
				secondFilterValue = GetFilterValue(filter.Comparer2, filter.Value2);
			}

			if (!string.IsNullOrEmpty(firstFilterValue) && !string.IsNullOrEmpty(secondFilterValue))
			{
				filterValue = firstFilterValue + filter.Operator + secondFilterValue;
			}
			else
			{
				filterValue = !string.IsNullOrEmpty(firstFilterValue) ? firstFilterValue : secondFilterValue;
			}

			return new StringFilterPair(filter.Measure, filterValue);
		}

		/// <summary>
		/// An "=" comparer is dropped so only the value remains. A null or empty value becomes two
		/// single quotes, so "&gt;" with "" gives "&gt;''".
		/// </summary>
		private static string GetFilterValue(string comparer, string value)
		{
			value = string.IsNullOrEmpty(value) ? "''" : value;
			return comparer == @"=" ? value : comparer + value;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			var other = (CubeMeasureFilter)obj;
			if (this.Measure != other.Measure)
			{
				return false;
			}
			if (this.Comparer1 != other.Comparer1)
			{
				return false;
			}
			if (this.Comparer2 != other.Comparer2)
			{
				return false;
			}
			if (this.Value1 != other.Value1)
			{
				return false;
			}
			if (this.Value2 != other.Value2)
			{
				return false;
			}
			if (this.Operator != other.Operator)
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= this.Measure.GetHashCode();
			hash ^= this.Comparer1 == null ? 0 : this.Comparer1.GetHashCode();
			hash ^= this.Comparer2 == null ? 0 : this.Comparer2.GetHashCode();
			hash ^= this.Value1 == null ? 0 : this.Value1.GetHashCode();
			hash ^= this.Value2 == null ? 0 : this.Value2.GetHashCode();
			hash ^= this.Operator == null ? 0 : this.Operator.GetHashCode();

			return hash;
		}
	}
}
