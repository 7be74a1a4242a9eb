/*
 * Declares a method-only attribute that carries a key string; the constructor rejects a null key
 * with ArgumentNullException, so Key is never null.
 */
namespace SelviZa.Stelvio.Core.Configuration
{
    using System;

    [AttributeUsage(AttributeTargets.Method)]
    public class PasswordAttribute:Attribute
    {
        public PasswordAttribute(string key)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        /// <summary>
        /// Key of the Password.
        /// </summary>
        /// <value>The value.</value>
        public string Key { get; }
    }
}
