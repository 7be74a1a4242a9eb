namespace SelviZa.Stelvio.Core.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    ///     Attribute to mark that a property is sensitive, and must not be brought across between source and target forms of
    ///     the configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SensitiveAttribute : Attribute
    {
        /// <summary>
        /// Clear all the sensitive fields on the given instance.
        /// </summary>
        /// <param name="instance">The instance to clear the properties and fields of.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void ClearSensitiveFields(object instance)
        {
            // Members of any type other than a primitive or a string are set to null, including
            // enums, decimals and structs.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Includes non-public instance members, so private sensitive fields are cleared too.
            var members = GetMembers(instance.GetType());

            foreach (MemberInfo member in members)
            {
                Type type = GetMemberType(member);
                object emptyValue = null;
                if (type.IsPrimitive)
                {
                    // For a primitive, this yields its default value, for example 0 or false.
                    emptyValue = Activator.CreateInstance(type);
                }
                else if (type == typeof(string))
                {
                    emptyValue = string.Empty;
                }

                SetMemberValue(member, instance, emptyValue);
            }
        }

        /// <summary>
        /// Like getting values of target, target must not be changed in the process of passing values from source to target.
        /// </summary>
        /// <param name="source">object from which the member values come.</param>
        /// <param name="target">object to which the member values go.</param>
        /// <exception cref="ArgumentNullException">source or target is null</exception>
        /// <exception cref="InvalidOperationException">Cannot copy values from different types.</exception>
        public static void CopyValues(object source, object target)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // Only the exact same runtime type is accepted; a base and a derived instance are
            // refused even though they share members.
            if (source.GetType() != target.GetType())
            {
                throw new InvalidOperationException("Cannot copy values between different types: " + source.GetType().Name + " and " + target.GetType().Name);
            }

            var type = source.GetType();

            // toList to avoid enumeration issue if target is changed on source
            var members = GetMembers(type).ToList();
            foreach (MemberInfo member in members)
            {
                // Only members marked Sensitive are copied; reference values are assigned as is,
                // so source and target then share the same object.
                object memberValueSource = GetMemberValue(member, source);
                SetMemberValue(member, target, memberValueSource);
            }
        }

        /// <summary>
        /// Get all the sensitive members within the current type.
        /// </summary>
        /// <param name="type">Type to get the sensitive properties or fields for.</param>
        /// <returns>All the sensitive members within the current type.</returns>
        public static IEnumerable<MemberInfo> GetMembers(Type type)
        {
            var bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            // Static members are never returned, and a property without a setter makes
            // SetMemberValue throw later.
            return type.GetMembers(bindingFlags).Where(x => Attribute.IsDefined(x, typeof(SensitiveAttribute)));
        }

        /// <summary>
        /// Gets the type of a specific member.
        /// </summary>
        /// <param name="member">The member to get the type of.</param>
        /// <returns>The type of the member.</returns>
        public static Type GetMemberType(MemberInfo member)
        {
            if (member is PropertyInfo prop)
            {
                return prop.PropertyType;
            }

            if (member is FieldInfo field)
            {
                return field.FieldType;
            }

            // Methods, events and constructors cannot reach this point through GetMembers, because
            // the attribute is limited to fields and properties.
            throw new InvalidOperationException("Unsupported member type: " + member.GetType().Name);
        }

        /// <summary>
        /// Gets the value of a specific member, from a specific instance.
        /// </summary>
        /// <param name="member">The member to get a value for.</param>
        /// <param name="instance">The instance to get the value of the specified member for.</param>
        /// <returns>The value of the member field or property on the instance.</returns>
        public static object GetMemberValue(MemberInfo member, object instance)
        {
            if (member is PropertyInfo prop)
            {
                return prop.GetValue(instance);
            }

            if (member is FieldInfo field)
            {
                return field.GetValue(instance);
            }

            throw new InvalidOperationException("Unsupported member type: " + member.GetType().Name);
        }

        

        /// <summary>
        /// Sets the value of the specified member on the specified instance with the specified value.
        /// </summary>
        /// <param name="member">The member to set the value for.</param>
        /// <param name="instance">The instance with the member to set the value for.</param>
        /// <param name="value">The value to set the member field/property with.</param>
        public static void SetMemberValue(MemberInfo member, object instance, object value)
        {
            if (member is PropertyInfo prop)
            {
                prop.SetValue(instance, value);
                return;
            }

            if (member is FieldInfo field)
            {
                field.SetValue(instance, value);
                return;
            }

            throw new InvalidOperationException("Unsupported member type: " + member.GetType().Name);
        }
    }
}
