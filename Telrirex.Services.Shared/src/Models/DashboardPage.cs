/*
 * A dashboard page identified by a Guid, with a name and an order number. Dashboard.Equals relies
 * on the value equality defined here when it compares page lists.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "DashboardPage", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class DashboardPage : IExtensibleDataObject
	{

		#region Public properties

		#region Id

		[DataMember(Name = "id")]
		public Guid Id { get; set; }

		#endregion

		#region Name

		[DataMember(Name = "name")]
		public string Name { get; set; }

		#endregion

		#region OrderId

		[DataMember(Name = "orderId")]
		public long OrderId { get; set; }

		#endregion

		public ExtensionDataObject ExtensionData { get; set; }
		
		#endregion

		#region Constructor(s)

		public DashboardPage(Guid id, string name, long orderId)
		{
			// Empty names throw as well. Deserialized pages bypass this check, because their
			// constructor is not run.
			if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

			Id = id;
			Name = name;
			OrderId = orderId;
		}

		#endregion

		#region Overrides

		#region Equals(), GetHashCode()

		/// <summary>
		/// Compares all three properties, and Name uses ordinal string equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;

			var viz = (DashboardPage) obj;
			if (Id != viz.Id) return false;
			if (Name != viz.Name) return false;
			if (OrderId != viz.OrderId) return false;

			return true;
		}

		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= Id.GetHashCode();
			// Null, empty and whitespace-only names all contribute 0. This stays consistent with
			// Equals, because equal names always produce equal contributions.
			hash ^= String.IsNullOrWhiteSpace(Name) ? 0 : Name.GetHashCode();
			hash ^= OrderId.GetHashCode();
			return hash;
		}

		#endregion

		#endregion

	}
}
