/*
 * Describes one data source setting row for display, holding its display name, property name,
 * value, scope and editing flags, plus an optional collection it belongs to.
 */
using GartaDex;
using System.Reflection;

namespace PririNor.Web.Areas.DataSources.Models
{
    [Obfuscation(Exclude = true)]
    public class SettingScopeViewModel
    {
        public string DisplayName { get; set; }

        public string PropertyName { get; set; }

        public object SettingValue { get; set; }

        public SettingScope Scope { get; set; }

        public bool IsEditable { get; set; }

        public bool IsEncrypted { get; set; }

        public bool IsSettingCollection { get; set; }

        public string CollectionName { get; set; }

        public SettingScopeViewModel()
        {
        }

        /// <summary>
        /// An encrypted value that is a non-empty string is replaced by a fixed mask. An encrypted
        /// value that is null, empty or not a string is kept as given. IsSettingCollection is true
        /// only when collectionName isn't null, empty or whitespace.
        /// </summary>
        public SettingScopeViewModel(string displayName, string propertyName, object value, SettingScope scope, bool isEditable, bool isEncrypted, string collectionName = null)
        {
            DisplayName = displayName;
            PropertyName = propertyName;
            Scope = scope;
            IsEditable = isEditable;
            IsEncrypted = isEncrypted;

            if (IsEncrypted && !string.IsNullOrEmpty(value as string))
            {
                SettingValue = "*****";
            }
            else
            {
                SettingValue = value;
            }

            CollectionName = collectionName;
            IsSettingCollection = !string.IsNullOrWhiteSpace(collectionName);
        }
    }
}
