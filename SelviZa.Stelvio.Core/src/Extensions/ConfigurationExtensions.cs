using Microsoft.Extensions.Configuration;

namespace SelviZa.Stelvio.Core.Extensions
{
   /// <summary>
   /// Extension methods on configuration.
   /// </summary>
   public static class ConfigurationExtensions
   {
      /// <summary>
      /// Bind the new instance of T getting all values from the configuration file.
      /// If configuration is null or there is no configuration for current type T, then return
      /// default implementation of the type T.
      /// </summary>
      /// <typeparam name="T">Type to bind configuration data to.</typeparam>
      /// <param name="configuration">The configuration.</param>
      /// <param name="sectionKey">Name of the key in configuration file to read data from.</param>
      /// <returns>The T instance with all configuration values binded.</returns>
      public static T GetConfigurationInstanceOrDefault<T>(this IConfiguration configuration, string sectionKey) where T : class, new()
      {
         // A null configuration makes configSection null, and the method returns null (default of
         // T) instead of a bound instance.
         IConfigurationSection configSection = configuration?.GetSection(sectionKey);
         T instance = default(T);

         // Exists() is false for a section with no value and no children, so a missing section
         // gives null instead of an empty instance.
         if (configSection != null && configSection.Exists())
         {
            instance = new T();
            configSection.Bind(instance);
         }

         return instance;
      }
   }
}
