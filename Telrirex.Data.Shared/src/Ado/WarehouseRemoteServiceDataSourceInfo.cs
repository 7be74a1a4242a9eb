/*
 * Holds the settings of a warehouse data source that is reached through a remote service: port,
 * instance, timeout, domain, an allowed certificate thumbprint and a dictionary of temporary
 * certificates. Each setting is created with its default the first time it is read. Each setter
 * raises OnPropertyChanged only when the new value differs from the stored one. Clone goes through
 * the private copy constructor, and Equals and GetHashCode combine the base result with the five
 * SettingValue properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Telrirex.Data.Shared.Cubes;
using GartaDex;
using GartaDex.Attributes;
using GartaDex.Resources;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Data.Shared.Ado
{
  // Holder for warehouse remote service data source information.
  [ Obfuscation( Exclude = true ) ]
  internal class WarehouseRemoteServiceDataSourceInfo : WarehouseDataSourceInfoBase, IRemoteDataSourceInfo
  {
    /// <summary>
    /// Stays null until the first read or set. The Port getter then stores 443 through the implicit
    /// conversion from int, so callers never get null.
    /// </summary>
    private SettingValue<int> myPort;
    [Serialize( SerializeMemberType.AlwaysCopy )]
    [DefaultScope( SettingScope.User, SettingScope.Shared )]
    public SettingValue<int> Port
    {
      get
      {
        if ( myPort == null )
        {
          myPort = 443;
        }
        return myPort;
      }

      set
      {
        if ( myPort != value )
        {
          myPort = value;
          OnPropertyChanged( "Port" );
        }
      }
    }

    private SettingValue<string> myInstance;
    [Serialize( SerializeMemberType.AlwaysCopy )]
    [DefaultScope( SettingScope.User, SettingScope.Shared )]
    public SettingValue<string> Instance
    {
      get
      {
        if ( myInstance == null )
        {
          myInstance = string.Empty;
        }
        return myInstance;
      }

      set
      {
        if ( myInstance != value )
        {
          myInstance = value;
          OnPropertyChanged( "Instance" );
        }
      }
    }

    /// <summary>
    /// Defaults to 30 on first read, using the same lazy pattern as Port. LoadDefaultValues does
    /// not reset it.
    /// </summary>
    private SettingValue<int> myTimeout;
    [Serialize( SerializeMemberType.AlwaysCopy )]
    [DefaultScope( SettingScope.User, SettingScope.User )]
    public SettingValue<int> Timeout
    {
      get
      {
        if ( myTimeout == null )
        {
          myTimeout = 30;
        }
        return myTimeout;
      }

      set
      {
        if ( myTimeout != value )
        {
          myTimeout = value;
          OnPropertyChanged( "Timeout" );
        }
      }
    }

    private SettingValue<string> myDomain;
    [Serialize( SerializeMemberType.AlwaysCopy )]
    [Encrypt()]
    [DefaultScope( SettingScope.User, SettingScope.User )]
    public SettingValue<string> Domain
    {
      get
      {
        if ( myDomain == null )
        {
          myDomain = string.Empty;
        }
        return myDomain;
      }
      set
      {
        if ( myDomain != value )
        {
          myDomain = value;
          OnPropertyChanged( "Domain" );
        }
      }
    }

    /// <summary>
    /// Created empty on first read and never replaced. It has no Serialize attribute and is left
    /// out of Equals and GetHashCode, so two instances that differ only here compare equal.
    /// </summary>
    private Dictionary<string, bool> myTemporaryCertificates;
    public Dictionary<string, bool> TemporaryCertificates
    {
      get
      {
        return myTemporaryCertificates ??
          ( myTemporaryCertificates = new Dictionary<string, bool>() );
      }
    }

    private SettingValue<string> myAllowedCertificateThumbprint;
    [Serialize( SerializeMemberType.AlwaysCopy )]
    [DefaultScope( SettingScope.User, SettingScope.Shared )]
    public SettingValue<string> AllowedCertificateThumbprint
    {
      get
      {
        if ( myAllowedCertificateThumbprint == null )
        {
          myAllowedCertificateThumbprint = string.Empty;
        }
        return myAllowedCertificateThumbprint;
      }

      set
      {
        if ( myAllowedCertificateThumbprint != value )
        {
          myAllowedCertificateThumbprint = value;
          OnPropertyChanged( "AllowedCertificateThumbprint" );
        }
      }
    }

    public WarehouseRemoteServiceDataSourceInfo( string name, bool isShared = false )
      : base( name, DataSourceType.WarehouseRemoteDataService, isShared )
    {
    }

    public WarehouseRemoteServiceDataSourceInfo(
      Services.Shared.Models.DataSourceSettings settings
      )
      : base( settings )
    {
    }

    /// <summary>
    /// Backs Clone. Each source setting is read through its getter, so unset settings on the source
    /// get their defaults before being cloned.
    /// </summary>
    private WarehouseRemoteServiceDataSourceInfo( string name,
      WarehouseRemoteServiceDataSourceInfo copyFrom ) : base( name, copyFrom )
    {
      myPort = copyFrom.Port.Clone();
      myInstance = copyFrom.Instance.Clone();
      myTimeout = copyFrom.Timeout.Clone();
      // Builds a new dictionary over the same entries, so later adds or removals on the copy leave
      // the source unchanged.
      myTemporaryCertificates = new Dictionary<string, bool>(
        copyFrom.TemporaryCertificates );
      myDomain = copyFrom.Domain.Clone();
      myAllowedCertificateThumbprint = copyFrom.AllowedCertificateThumbprint.Clone();
    }

    /// <summary>
    /// Always reports false. This override supplies only a getter, so there is nothing stored to
    /// change.
    /// </summary>
    [Serialize( SerializeMemberType.AlwaysCopy )]
    [DefaultScope( SettingScope.User )]
    public override SettingValue<bool> WindowsAuthentication { get { return false; } }

    public override DataSourceInfo Clone( string name )
    {
      return new WarehouseRemoteServiceDataSourceInfo( name, this );
    }

    /// <summary>
    /// After the base defaults, only Port and Instance are reset. They are assigned through the
    /// setters, so each one raises change notification if its value differs.
    /// </summary>
    protected override void LoadDefaultValues()
    {
      // Load base default values.
      base.LoadDefaultValues();

      Port = 443;
      Instance = string.Empty;
    }

    /// <summary>
    /// Requires exactly the same runtime type, so a derived type never equals this one. It then
    /// compares the base settings and each setting in turn, and returns at the first difference.
    /// </summary>
    public override bool Equals( object obj )
    {
      // Check for Null/not same Type.
      if ( obj == null || GetType() != obj.GetType() )
      {
        return false;
      }

      WarehouseRemoteServiceDataSourceInfo item =
        ( WarehouseRemoteServiceDataSourceInfo )obj;

      if ( !base.Equals( item ) )
      {
        return false;
      }

      if ( !Port.Equals( item.Port ) ) { return false; }
      if ( !Instance.Equals( item.Instance ) ) { return false; }
      if ( !Timeout.Equals( item.Timeout ) ) { return false; }
      if ( !Domain.Equals( item.Domain ) ) { return false; }
      if ( !AllowedCertificateThumbprint.Equals( item.AllowedCertificateThumbprint ) ) { return false; }

      return true;
    }

    /// <summary>
    /// XORs the hashes of the members that Equals compares, and the leading 0 leaves the result
    /// unchanged. The getters fill in defaults first, so no field is null here.
    /// </summary>
    public override int GetHashCode()
    {
      return 0 ^
        base.GetHashCode() ^
        Port.GetHashCode() ^
        Instance.GetHashCode() ^
        Timeout.GetHashCode() ^
        Domain.GetHashCode() ^
        AllowedCertificateThumbprint.GetHashCode();
    }
  }
}
