using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Win32;

namespace Telrirex.Services.Client
{
  /// <summary>
  /// A class to handle creating an ODC file for Jet's data server online cube
  /// </summary>
  internal class OfficeDataConnectionWriter
  {
    /// <summary>
    /// The {0} placeholder takes the Office major version, so "16" gives
    /// Software\Microsoft\Office\16.0\Common\DataServices under the current user.
    /// </summary>
    private const string DataServicesRegistryKeyString = @"Software\Microsoft\Office\{0}.0\Common\DataServices";
    /// <summary>
    /// This is the same layout under the Policies hive. It is checked first so that a policy-set
    /// data directory wins over the user's own setting.
    /// </summary>
    private const string GroupPolicyDataServicesRegistryKeyString = @"Software\Policies\Microsoft\Office\{0}.0\Common\DataServices";
    /// <summary>
    /// This is the registry value name holding the data sources directory. It may be absolute or
    /// relative to the user's Documents folder.
    /// </summary>
    private const string DataSourceDirectorySettingName = @"MyData";
    /// <summary>
    /// This default is used when neither registry key exists or the key lacks the value. It is
    /// always combined with the Documents folder.
    /// </summary>
    private const string DefaultDataSourceDirectory = @"My Data Sources";

    private const string OdcFileExtension = ".odc";
    
    /// <summary>
    /// Gets or sets the directory where ODC files will be written
    /// </summary>
    private string OdcDirectory { get; set; }

    /// <summary>
    /// Gets or sets the major version of Excel
    /// </summary>
    private string ExcelMajorVersion { get; set; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="OfficeDataConnectionWriter" /> class
    /// </summary>
    /// <param name="officeMajorVersion">The major version of Excel that will consume the data</param>
    public OfficeDataConnectionWriter(int officeMajorVersion)
    {
      // The version is kept as a string because it is only ever substituted into the registry key
      // paths.
      this.ExcelMajorVersion = officeMajorVersion.ToString();
      // The directory is resolved once, at construction. Registry changes made after that are not
      // seen by this instance.
      this.OdcDirectory = this.GetOdcDirectory();
    }

    /// <summary>
    /// Create and write an ODC file
    /// </summary>
    /// <param name="name">The name of the cube</param>
    /// <param name="description">The description of the cube</param>
    /// <param name="connectionString">The cube connection string</param>
    public void WriteCubeConnection(string name, string description, string connectionString)
    {
      // An empty name would produce a file called just ".odc", so empty is rejected along with
      // null.
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException(nameof(name));
      }

      if (string.IsNullOrEmpty(connectionString))
      {
        throw new ArgumentNullException(nameof(connectionString));
      }

      // Building the path first means a name with invalid path characters fails before any
      // directory is created.
      string odcPath = this.GetOdcFilePath(name);
      string odcDirectory = Path.GetDirectoryName(odcPath);

      // The directory must exist before File.Open with FileMode.Create, which does not create
      // missing parent folders.
      this.CreateOdcDirectory(odcDirectory);

      XElement odc = this.CreateXml(name, description, connectionString);

      this.WriteOdcFile(odc, odcPath);
    }

    #region - File Handling -

    /// <summary>
    /// Delete the ODC file at the given path.
    /// </summary>
    /// <param name="name">The name of the cube</param>
    public void Delete(string name)
    {
      // Every expected I/O exception is funnelled into one variable, so logging and wrapping
      // happen in a single place below.
      Exception exception = null;
      string odcPath = this.GetOdcFilePath(name);

      try
      {
        // Deleting a file that does not exist is a no-op rather than an error.
        if (File.Exists(odcPath))
        {
          File.Delete(odcPath);
        }
      }
      catch (ArgumentException ex)
      {
        exception = ex;
      }
      catch (DirectoryNotFoundException ex)
      {
        exception = ex;
      }
      catch (IOException ex)
      {
        exception = ex;
      }
      catch (NotSupportedException ex)
      {
        exception = ex;
      }
      catch (UnauthorizedAccessException ex)
      {
        exception = ex;
      }

      if (exception != null)
      {
        JetLogger.Instance.Log(exception);
        // The message format takes the path, a newline and the inner message, in that order, as
        // {0}, {1} and {2}.
        throw new BelroTiaException(string.Format(StringResources.OfficeDataConnectionNotDeletedMessage, odcPath, Environment.NewLine, exception.Message), exception);
      }
    }

