using System;

namespace GartaDex.Attributes
{
    /// <summary>
    /// The scope a data-source setting starts with: DefaultSharedScope for a shared data source,
    /// DefaultPersonalScope for a personal one. Given one scope, both take it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    internal sealed class DefaultScopeAttribute : Attribute
    {
        public DefaultScopeAttribute(SettingScope scope)
            : this(scope, scope)
        {
        }

        public DefaultScopeAttribute(SettingScope defaultSharedScope, SettingScope defaultPersonalScope)
        {
            DefaultSharedScope = defaultSharedScope;
            DefaultPersonalScope = defaultPersonalScope;
        }

        public SettingScope DefaultSharedScope { get; }

        public SettingScope DefaultPersonalScope { get; }
    }

    /// <summary>
    /// Names a setting that an older version stored under another name and type, and the
    /// instance method (object -> object) that turns the old value into the new one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    internal sealed class UpgradeAttribute : Attribute
    {
        public UpgradeAttribute(string previousName, Type previousType, bool encrypted, string converterMethodName)
        {
            PreviousName = previousName;
            PreviousType = previousType;
            Encrypted = encrypted;
            ConverterMethodName = converterMethodName;
        }

        public string PreviousName { get; }

        public Type PreviousType { get; }

        public bool Encrypted { get; }

        public string ConverterMethodName { get; }
    }
}
