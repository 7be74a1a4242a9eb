using System;


namespace GartaDex
{
    /// <summary>
    /// Applied to Fields in ResourceManager classes in order to allow interpreting and returning referenced
    /// resource in a human friendly manner.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class ResourceKeyAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// The key used in the applied resource file, such as "download_now_headline".
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// The alternative key used in the applied resource file, such as "download_now_headline".
        /// </summary>
        public string AlternateKey { get; private set; }

        /// <summary>
        /// The resource file to apply the key to, such as typeof(Global).
        /// </summary>
        public Type ResourceManagerType { get; private set; }

        #endregion

        /// <summary>
        /// Applied to RES_ManagerWrapper fields to allow the wrapper to return
        /// the proper resource in a human friendly manner.
        /// </summary>
        /// <param name="key">The key used in the applied resource file, such as "download_now_headline".</param>
        /// <param name="resourceManagerType">The resource file to apply the key to, such as typeof(Global).</param>
        /// <param name="alternateKey">Alternative key used in the applied resource file</param>
        public ResourceKeyAttribute(string key, Type resourceManagerType = null, string alternateKey = null)
        {
            // Only stored here; no check is made that the key exists in the resource type.
            Key = key;
            AlternateKey = alternateKey;
            // Null means the resource type is decided by whoever reads the attribute.
            ResourceManagerType = resourceManagerType;
        }
    }
}