    /// <summary>
    /// Rename one ODC file to another
    /// </summary>
    /// <param name="oldName">The current ODC file name</param>
    /// <param name="newName">The new ODC file name</param>
    public void Rename(string oldName, string newName)
    {
      Exception exception = null;
      if (string.IsNullOrEmpty(oldName))
      {
        throw new ArgumentNullException(nameof(oldName));
      }

      if (string.IsNullOrEmpty(newName))
      {
        throw new ArgumentNullException(nameof(newName));
      }

      string oldPath = this.GetOdcFilePath(oldName);

      string odcDirectory = Path.GetDirectoryName(oldPath);
      // The new path is built in the same directory as the old file, so a rename never moves the
      // file between folders.
      string newPath = this.CombinePaths(odcDirectory, newName + OdcFileExtension, StringResources.OfficeDataConnectionFileNotRenamedMessage);

      try
      {
        // If the old file is missing, nothing happens and no error is raised.
        if (File.Exists(oldPath))
        {
          // File.Move fails when the target already exists on this framework, so an existing file
          // with the new name is removed first and is overwritten.
          if (File.Exists(newPath) && !string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase))
          {
            File.Delete(newPath);
          }

          File.Move(oldPath, newPath);
        }
      }
      catch (ArgumentNullException ex)
      {
        exception = ex;
      }
      catch (ArgumentException ex)
      {
        exception = ex;
      }
      catch (PathTooLongException ex)
      {
        exception = ex;
      }
      catch (DirectoryNotFoundException ex)
      {
        exception = ex;
      }
      catch (NotSupportedException ex)
      {
        exception = ex;
      }
      catch (UnauthorizedAccessException ex)
      {
        exception = ex;
      }

      if (exception != null)
      {
        JetLogger.Instance.Log(exception);
        throw new BelroTiaException(string.Format(StringResources.OfficeDataConnectionFileNotRenamedMessage, oldPath, Environment.NewLine, exception.Message), exception);
      }
    }
    
    /// <summary>
    /// Get the path of a file with the given name
    /// </summary>
    /// <param name="name">The file name</param>
    /// <returns>The path</returns>
    public string GetOdcFilePath(string name)
    {
      // Only null is rejected here. An empty name is allowed and yields the bare extension as the
      // file name.
      if (name == null)
      {
        throw new ArgumentNullException(nameof(name));
      }

      return this.CombineFilePaths(this.OdcDirectory, name + OdcFileExtension);
    }

    /// <summary>
    /// Create the ODC directory
    /// </summary>
    private void CreateOdcDirectory(string odcDirectory)
    {
      Exception exception = null;
      try
      {
        // Directory.CreateDirectory also creates any missing intermediate folders.
        if (!Directory.Exists(odcDirectory))
        {
          Directory.CreateDirectory(odcDirectory);
        }
      }
      catch (UnauthorizedAccessException ex)
      {
        exception = ex;
      }
      catch (ArgumentException ex)
      {
        exception = ex;
      }
      catch (PathTooLongException ex)
      {
        exception = ex;
      }
      catch (DirectoryNotFoundException ex)
      {
        exception = ex;
      }
      catch (NotSupportedException ex)
      {
        exception = ex;
      }

      if (exception != null)
      {
        JetLogger.Instance.Log(exception);
        throw new BelroTiaException(string.Format(StringResources.OfficeDataConnectionDirectoryNotCreatedMessage, odcDirectory, Environment.NewLine, exception.Message), exception);
      }
    }

