/*
 * Pairs a NavSchemaObjectDropFormat value with the text shown for it, so a list can display
 * DisplayName; ToString falls back to the default object text when DisplayName is null.
 */
using System.Reflection;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation( Exclude = true )]
    internal class DropFormatViewModel
    {
        public NavSchemaObjectDropFormat DropFormat { get; private set; }
        public string DisplayName { get; private set; }

        public DropFormatViewModel( NavSchemaObjectDropFormat dropFormat, string displayName )
        {
            DropFormat = dropFormat;
            DisplayName = displayName;
        }

        /// <summary>
        /// This will return the value of the DisplayName property
        /// </summary>
        public override string ToString()
        {
            return DisplayName ?? base.ToString();
        }
    }
}
