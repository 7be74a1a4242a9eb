using System;
using Microsoft.Data.SqlClient;
using System.Reflection;
using GartaDex;
using Telrirex.Services.Shared.Models;
using MSSettings = Telrirex.Services.Shared.Models;
using GartaDex.Attributes;

namespace Telrirex.Data.Shared.Ado
{
	[Obfuscation(Exclude = true)]
#if SERVICE_TIER_INTERNAL
	internal
#else
	public
#endif
	class WarehouseDataSourceInfoBase : AdoDataSourceInfo, IAuthenticationInfo
	{
		#region Fields

		private SettingValue<string> myServer;
		private SettingValue<bool> myWindowsAuthentication;
		private SettingValue<SqlAuthenticationMethod> mySqlAuthenticationMethod;
		private SettingValue<string> myUserId;
		private SettingValue<string> myPassword;
		#endregion

		#region Properties

		[Serialize]
		[DefaultScope(SettingScope.Shared, SettingScope.User)]
		public SettingValue<string> Server
		{
			get
			{
				if (myServer == null)
				{
					myServer = string.Empty;
				}
				return myServer;
			}
			set
			{
				if (myServer != value)
				{
					OnPropertyChanged(nameof(Server));
				}
				myServer = value;
			}
		}
		[Serialize]
		[DefaultScope(SettingScope.Shared)]
		public virtual SettingValue<bool> WindowsAuthentication
		{
			get { return myWindowsAuthentication; }
			set
			{
				if (myWindowsAuthentication != value)
				{
					OnPropertyChanged(nameof(WindowsAuthentication));
				}
				myWindowsAuthentication = value;
			}
		}

		[Serialize]
		[DefaultScope(SettingScope.Shared)]
		public virtual SettingValue<SqlAuthenticationMethod> SqlAuthenticationMethodType
		{
			get { return mySqlAuthenticationMethod; }
			set
			{
				if (mySqlAuthenticationMethod != value)
				{
					OnPropertyChanged(nameof(SqlAuthenticationMethodType));
				}
				mySqlAuthenticationMethod = value;
			}
		}

		[Serialize]
		[Encrypt]
		[DefaultScope(SettingScope.Shared)]
		public SettingValue<string> UserId
		{
			get
			{
				if (myUserId == null)
				{
					myUserId = string.Empty;
				}
				return myUserId;
			}
			set
			{
				if (myUserId != value)
				{
					OnPropertyChanged(nameof(UserId));
				}
				myUserId = value;
			}
		}

		[Serialize]
		[Encrypt]
		[DefaultScope(SettingScope.Shared)]
		public SettingValue<string> Password
		{
			get
			{
				if (myPassword == null)
				{
					myPassword = string.Empty;
				}
				return myPassword;
			}
			set
			{
				if (myPassword != value)
				{
					OnPropertyChanged(nameof(Password));
				}
				myPassword = value;
			}
		}
		#endregion


		#region Constructor

		protected WarehouseDataSourceInfoBase(string name, DataSourceType type, bool isShared = false)
			: base(name, type, isShared)
		{
		}

		public WarehouseDataSourceInfoBase(MSSettings.DataSourceSettings settings)
			: base(settings)
		{
		}

		protected WarehouseDataSourceInfoBase(string name, WarehouseDataSourceInfoBase copyFrom)
			: base(name, copyFrom)
		{
			myServer = copyFrom.Server.Clone();
			myWindowsAuthentication = copyFrom.WindowsAuthentication.Clone();
			myUserId = copyFrom.UserId.Clone();
			myPassword = copyFrom.Password.Clone();
			mySqlAuthenticationMethod = copyFrom.mySqlAuthenticationMethod.Clone();
		}
		#endregion

		#region LoadDefaultValues
		protected override void LoadDefaultValues()
		{
			base.LoadDefaultValues();
			Server = string.Empty;
			WindowsAuthentication = true;
			UserId = string.Empty;
			Password = string.Empty;
			SqlAuthenticationMethodType = SqlAuthenticationMethod.NotSpecified;
		}
		#endregion

		#region Equals

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) { return false; }
			WarehouseDataSourceInfoBase otherCast = (WarehouseDataSourceInfoBase)obj;
			if (!base.Equals(otherCast)) { return false; }
			if (!Server.Equals(otherCast.Server)) { return false; }
			if (WindowsAuthentication != otherCast.WindowsAuthentication) { return false; }
			if (!UserId.Equals(otherCast.UserId)) { return false; }
			if (!Password.Equals(otherCast.Password)) { return false; }
			if (!SqlAuthenticationMethodType.Equals(otherCast.SqlAuthenticationMethodType)) { return false; }

			return true;
		}
		#endregion
		#region GetHashCode
		public override int GetHashCode()
		{
			return
				0 ^
				base.GetHashCode() ^
				Server.GetHashCode() ^
				WindowsAuthentication.GetHashCode() ^
				UserId.GetHashCode() ^
				Password.GetHashCode() ^
				SqlAuthenticationMethodType.GetHashCode();
		}
		#endregion

	}
}