    #endregion

  /// <summary>
  /// Create the XML representing the ODC file.
  /// </summary>
  /// <param name="name">The name of the cube</param>
  /// <param name="description">The description of the cube</param>
  /// <param name="connectionString">The cube connection string</param>
  private XElement CreateXml(string name, string description, string connectionString)
    {
      // These three namespaces give the HTML-wrapped XML layout that Office reads as an .odc file.
      // The prefixes "o" and "odc" are declared explicitly so the output uses them.
      XNamespace html = XNamespace.Get("http://www.w3.org/TR/REC-html40");
      XNamespace office = XNamespace.Get("urn:schemas-microsoft-com:office:office");
      XNamespace odc = XNamespace.Get("urn:schemas-microsoft-com:office:odc");

      XElement root =
        new XElement(
          html + "html",
          new XAttribute(XNamespace.Xmlns + "o", office),
          new XElement(html + "head",
                       new XElement(html + "meta",
                                    new XAttribute("http-equiv", "Content-Type"),
                                    new XAttribute("content", "text/x-ms-odc; charset=utf-8")),
                       new XElement(html + "meta",
                                    new XAttribute("name", "ProgId"),
                                    new XAttribute("content", "ODC.Cube")),
                       new XElement(html + "meta",
                                    new XAttribute("name", "SourceType"),
                                    new XAttribute("content", "OLEDB")),
                       new XElement(html + "title", name),
                       new XElement(html + "xml",
                                    new XAttribute("id", "docprops"),
                                    new XElement(office + "DocumentProperties",
                                                 new XElement(office + "Description", description),
                                                 new XElement(office + "Name", name))),
                       new XElement(html + "xml",
                                    new XAttribute("id", "msodc"),
                                    new XElement(odc + "OfficeDataConnection",
                                                 new XAttribute(XNamespace.Xmlns + "odc", odc),
                                                 new XElement(odc + "Connection",
                                                              new XAttribute(odc + "Type", "OLEDB"),
                                                              new XElement(odc + "ConnectionString", connectionString),
                                                              new XElement(odc + "CommandType", "Cube"))))));

      return root;
    }

    /// <summary>
    /// This returns an open key that the caller must dispose, or null when neither key exists.
    /// </summary>
    private RegistryKey GetDataServicesRegistryKey()
    {
      string majorVersion = this.ExcelMajorVersion;
      string groupPolicyDataServicesKeyPath = string.Format(GroupPolicyDataServicesRegistryKeyString, majorVersion);

      // The policy key is only returned when it actually contains the MyData value. A policy key
      // without that value is disposed, and the user key is used instead.
      RegistryKey groupPolicyDataServicesKey = Registry.CurrentUser.OpenSubKey(groupPolicyDataServicesKeyPath);
      if (groupPolicyDataServicesKey != null)
      {
        List<string> groupPolicyDataServicesValueNames = new List<string>(groupPolicyDataServicesKey.GetValueNames());
        if (groupPolicyDataServicesValueNames.Contains(DataSourceDirectorySettingName))
        {
          return groupPolicyDataServicesKey;
        }

        groupPolicyDataServicesKey.Dispose();
      }

      string dataServicesKeyPath = string.Format(DataServicesRegistryKeyString, majorVersion);
      return Registry.CurrentUser.OpenSubKey(dataServicesKeyPath);
    }

    /// <summary>
    /// Gets the odc file directory which is stored in the registry
    /// </summary>
    /// <returns>Returns the path of the odc file directory</returns>
    private string GetOdcDirectory()
    {
      using (RegistryKey dataServicesKey = this.GetDataServicesRegistryKey())
      {
        string odcDirectory = DefaultDataSourceDirectory;

        // If the registry key exists, retrieve the key
        if (dataServicesKey != null)
        {
          // A stored value that is not a string makes this cast throw.
          odcDirectory = (string)dataServicesKey.GetValue(DataSourceDirectorySettingName, DefaultDataSourceDirectory);
        }

        // Append the value to the My Documents directory as it's possible that a relative path exists
        return this.CombineDirectoryPaths(Environment.GetFolderPath(Environment.SpecialFolder.Personal), odcDirectory);
      }
    }

