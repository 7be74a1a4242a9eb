/*
 * A viewer identity built on IdentityBase, plus two permission flags. Dashboard keeps viewers in a
 * separate list that its own Equals and GetHashCode ignore.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "DashboardViewer", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class DashboardViewer : IdentityBase
	{

		#region Public properties

		#region HasPermission

		[DataMember(Name = "hasPermission")]
		public bool HasPermission { get; set; }

		#endregion

		#region CanViewDashboard

		[DataMember(Name = "canViewDashboard")]
		public bool CanViewDashboard { get; set; }

		#endregion

		#endregion

		#region Constructor(s)

		public DashboardViewer(long? id = null, string name = null, IdentityType type = IdentityType.User)
			: base(id, name, type)
		{}

		#endregion

		#region Overrides

		#region Equals(), GetHashCode()

		/// <summary>
		/// Using "as" lets an instance of a derived class equal a DashboardViewer, unlike the exact
		/// type checks in the other models. The identity comparison itself is left to base.Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			var viz = obj as DashboardViewer;
			if (viz == null || !base.Equals(viz)) return false;

			if (HasPermission != viz.HasPermission) return false;
			if (CanViewDashboard != viz.CanViewDashboard) return false;

			return true;
		}

		/// <summary>
		/// A bool hashes to 1 for true and 0 for false, so with both flags true they cancel (1 ^ 1
		/// = 0). The hash is then the same as with both flags false.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= base.GetHashCode();
			hash ^= HasPermission.GetHashCode();
			hash ^= CanViewDashboard.GetHashCode();
			return hash;
		}

		#endregion

		#endregion

	}
}
