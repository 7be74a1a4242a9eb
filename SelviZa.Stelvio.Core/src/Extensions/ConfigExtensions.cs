using SelviZa.Stelvio.Core.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// Extension methods for Config.
   /// </summary>
   public static class ConfigExtensions
   {
      /// <summary>
      /// Returns a non-null list of sources arrangements
      /// </summary>
      public static IReadOnlyList<SettingsBase> GetSources(this Config config)
      {
         // A missing config or a null list both give a new empty list, so callers can always
         // enumerate the result.
         return config?.Sources?.ToList() ?? new List<SettingsBase>();
      }

      /// <summary>
      /// Returns a non-null list of targets arrangements
      /// </summary>
      public static IReadOnlyList<SettingsBase> GetTargets(this Config config)
      {
         return config?.Targets?.ToList() ?? new List<SettingsBase>();
      }

      /// <summary>
      /// Determines if at least one source arrangement exists
      /// </summary>
      public static bool HasSources(this Config config)
      {
         // A null config or a null list counts as false, the default for bool, the same as an
         // empty list.
         return config?.Sources?.Any() ?? default;
      }

      /// <summary>
      /// Determines if at least one target arrangement exists
      /// </summary>
      public static bool HasTargets(this Config config)
      {
         return config?.Targets?.Any() ?? default;
      }
   }
}
