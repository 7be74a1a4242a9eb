/*
 * Represents a setting scope entry that also records its collection name, and passes the property
 * name to the base constructor as both of its first two arguments.
 */
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class CollectionSettingScopeViewModel : SettingScopeViewModel
    {
        public string CollectionName { get; private set; }

        public CollectionSettingScopeViewModel(string collectionName, string propertyName, object value,
            SettingScope scope, bool isEditable, bool isEncrypted)
            : base(propertyName, propertyName, value, scope, isEditable, isEncrypted)
        {
            CollectionName = collectionName;
        }
    }
}
