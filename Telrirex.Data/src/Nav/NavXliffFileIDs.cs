using Telrirex.Data.Shared.Nav;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// Represents IDs of navxliff file.
  /// </summary>
  public class NavXliffFileIDs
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
