/*
 * Dashboard metadata contract: identity, data source, cube, size, theme, lock, share and version
 * flags, plus lazily created filter and page lists. The constructor fills defaults that
 * deserialization does not apply, because a data contract serializer skips constructors. Equality
 * and hashing use only DataSourceId, Id and Cube, so two infos whose names or pages differ still
 * compare equal.
 */
using GartaDex;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "DashboardInfo", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class DashboardInfo : IExtensibleDataObject
	{
		/// <summary>
		/// These are null until their getters first run, so Filters and Pages never return null.
		/// </summary>
		private Collection<StringFilterPair> myStringFilters;
		private Collection<DashboardPage> myPages;
		private string myImageByteString;

		#region Public properties

		#region Id

		[DataMember(Name = "id")]
		public long? Id { get; set; }

		#endregion

		#region Name

		[DataMember(Name = "name")]
		public string Name { get; set; }

		#endregion

		#region Description

		[DataMember(Name = "description")]
		public string Description { get; set; }

		#endregion

		#region DataSourceId

		[DataMember(Name = "dataSourceId")]
		public long DataSourceId { get; set; }

		#endregion

		#region Cube

		[DataMember(Name = "cube")]
		public string Cube { get; set; }

		#endregion

		#region Filters

		[DataMember(Name = "filters")]
		public Collection<StringFilterPair> Filters { get { return myStringFilters ?? (myStringFilters = new Collection<StringFilterPair>()); } }

		#endregion

		#region ImageByteString

		[DataMember(Name = "imageByteString", IsRequired = false)]
		public string ImageByteString 
		{
			// A null value is turned into an empty string and stored, so reads never return null.
			// Setting null and then reading returns "".
			get
			{
				if (myImageByteString == null)
					myImageByteString = string.Empty;
				return myImageByteString;
			}
			set
			{
				myImageByteString = value;
			}
		}

		#endregion

		#region Width

		[DataMember(Name = "width")]
		public int Width { get; set; }

		#endregion

		#region Height

		[DataMember(Name = "height")]
		public int Height { get; set; }

		#endregion

		#region GridSize

		[DataMember(Name = "gridSize")]
		public int? GridSize { get; set; }

		#endregion

		#region Theme

		[DataMember(Name = "theme")]
		public string Theme { get; set; }

		#endregion

		#region DashboardLock

		[DataMember(Name = "dashboardLock")]
		public DashboardLock DashboardLock { get; set; }

		#endregion

		#region ModifiedDate

		[DataMember(Name = "modifiedDate")]
		public DateTime ModifiedDate { get; set; }

		#endregion

		#region IsShared

		[DataMember(Name = "isShared")]
		public bool IsShared { get; set; }

		#endregion

		#region Version

		[DataMember(Name = "version")]
		public string Version { get; set; }

		#endregion

		#region IsIncompatible

		[DataMember(Name = "isIncompatible")]
		public bool IsIncompatible { get; set; }

		#endregion

		#region Pages

		[DataMember(Name = "pages")]
		public Collection<DashboardPage> Pages { get { return myPages ?? (myPages = new Collection<DashboardPage>()); } }

		#endregion

		#region UpdateDataSourceRequired

		[DataMember(Name = "updateDataSourceRequired")]
		public bool UpdateDataSourceRequired { get; set; }

		#endregion

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

		#region Constructor(s)

		public DashboardInfo(long dataSourceId, long? id, string name, string cube, string description)
		{
			// An empty name is rejected too: passing "" throws ArgumentNullException, not
			// ArgumentException.
			if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

			DataSourceId = dataSourceId;
			Id = id;
			Name = name;
			Cube = cube;
			Description = description;
			// Only instances built here get these defaults: the "silver" theme, an unlocked
			// DashboardLock with no user, and the current UTC time.
			Theme = "silver";

			DashboardLock = new DashboardLock() { LockingUser = null, Type = DashboardLockType.None };
			ModifiedDate = DateTime.UtcNow;
		}

		#endregion

		#region Overrides

		#region Equals()

		/// <summary>
		/// String.Equals on two strings is ordinal and treats two nulls as equal. A null Id equals
		/// only another null Id.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;

			var two = (DashboardInfo) obj;
			if (DataSourceId != two.DataSourceId) return false;
			if (Id != two.Id) return false;
			if (!String.Equals(Cube, two.Cube)) return false;
			return true;
		}

		#endregion

		#region GetHashCode()

		/// <summary>
		/// XORs exactly the three fields Equals compares, so equal infos hash the same. A null Cube
		/// contributes 0.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = 0;
			hash ^= DataSourceId.GetHashCode();
			hash ^= Id.GetHashCode();
			hash ^= Cube == null ? 0 : Cube.GetHashCode();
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
