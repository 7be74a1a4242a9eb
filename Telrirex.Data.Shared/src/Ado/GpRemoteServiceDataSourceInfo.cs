using System;
using System.Collections.Generic;
using GartaDex;
using GartaDex.Attributes;
using System.Reflection;
using Telrirex.Services.Shared.Models;
using MSSettings = Telrirex.Services.Shared.Models;

namespace Telrirex.Data.Shared.Ado
{
	[Obfuscation(Exclude = true)]
#if SERVICE_TIER_INTERNAL
	internal
#else
	public
#endif
	class GpRemoteServiceDataSourceInfo : GpDataSourceInfoBase, IRemoteDataSourceInfo
	{
		#region Fields

		private SettingValue<int> myPort;
		private SettingValue<string> myInstance;
		private SettingValue<int> myTimeout;
		private SettingValue<string> myDomain;
		private Dictionary<string, bool> myTemporaryCertificates;
		private SettingValue<string> myAllowedCertificateThumbprint;
		#endregion

		#region Properties


		[Serialize]
		[DefaultScope(SettingScope.Shared, SettingScope.User)]
		public SettingValue<int> Port
		{
			get
			{
				if (myPort == null) { myPort = 443; }
				return myPort;
			}
			set
			{
				if (myPort != value)
				{
					myPort = value;
					OnPropertyChanged(nameof(Port));
				}
			}
		}

		[Serialize]
		[DefaultScope(SettingScope.Shared, SettingScope.User)]
		public SettingValue<string> Instance
		{
			get
			{
				if (myInstance == null) { myInstance = string.Empty; }
				return myInstance;
			}
			set
			{
				if (myInstance != value)
				{
					myInstance = value;
					OnPropertyChanged(nameof(Instance));
				}
			}
		}
		[Serialize]
		[DefaultScope(SettingScope.Shared, SettingScope.Shared)]
		public SettingValue<int> Timeout
		{
			get
			{
				if (myTimeout == null) { myTimeout = 30; }
				return myTimeout;
			}
			set
			{
				if (myTimeout != value)
				{
					myTimeout = value;
					OnPropertyChanged(nameof(Timeout));
				}
			}
		}
		[Serialize]
		[Encrypt]
		[DefaultScope(SettingScope.Shared, SettingScope.Shared)]
		public SettingValue<string> Domain
		{
			get
			{
				if (myDomain == null) { myDomain = string.Empty; }
				return myDomain;
			}
			set
			{
				if (myDomain != value)
				{
					myDomain = value;
					OnPropertyChanged(nameof(Domain));
				}
			}
		}
		public Dictionary<string, bool> TemporaryCertificates
		{
			get
			{
				return myTemporaryCertificates ?? (myTemporaryCertificates = new Dictionary<string, bool>());
			}
		}



		[Serialize]
		[DefaultScope(SettingScope.Shared, SettingScope.User)]
		public SettingValue<string> AllowedCertificateThumbprint
		{
			get
			{
				if (myAllowedCertificateThumbprint == null)
				{
					myAllowedCertificateThumbprint = string.Empty;
				}
				return myAllowedCertificateThumbprint;
			}
			set
			{
				if (myAllowedCertificateThumbprint != value)
				{
					myAllowedCertificateThumbprint = value;
					OnPropertyChanged(nameof(AllowedCertificateThumbprint));
				}
			}
		}
		#endregion

		#region Constructor

		public GpRemoteServiceDataSourceInfo(string name, bool isShared = false)
			: base(name, DataSourceType.GreatPlainsRemoteDataService, isShared)
		{
		}

		public GpRemoteServiceDataSourceInfo(MSSettings.DataSourceSettings settings)
			: base(settings)
		{
		}

		protected GpRemoteServiceDataSourceInfo(string name, GpRemoteServiceDataSourceInfo copyFrom)
			: base(name, copyFrom)
		{
			Port = copyFrom.Port.Clone();
			Instance = copyFrom.Instance.Clone();
			Timeout = copyFrom.Timeout.Clone();
			Domain = copyFrom.Domain.Clone();
			AllowedCertificateThumbprint = copyFrom.AllowedCertificateThumbprint.Clone();
		}

		#endregion
		#region WindowsAuthentication
		[Serialize]
		[DefaultScope(SettingScope.Shared)]
		public override SettingValue<bool> WindowsAuthentication
		{
			get { return false; }
		}
		#endregion

		#region Clone
		public override DataSourceInfo Clone(string name)
		{
			return new GpRemoteServiceDataSourceInfo(name, this);
		}
		#endregion

		#region LoadDefaultValues
		protected override void LoadDefaultValues()
		{
			base.LoadDefaultValues();
			Port = 443;
			Instance = string.Empty;
		}

		#endregion
		#region Equals

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) { return false; }
			GpRemoteServiceDataSourceInfo otherCast = (GpRemoteServiceDataSourceInfo)obj;
			if (!base.Equals(otherCast)) { return false; }
			if (!Port.Equals(otherCast.Port)) { return false; }
			if (!Instance.Equals(otherCast.Instance)) { return false; }
			if (!Timeout.Equals(otherCast.Timeout)) { return false; }
			if (!Domain.Equals(otherCast.Domain)) { return false; }
			if (!AllowedCertificateThumbprint.Equals(otherCast.AllowedCertificateThumbprint)) { return false; }

			return true;
		}
		#endregion
		#region GetHashCode
		public override int GetHashCode()
		{
			return base.GetHashCode() ^ Port.GetHashCode() ^ Instance.GetHashCode() ^ Timeout.GetHashCode() ^ Domain.GetHashCode()
				^ AllowedCertificateThumbprint.GetHashCode();
		}
		#endregion
	}
}
