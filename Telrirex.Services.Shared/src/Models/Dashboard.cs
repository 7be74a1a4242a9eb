/*
 * A dashboard model that wraps a DashboardInfo, which holds the metadata, filters and pages, and
 * adds its own visuals and viewers lists. Most scalar properties pass straight through to Info, so
 * Info must never be null; both constructors enforce this. Equals compares a chosen set of fields
 * and the filter, page and visual lists item by item in order. GetHashCode XORs the same fields,
 * and ToString delegates to ToJson.
 */
using GartaDex;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "Dashboard", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class Dashboard : IExtensibleDataObject
	{
		/// <summary>
		/// These stay null until the Visuals or Viewers getter first runs. A data contract
		/// serializer does not run constructors, and for get-only collection members it reads the
		/// getter and adds items to the list it returns, so the lazy getters still supply a list.
		/// </summary>
		private Collection<VisualBase> myVisuals;
		private Collection<DashboardViewer> myViewers;

		#region Public properties

		#region DashboardInfo

		[DataMember(Name = "info")]
		public DashboardInfo Info { get; set; }

		#endregion

		#region Visuals

		[DataMember(Name = "visuals")]
		public Collection<VisualBase> Visuals { get { return myVisuals ?? (myVisuals = new Collection<VisualBase>()); } }

		#endregion

		#region Viewers

		[DataMember(Name = "viewers")]
		public Collection<DashboardViewer> Viewers { get { return myViewers ?? (myViewers = new Collection<DashboardViewer>()); } }

		#endregion

		/// <summary>
		/// Each of these reads or writes Info directly, so a null Info (possible through the public
		/// setter) makes every one of them throw NullReferenceException. Filters and Pages are
		/// get-only and return Info's lazily created lists.
		/// </summary>
		public long? Id { get { return Info.Id; } set { Info.Id = value; } }
		public string Name { get { return Info.Name; } set { Info.Name = value; } }
		public string Description { get { return Info.Description; } set { Info.Description = value; } }
		public long DataSourceId { get { return Info.DataSourceId; } set { Info.DataSourceId = value; } }
		public string Cube { get { return Info.Cube; } set { Info.Cube = value; } }
		public Collection<StringFilterPair> Filters { get { return Info.Filters; } }
		public string ImageByteString { get { return Info.ImageByteString; } set { Info.ImageByteString = value; } }
		public int Width { get { return Info.Width; } set { Info.Width = value; } }
		public int Height { get { return Info.Height; } set { Info.Height = value; } }
		public int? GridSize { get { return Info.GridSize; } set { Info.GridSize = value; } }
		public string Theme { get { return Info.Theme; } set { Info.Theme = value; } }
		public DateTime ModifiedDate { get { return Info.ModifiedDate; } set { Info.ModifiedDate = value; } }
		public bool IsShared { get { return Info.IsShared; } set { Info.IsShared = value; } }
		public string Version { get { return Info.Version; } set { Info.Version = value; } }
		public DashboardLock DashboardLock { get { return Info.DashboardLock; } set { Info.DashboardLock = value; } }
		public bool IsIncompatible { get { return Info.IsIncompatible; } set { Info.IsIncompatible = value; } }
		public bool UpdateDataSourceRequired { get { return Info.UpdateDataSourceRequired; } set { Info.UpdateDataSourceRequired = value; } }
		public Collection<DashboardPage> Pages { get { return Info.Pages; } }

		/// <summary>
		/// Holds members from a newer contract that this class does not know, so they survive a
		/// deserialize and serialize round trip.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Delegates validation to DashboardInfo, which throws ArgumentNullException for a null or
		/// empty name.
		/// </summary>
		public Dashboard(long dataSourceId, long? id, string name, string cube, string description)
			: this(new DashboardInfo(dataSourceId, id, name, cube, description))
		{ }

		public Dashboard(DashboardInfo info)
		{
			if (info == null) throw new ArgumentNullException("info");

			Info = info;
		}
		
		#endregion

		#region Overrides

		#region Equals()

		/// <summary>
		/// The exact type check means an instance of a derived class never equals a Dashboard.
		/// Dashboards that differ only in ImageByteString, GridSize, ModifiedDate, DashboardLock,
		/// UpdateDataSourceRequired, Viewers or ExtensionData compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;

			var other = (Dashboard)obj;
			if (DataSourceId != other.DataSourceId) return false;
			// Lifted comparison on long?: two null ids are equal, and null against any value is
			// unequal.
			if(Id != other.Id) return false;
			if (Name != other.Name) return false;
			if (Description != other.Description) return false;
			if (!String.Equals(Cube, other.Cube)) return false;
			if (Width != other.Width) return false;
			if (Height != other.Height) return false;
			if (Theme != other.Theme) return false;

			if (Filters.Count != other.Filters.Count) return false;
			// The indexed Where pairs item i with the other list's item i, so the same filters in
			// a different order are unequal. The count check above keeps the index in range, and a
			// null item on this side throws.
			if (Filters.Where((t, i) => !t.Equals(other.Filters[i])).Any()) return false;

			if (IsShared != other.IsShared) return false;
			if (Version != other.Version) return false;
			if (IsIncompatible != other.IsIncompatible) return false;

			if (Pages.Count != other.Pages.Count) return false;
			if (Pages.Where((t, i) => !t.Equals(other.Pages[i])).Any()) return false;
			
			if (Visuals.Count != other.Visuals.Count) return false;
			if (Visuals.Where((t, i) => !t.Equals(other.Visuals[i])).Any()) return false;
			
			return true;
		}

		#endregion

		#region GetHashCode()

		/// <summary>
		/// Hashes only fields that Equals also compares. XOR ignores order and cancels pairs: two
		/// equal pages give equal hashes, which XOR to 0, so the hash is as if neither page were
		/// present. Null list items are skipped, and a null Id hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= DataSourceId.GetHashCode();
			hash ^= Id.GetHashCode();
			hash ^= Name == null ? 0 : Name.GetHashCode();
			hash ^= Description == null ? 0 : Description.GetHashCode();
			hash ^= Cube == null ? 0 : Cube.GetHashCode();
			hash ^= Width.GetHashCode();
			hash ^= Height.GetHashCode();
			hash ^= Theme == null ? 0 : Theme.GetHashCode();
			hash ^= IsShared.GetHashCode();
			hash ^= Version == null ? 0 : Version.GetHashCode();
			hash ^= IsIncompatible.GetHashCode();
			foreach (var visual in Visuals)
			{
				if (visual != null)
					hash ^= visual.GetHashCode();
			}
			foreach (var filter in Filters)
			{
				if (filter != null)
					hash ^= filter.GetHashCode();
			}
			foreach (var page in Pages)
			{
				if (page != null)
					hash ^= page.GetHashCode();
			}
			return hash;
		}

		#endregion

		public override string ToString()
		{
			return this.ToJson();
		}

		#endregion

	}
}
