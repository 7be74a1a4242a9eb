using System;
using GartaDex;
using GartaDex.Attributes;
using Microsoft.Data.SqlClient;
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
	abstract class GpDataSourceInfoBase : AdoDataSourceInfo, IAuthenticationInfo
	{
		#region Fields

		private SettingValue<string> myServer;
		private SettingValue<string> myDefaultCompany;
		private SettingValue<string> myUserId;
		private SettingValue<string> myPassword;
		private SettingValue<bool> myWindowsAuthentication;
		private SettingValue<SqlAuthenticationMethod> mySqlAuthenticationMethod;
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
		public override SettingValue<string> DefaultCompany
		{
			get
			{
				if (myDefaultCompany == null)
				{
					myDefaultCompany = string.Empty;
				}
				return myDefaultCompany;
			}
			set
			{
				if (myDefaultCompany != value)
				{
					OnPropertyChanged(nameof(DefaultCompany));
				}
				myDefaultCompany = value;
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
			get { return myUserId ?? (myUserId = string.Empty); }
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
			get { return myPassword ?? (myPassword = string.Empty); }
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

		#region SupportsCompanies

		public override bool SupportsCompanies
		{
			get { return true; }
		}
		#endregion
		#region SupportsGL
		public override bool SupportsGL
		{
			get { return true; }
		}
		#endregion
		#region IsCompanyCaseSensitive
		public override bool IsCompanyCaseSensitive
		{
			get { return false; }
		}
		#endregion

		#region Constructor

		protected GpDataSourceInfoBase(string name, DataSourceType type, bool isShared = false)
			: base(name, type, isShared)
		{
		}

		protected GpDataSourceInfoBase(MSSettings.DataSourceSettings settings)
			: base(settings)
		{
		}

		protected GpDataSourceInfoBase(string name, GpDataSourceInfoBase copyFrom)
			: base(name, copyFrom)
		{
			myServer = copyFrom.Server.Clone();
			myUserId = copyFrom.UserId.Clone();
			myPassword = copyFrom.Password.Clone();
			myWindowsAuthentication = copyFrom.WindowsAuthentication.Clone();
			mySqlAuthenticationMethod = copyFrom.SqlAuthenticationMethodType.Clone();
		}
		#endregion

		#region Clone

		public override DataSourceInfo Clone()
		{
			return Clone(Name);
		}
		#endregion

		#region LoadDefaultValues
		protected override void LoadDefaultValues()
		{
			base.LoadDefaultValues();
			SqlAuthenticationMethodType = SqlAuthenticationMethod.NotSpecified;
			Server = string.Empty;
			DefaultCompany = string.Empty;
			WindowsAuthentication = true;
			UserId = string.Empty;
			Password = string.Empty;
			DisplayEmptyTables = false;
			DisplayRecordCount = true;
			TableListFilter = Telrirex.Data.Shared.TableListFilter.Views;
			TrimTrailingSpaces = true;
		}
		#endregion


		#region Equals

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) { return false; }
			GpDataSourceInfoBase otherCast = (GpDataSourceInfoBase)obj;
			if (!base.Equals(otherCast)) { return false; }
			if (!Server.Equals(otherCast.Server)) { return false; }
			if (!DefaultCompany.Equals(otherCast.DefaultCompany)) { return false; }
			if (!UserId.Equals(otherCast.UserId)) { return false; }
			if (!Password.Equals(otherCast.Password)) { return false; }
			if (WindowsAuthentication != otherCast.WindowsAuthentication) { return false; }
			if (SqlAuthenticationMethodType != otherCast.SqlAuthenticationMethodType) { return false; }

			return true;
		}
		#endregion
		#region GetHashCode
		public override int GetHashCode()
		{
			return
				base.GetHashCode() ^
				Server.GetHashCode() ^
				DefaultCompany.GetHashCode() ^
				UserId.GetHashCode() ^
				Password.GetHashCode() ^
				WindowsAuthentication.GetHashCode() ^
				SqlAuthenticationMethodType.GetHashCode();
		}
		#endregion


	}
}
