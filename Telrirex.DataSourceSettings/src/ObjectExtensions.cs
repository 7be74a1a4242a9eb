using System;

namespace TalbeTia.Extensions
{
    /// <summary>
    /// Lets a lazily created object be set up inside the expression that creates it.
    /// </summary>
    internal static class ObjectExtensions
    {
        /// <summary>
        /// Runs the callback on the object and returns the same object.
        /// </summary>
        public static T WithCallback<T>(this T obj, Action<T> callback)
        {
            callback(obj);
            return obj;
        }
    }
}
