using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Client
{
  /// <summary>
  /// Provides information about the currently connected service tier
  /// </summary>
  internal class ServiceTierInfo
  {
    /// <summary>
    /// The instance to this singleton
    /// </summary>
    private static ServiceTierInfo myInstance;

    /// <summary>
    /// Version of the Jet service that is running
    /// </summary>
    private Version myVersion;

    /// <summary>
    /// The build number of the Jet service that is running
    /// </summary>
    private Version myBuild;

    /// <summary>
    /// True iff the service tier is using a custom installer.
    /// </summary>
    private bool? myIsCustomInstallerAvailable;

    /// <summary>
    /// The results of testing connectivity to the service.
    /// </summary>
    private TestConnectionResult myTestConnectionResult;

    /// <summary>
    /// The running services
    /// </summary>
    private readonly List<string> myRunningServices = new List<string>();

    /// <summary>
    /// Gets the instance
    /// </summary>
    public static ServiceTierInfo Instance
    {
      // The instance is created lazily on first access.
      get { return myInstance ?? (myInstance = new ServiceTierInfo()); }
    }

    /// <summary>
    /// Gets the version of the Prinorio
    /// </summary>
    public Version Version
    {
      get
      {
        // The parsed version is cached until a new TestConnectionResult is set. When there is no
        // result, an empty Version (0.0) is returned and nothing is cached.
        if (this.myVersion == null)
        {
          if (this.TestConnectionResult != null)
          {
            // Version.Parse throws if the ServiceVersion property is missing or malformed.
            this.myVersion = Version.Parse(this.TestConnectionResult.Properties["ServiceVersion"]);
          }
          else
          {
            return new Version();
          }
        }

        return this.myVersion;
      }
    }
    /// <summary>
    /// Gets the build of the Prinorio
    /// </summary>
    public Version Build
    {
      get
      {
        // Build is cached and reset in the same way as Version.
        if (this.myBuild == null)
        {
          if (this.TestConnectionResult != null)
          {
            this.myBuild = Version.Parse(this.TestConnectionResult.Properties["ServiceBuild"]);
          }
          else
          {
            return new Version();
          }
        }

        return this.myBuild;
      }
    }

    /// <summary>
    /// Gets a boolean value indicating whether or not the last test connection attempt succeeds.
    /// </summary>
    public bool CanConnect { get; private set; }

    /// <summary>
    /// Gets the message associated with the exception from the last test connection attempt.
    /// </summary>
    public string ErrorMessage { get; private set; }

    /// <summary>
    /// Gets a boolean value indicating whether or not the service tier is using a custom installer or the standard.
    /// </summary>
    public bool IsCustomInstallerAvailable
    {
      get
      {
        // With no explicit value, this falls back to the last test result. A missing result or a
        // missing property both read as false.
        if (!this.myIsCustomInstallerAvailable.HasValue)
        {
          var isCustomInstallerAvailable = this.TestConnectionResult?.Properties["IsCustomInstallerAvailable"];
          return isCustomInstallerAvailable != null && bool.Parse(isCustomInstallerAvailable);
        }

        return this.myIsCustomInstallerAvailable.Value;
      }

      set
      {
        // Only an explicitly set value is cached. Any new TestConnectionResult clears it.
        if (!this.myIsCustomInstallerAvailable.HasValue || value != this.myIsCustomInstallerAvailable.Value)
        {
          this.myIsCustomInstallerAvailable = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the result from the last request to see if the service tier is running.
    /// </summary>
    private TestConnectionResult TestConnectionResult
    {
      get
      {
        return this.myTestConnectionResult;
      }

      // Replacing the result clears everything derived from the previous one, so Version, Build
      // and the installer flag are re-read from the new result.
      set
      {
        this.myRunningServices.Clear();
        this.myBuild = null;
        this.myVersion = null;
        this.myIsCustomInstallerAvailable = null;

        this.myTestConnectionResult = value;
      }
    }

    /// <summary>
    /// Prevent direct construction
    /// </summary>
    private ServiceTierInfo()
    {
    }

    /// <summary>
    /// Update the service tier info from a <see cref="TestConnectionResult" /> object
    /// </summary>
    /// <param name="result">The result</param>
    public void SetResult(TestConnectionResult result)
    {
      if (result == null)
      {
        // A null result marks the service as unreachable but keeps the previous ErrorMessage.
        this.CanConnect = false;
      }
      else
      {
        this.CanConnect = true;
        this.ErrorMessage = null;
      }

      // This is set last so that the cached values are cleared only after CanConnect has been
      // updated.
      this.TestConnectionResult = result;
    }

    /// <summary>
    /// Update the service tier info from an exception from trying to connect to the service tier
    /// </summary>
    /// <param name="ex">The exception</param>
    public void SetError(Exception ex)
    {
      if (ex == null)
      {
        throw new ArgumentNullException(nameof(ex));
      }

      this.CanConnect = false;
      this.ErrorMessage = ex.Message;

      // Clearing the result makes Version and Build fall back to 0.0 until a new successful result
      // arrives.
      this.TestConnectionResult = null;
    }
  }
}
