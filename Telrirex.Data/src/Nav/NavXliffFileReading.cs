using System.Collections.Generic;

using Telrirex.Data.Shared.Nav;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// Provides reading of navxliff files for selected source and target languages
  /// </summary>
  public class NavXliffFileReading
  {
    /// <summary>
    /// Gets or sets SourceLanguage
    /// </summary>
    public string SourceLanguage { get; set; }
    /// <summary>
    /// Gets or sets TargetLanguage
    /// </summary>
    public string TargetLanguage { get; set; }
    /// <summary>
    /// Gets or sets LanguageID
    /// </summary>
    public List<NavXliffFileIDs> LanguageID { get; set; } = new List<NavXliffFileIDs>();
  }
}
