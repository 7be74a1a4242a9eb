/*
 * Masks and restores string secrets on configuration settings through reflection.
 * GetPasswordProperties pairs each PasswordAttribute Key with a parameterless string getter and a
 * one-string void setter on the settings' runtime type. HidePasswords writes a fixed placeholder
 * through every such pair, for Sources and then Targets. RestorePasswords is the counterpart: it
 * matches each settings object to one in a previous config by Id and copies the old value back
 * wherever the placeholder is still present, leaving any other value as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelviZa.Stelvio.Core.Configuration;

namespace SelviZa.Stelvio.Core.Extensions
{
    public static class ConfigPasswordExtensions
    {
        /// <summary>
        /// RestorePasswords compares against this ordinally, so only an exact match counts as a
        /// masked, unchanged value.
        /// </summary>
        private const string PASSWORD_PLACEHOLDER = "<<password_omitted>>";

        public static void HidePasswords(this Config config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            foreach (SettingsBase settings in config.Sources)
            {
                settings.HidePasswords();
            }

            foreach (SettingsBase settings in config.Targets)
            {
                settings.HidePasswords();
            }
        }

        public static void HidePasswords(this SettingsBase settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // The runtime type is used rather than SettingsBase, so marked accessors on derived
            // settings classes are found.
            Type type = settings.GetType();
            IList<PasswordProperty> passwordProperties = type.GetPasswordProperties();

            foreach (PasswordProperty passwordProperty in passwordProperties)
            {
                passwordProperty.SetValue(settings, PASSWORD_PLACEHOLDER);
            }
        }

        public static void RestorePasswords(this Config config, Config previousConfig)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            RestorePasswords(config.Sources, previousConfig?.Sources);
            RestorePasswords(config.Targets, previousConfig?.Targets);
        }

        /// <summary>
        /// previousSettings may be null; that only throws when some password still holds the
        /// placeholder, because otherwise nothing needs copying.
        /// </summary>
        public static void RestorePasswords(this SettingsBase settings, SettingsBase previousSettings)
        {
            Type type = settings.GetType();
            IList<PasswordProperty> passwordProperties = type.GetPasswordProperties();

            foreach (PasswordProperty passwordProperty in passwordProperties)
            {
                string value = passwordProperty.GetValue(settings);

                if (string.Equals(value, PASSWORD_PLACEHOLDER, StringComparison.Ordinal))
                {
                    // A placeholder with no matching previous settings has no real value behind
                    // it, so it cannot be resolved.
                    if (previousSettings == null)
                        throw new InvalidOperationException($"Could not update {settings.Name}");

                    value = passwordProperty.GetValue(previousSettings);
                    passwordProperty.SetValue(settings, value);
                }
            }
        }

        private static IList<PasswordProperty> GetPasswordProperties(this Type type)
        {
            // Public instance methods include inherited ones, so marked accessors declared on base
            // settings types are also found.
            const BindingFlags getSetFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            var passwordPropertiesLookup = new Dictionary<string, PasswordProperty>();

            MethodInfo[] methods = type.GetMethods(getSetFlags);
            foreach (MethodInfo method in methods)
            {
                // The attribute is read from methods, such as a property's get and set accessors,
                // and its Key links a getter to its setter.
                var passwordAttribute = Attribute.GetCustomAttribute(method, typeof(PasswordAttribute)) as PasswordAttribute;
                if (passwordAttribute == null)
                    continue;

                string attributeKey = passwordAttribute.Key;
                bool isSetterMethod = method.ReturnType == typeof(void) &&
                                      method.GetParameters().Length == 1 &&
                                      method.GetParameters().Single().ParameterType == typeof(string);
                bool isGetterMethod = method.ReturnType == typeof(string) &&
                                      method.GetParameters().Length == 0;

                // An entry is created for any marked method, even one matching neither shape; such
                // entries stay incomplete and are dropped below. If two getters share a Key, the
                // later one seen replaces the earlier one.
                if (!passwordPropertiesLookup.TryGetValue(attributeKey, out PasswordProperty passwordProperty))
                    passwordPropertiesLookup[attributeKey] = passwordProperty = new PasswordProperty();

                if (isGetterMethod)
                    passwordProperty.Getter = method;
                else if (isSetterMethod)
                    passwordProperty.Setter = method;
            }

            // Only keys with both a getter and a setter are kept, so a marked getter without a
            // setter is neither hidden nor restored.
            return passwordPropertiesLookup
                   .Values
                   .Where(property => property.Getter != null && property.Setter != null)
                   .ToList();
        }

        private static void RestorePasswords(List<SettingsBase> settingsList, List<SettingsBase> previousSettingsList)
        {
            // ToDictionary throws if two previous settings share an Id, and a null list gives an
            // empty lookup. For example, current settings with Id "db1" and a placeholder take the
            // value from previous "db1", while Id "new1" with a placeholder throws.
            IDictionary<string, SettingsBase> settingsPreviousLookup =
                previousSettingsList?.ToDictionary(x => x.Id) ??
                new Dictionary<string, SettingsBase>();

            foreach (SettingsBase settings in settingsList)
            {
                settingsPreviousLookup.TryGetValue(settings.Id, out SettingsBase previousSettings);
                settings.RestorePasswords(previousSettings);
            }
        }

        /// <summary>
        /// Holds the getter and setter found for one Key and invokes them on a given settings
        /// instance.
        /// </summary>
        private sealed class PasswordProperty
        {
            internal MethodInfo Getter { get; set; }

            internal MethodInfo Setter { get; set; }

            public string GetValue(SettingsBase settings)
            {
                return (string)Getter.Invoke(settings, null);
            }

            public void SetValue(SettingsBase settings, string value)
            {
                Setter.Invoke(settings, new object[] { value });
            }
        }
    }
}
