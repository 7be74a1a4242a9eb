/*
 * Finds the UI cultures the application has translations for, by looking for the satellite
 * resource assembly in culture-named folders beside the executing assembly. GetResourceCultures
 * builds an ordered list that always includes en-US, with a culture matching the current UI
 * culture moved to the front. GetDefaultUICulture picks from that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GartaDex.Resources
{
    public static class ResourceUtility
    {
        #region Constants
        private const string SatelliteAssemblyName = "GartaDex.Resources.resources.dll";
        #endregion Constants

        #region Properties
        public static CultureInfo EnglishUSCulture { get; } = CultureInfo.GetCultureInfo("en-US");
        #endregion Properties

        #region Public Static Methods
        ///<summary>
        /// Gets the supported cultures for the application.
        /// </summary>
        public static CultureInfo[] GetResourceCultures()
        {
            // Only the immediate subfolders are scanned, and each folder's name is read as a
            // culture name.
            var directories = Directory.GetDirectories(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*", SearchOption.TopDirectoryOnly);
            var currentUICulture = CultureInfo.CurrentUICulture;
            var cultures = new List<CultureInfo>() { EnglishUSCulture };

            foreach (var directory in directories)
            {
                var subDirectoryName = Path.GetFileName(directory);

                if (ContainsJetSatelliteAssembly(directory))
                {
                    try
                    {
                        var culture = CultureInfo.GetCultureInfo(subDirectoryName);
                        // A culture matching the current UI culture goes first, ahead of en-US.
                        if (IsEquivalentTo(currentUICulture, culture))
                        {
                            cultures.Insert(0, culture);
                        }
                        else
                        {
                            cultures.Add(culture);
                        }
                    }
                    catch (ArgumentException cultureEx)
                    {
                        // Folders holding the satellite assembly but not named for a valid culture
                        // are logged and skipped.
                        JetLogger.Instance.Log(() => "'" + subDirectoryName + "' is not a valid culture.");
                        JetLogger.Instance.Log(cultureEx);
                    }
                }
            }

            return cultures.ToArray();
        }

        public static CultureInfo GetDefaultUICulture()
        {
            var currentUiCulture = CultureInfo.CurrentUICulture;
            var defaultUiCulture = Array.Find(GetResourceCultures(), culture => IsEquivalentTo(currentUiCulture, culture));

            // Falls back to en-US when no listed culture matches.
            return defaultUiCulture ?? EnglishUSCulture;
        }
        #endregion Public Static Methods

        #region Private Static Methods
        private static bool IsEquivalentTo(CultureInfo culture1, CultureInfo culture2)
        {
            // Matches equal cultures, or a current culture whose parent is the listed one. For
            // example, current "fr-CA" matches a "fr" folder, but not the other way round.
            return culture1.Equals(culture2) || culture1.Parent.Equals(culture2);
        }

        private static bool ContainsJetSatelliteAssembly(string directoryToCheck)
        {
            var files = Directory.EnumerateFiles(directoryToCheck, SatelliteAssemblyName, SearchOption.TopDirectoryOnly);
            return files.Any();
        }
        #endregion Private Static Methods
    }
}
