namespace GartaDex
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    ///     Utility methods for .NET's <see cref="Enum" /> type.
    /// </summary>
    internal static class EnumUtility
    {
        /// <summary>
        ///     Given an <see cref="Enum" /> value, will return the string description of the value.
        /// </summary>
        /// <param name="value">Enum value.</param>
        /// <returns>The string description associated with the <see cref="Enum" /> constant.</returns>
        public static string GetDescriptionFromValue(Enum value)
        {
            // The value must be a single named constant: a combined or undefined value's ToString
            // names no field, so no field is found.
            var fi = value.GetType()
                          .GetField(value.ToString());
            // Only the first DescriptionAttribute is used, and attributes from base types are not
            // searched.
            var attributes = (DescriptionAttribute[]) fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                // Constants without a description fall back to their own name.
                return value.ToString();
            }

            return attributes[0]
                .Description;
        }

        /// <summary>
        ///     Given an enum type and a description, will attempt to find and return a constant in the enum whose description
        ///     matches the specified description.
        /// </summary>
        /// <typeparam name="T">Enum type to search.</typeparam>
        /// <param name="description">Description to search for.</param>
        /// <returns>An enum constant whose description matches the specified description.</returns>
        public static T GetValueFromDescription<T>(string description)
        {
            // Matching is ordinal and case-sensitive, and the first field with a matching
            // description wins.
            foreach (var fi in typeof(T).GetFields())
            {
                var attributes = (DescriptionAttribute[]) fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0 && attributes[0]
                                             .Description == description)
                {
                    // Parsing by the field's own name turns the matched field into a T value.
                    return (T) Enum.Parse(typeof(T), fi.Name);
                }
            }

            throw new ArgumentException("Description '" + description + "' not found in enum '" + typeof(T).Name + "'.");
        }

        /// <summary>
        ///     Given an enum type and a name, will attempt to find and return a constant in the enum whose name matches
        ///     the specified name.
        /// </summary>
        /// <typeparam name="T">Enum type to search.</typeparam>
        /// <param name="name">Name to search for.</param>
        /// <returns>An enum constant whose name matches the specified name.</returns>
        public static T GetValueFromName<T>(string name)
        {
            foreach (var enumName in Enum.GetNames(typeof(T)))
            {
                // Names are matched ignoring case, so "red" finds Red.
                if (string.Compare(enumName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The exact declared name is passed, so case-sensitive parsing still succeeds.
                    return (T) Enum.Parse(typeof(T), enumName);
                }
            }

            throw new ArgumentException("Name '" + name + "' not found in enum '" + typeof(T).Name + "'.");
        }

        /// <summary>
        ///     Checks to see if the specified name is defined in the Enum.
        /// </summary>
        /// <typeparam name="T">Enum type to search.</typeparam>
        /// <param name="name">Name to search for.</param>
        /// <returns>true if the name is defined in the enum, false otherwise.</returns>
        public static bool IsNameDefined<T>(string name)
        {
            // This uses the same case-insensitive rule as GetValueFromName, so a true result means
            // that call will not throw.
            return Enum.GetNames(typeof(T))
                       .Any(nameValue => string.Compare(nameValue, name, StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
