using Telrirex.Data.Shared.Nav;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// Represents IDs of navmetadata xliff file.
  /// </summary>
  public class NavMetadataFileIDs
  {
    /// <summary>
    /// Gets or sets ID.
    /// </summary>
    public long ID { get; set; }
    /// <summary>
    /// Gets or sets Name.
    /// </summary>
    public string Name { get; set; }
  }
}
