using System;
using GartaDex;
using GartaDex.Attributes;
using Telrirex.Services.Shared.Models;
using MSSettings = Telrirex.Services.Shared.Models;
using System.Reflection;

namespace Telrirex.Data.Shared.Ado
{
	[Obfuscation(Exclude = true)]
#if SERVICE_TIER_INTERNAL
	internal
#else
	public
#endif
	class GpDataSourceInfo : GpDataSourceInfoBase
	{
		#region Properties

		private SettingValue<string> myDynamicsDb;
		[Serialize]
		[DefaultScope(SettingScope.Shared, SettingScope.User)]
		public SettingValue<string> DynamicsDb
		{
			get
			{
				if (myDynamicsDb == null)
				{
					myDynamicsDb = "DYNAMICS";
				}
				else if (string.IsNullOrWhiteSpace(myDynamicsDb.Value))
				{
					myDynamicsDb.Value = "DYNAMICS";
				}
				return myDynamicsDb;
			}
			set
			{
				if (myDynamicsDb != value)
				{
					OnPropertyChanged(nameof(DynamicsDb));
				}
				myDynamicsDb = value;
			}
		}
		#endregion

		#region Constructor

		public GpDataSourceInfo(string name, bool isShared = false)
			: base(name, DataSourceType.GreatPlains, isShared)
		{
		}

		public GpDataSourceInfo(MSSettings.DataSourceSettings settings)
			: base(settings)
		{
		}

		private GpDataSourceInfo(string name, GpDataSourceInfo copyFrom)
			: base(name, copyFrom)
		{
			myDynamicsDb = copyFrom.DynamicsDb.Clone();
		}

		#endregion
		#region ShouldImpersonate

		public override bool ShouldImpersonate
		{
			get { return IsRunningInServiceTier && WindowsAuthentication.Value; }
		}
		#endregion

		#region Clone
		public override DataSourceInfo Clone(string name)
		{
			return new GpDataSourceInfo(name, this);
		}
		#endregion

		#region Equals

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) { return false; }
			GpDataSourceInfo otherCast = (GpDataSourceInfo)obj;
			return
				base.Equals(otherCast) &&
				DynamicsDb.Equals(otherCast.DynamicsDb);
		}
		#endregion
		#region GetHashCode
		public override int GetHashCode()
		{
			return base.GetHashCode() ^ DynamicsDb.GetHashCode();
		}
		#endregion
	}
}
