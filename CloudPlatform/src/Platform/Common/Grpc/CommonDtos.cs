/*
 * Declares protobuf enums shared by the platform's gRPC contracts, for capabilities and operating
 * regions, with OriginalName attributes giving each member's proto name.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CloudPlatform.Platform.Common.Grpc {

  #region Enums
  /// <summary>Capabilities supported by the platform.</summary>
  public enum CapabilityDto {
    /// <summary>
    /// Discover is the only capability and holds 0, so an unset capability field reads as Discover.
    /// </summary>
    [pbr::OriginalName("CAPABILITY_DISCOVER")] CapabilityDiscover = 0,
  }

  /// <summary>Defines the regions that the platform operates in.</summary>
  public enum RegionDto {
    /// <summary>
    /// RegionUnknown holds the proto3 default 0, so a missing region reads as unknown rather than
    /// as a real region.
    /// </summary>
    [pbr::OriginalName("REGION_UNKNOWN")] RegionUnknown = 0,
    [pbr::OriginalName("REGION_AFRICA")] RegionAfrica = 1,
    [pbr::OriginalName("REGION_AUSTRALIA")] RegionAustralia = 2,
    [pbr::OriginalName("REGION_EUROPE")] RegionEurope = 3,
    [pbr::OriginalName("REGION_MIDDLE_EAST")] RegionMiddleEast = 4,
    [pbr::OriginalName("REGION_NORTH_AMERICA")] RegionNorthAmerica = 5,
    [pbr::OriginalName("REGION_PACIFIC")] RegionPacific = 6,
    [pbr::OriginalName("REGION_SOUTH_AMERICA")] RegionSouthAmerica = 7,
    [pbr::OriginalName("REGION_ASIA")] RegionAsia = 8,
  }

  #endregion

}

#endregion Designer generated code