    /// <summary>
    /// Write the ODC file with the xml from the given element
    /// </summary>
    /// <param name="odcRoot">The element whose xml should be written</param>
    /// <param name="odcPath">The ODC file path</param>
    private void WriteOdcFile(XElement odcRoot, string odcPath)
    {
      Exception exception = null;

      try
      {
        // FileMode.Create truncates any existing file. FileShare.ReadWrite lets other readers keep
        // the file open while it is rewritten.
        using (FileStream stream = File.Open(odcPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
          this.WriteOdcStream(stream, odcRoot);
        }
      }
      catch (ArgumentException ex)
      {
        exception = ex;
      }
      catch (IOException ex)
      {
        exception = ex;
      }
      catch (UnauthorizedAccessException ex)
      {
        exception = ex;
      }
      catch (NotSupportedException ex)
      {
        exception = ex;
      }

      if (exception != null)
      {
        JetLogger.Instance.Log(exception);
        throw new BelroTiaException(string.Format(StringResources.OfficeDataConnectionFileNotCreatedMessage, odcPath, Environment.NewLine, exception.Message), exception);
      }
    }

    /// <summary>
    /// Write the ODC file with the xml from the given element
    /// </summary>
    /// <param name="stream">The output stream</param>
    /// <param name="odcRoot">The element whose xml should be written</param>
    private void WriteOdcStream(Stream stream, XElement odcRoot)
    {
      // The writer is flushed but not disposed, so the stream's lifetime stays with the caller's
      // using block.
      XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8) { Formatting = Formatting.Indented };
      odcRoot.WriteTo(writer);
      writer.Flush();
    }

    /// <summary>
    /// Call System.IO.Path.Combine and throw an exception if it fails
    /// </summary>
    /// <param name="path1">The first path part</param>
    /// <param name="path2">The second path part</param>
    /// <param name="errorMessage">The error message format</param>
    /// <returns>The combined paths</returns>
    private string CombinePaths(string path1, string path2, string errorMessage)
    {
      Exception exception = null;
      string newPath = string.Empty;
      try
      {
        // Path.Combine throws ArgumentException for invalid path characters and
        // ArgumentNullException for null parts. Both are converted into a BelroTiaException.
        newPath = Path.Combine(path1, path2);
      }
      catch (ArgumentNullException ex)
      {
        exception = ex;
      }
      catch (ArgumentException ex)
      {
        exception = ex;
      }

      if (exception != null)
      {
        JetLogger.Instance.Log(exception);
        // The message names path2, the part being appended, rather than the full combined path.
        throw new BelroTiaException(string.Format(errorMessage, path2, Environment.NewLine, exception.Message), exception);
      }

      return newPath;
    }

    /// <summary>
    /// Combines paths into a new file path
    /// </summary>
    /// <param name="path1">The first path part</param>
    /// <param name="path2">The second path part</param>
    /// <returns>The combined paths</returns>
    private string CombineFilePaths(string path1, string path2)
    {
      return this.CombinePaths(path1, path2, StringResources.OfficeDataConnectionFileNotCreatedMessage);
    }

    /// <summary>
    /// Combines paths into a new directory path
    /// </summary>
    /// <param name="path1">The first path part</param>
    /// <param name="path2">The second path part</param>
    /// <returns>The combined paths</returns>
    private string CombineDirectoryPaths(string path1, string path2)
    {
      return this.CombinePaths(path1, path2, StringResources.OfficeDataConnectionDirectoryNotCreatedMessage);
    }
  }
}
