using System;
using GartaDex;
using GartaDex.Attributes;
using Telrirex.Services.Shared.Models;
using System.Reflection;

namespace Telrirex.Data.Shared.Ado
{
	[Obfuscation(Exclude = true)]
#if SERVICE_TIER_INTERNAL
	internal
#else
	public
#endif
	class WarehouseDataSourceInfo : WarehouseDataSourceInfoBase
	{
		#region Fields

		private SettingValue<string> myDatabase;

		#endregion

		#region Properties

		[Serialize]
		[DefaultScope(SettingScope.Shared, SettingScope.User)]
		public SettingValue<string> Database
		{
			get
			{
				if (myDatabase == null)
				{
					myDatabase = string.Empty;
				}
				return myDatabase;
			}
			set
			{
				if (myDatabase != value)
				{
					OnPropertyChanged(nameof(Database));
				}
				myDatabase = value;
			}
		}
		#endregion

		#region ShouldImpersonate

		public override bool ShouldImpersonate
		{
			get { return WindowsAuthentication.Value && IsRunningInServiceTier; }
		}
		#endregion

		#region Constructor

		public WarehouseDataSourceInfo(string name, bool isShared = false)
			: base(name, DataSourceType.Warehouse, isShared)
		{
		}

		public WarehouseDataSourceInfo(Services.Shared.Models.DataSourceSettings settings)
			: base(settings)
		{
		}

		private WarehouseDataSourceInfo(string name, WarehouseDataSourceInfo copyFrom)
			: base(name, copyFrom)
		{
			myDatabase = copyFrom.Database.Clone();
		}
		#endregion

		#region Clone
		public override DataSourceInfo Clone(string name)
		{
			return new WarehouseDataSourceInfo(name, this);
		}
		#endregion

		#region LoadDefaultValues
		protected override void LoadDefaultValues()
		{
			base.LoadDefaultValues();
			Database = string.Empty;
		}
		#endregion


		#region Equals

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) { return false; }
			WarehouseDataSourceInfo otherCast = (WarehouseDataSourceInfo)obj;
			return
				base.Equals(otherCast) &&
				Database.Equals(otherCast.Database);
		}
		#endregion
		#region GetHashCode
		public override int GetHashCode()
		{
			return base.GetHashCode() ^ Database.GetHashCode();
		}
		#endregion
	}
}
