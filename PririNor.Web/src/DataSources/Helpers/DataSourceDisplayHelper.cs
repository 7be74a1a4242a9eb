/*
 * Builds the dropdown item lists for the data source settings pages. Each item pairs a stored
 * value with a shown label. The format lists use an enum's numeric value as the item value and its
 * translated text as the label. The language list is built from NavLanguages, keyed by LCID and
 * labeled with the language code plus a culture name, or a resource message for the no-load entry.
 */
using Telrirex.Data.Shared.Nav;
using PririNor.Web.Areas.DataSources.Models;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PririNor.Web.Areas.DataSources.Helpers;

public static class DataSourceDisplayHelper
{
    public static IEnumerable<DropdownItemViewModel> GetNavSchemaObjectDropFormatItems()
    {
        // The "D" format writes the enum's integer value rather than its member name, so the
        // posted value is a number. The order of the list entries is the order the dropdown shows
        // them in.
        return new List<DropdownItemViewModel>
        {
            new(NavSchemaObjectDropFormat.Number.ToString("D"), NavSchemaObjectDropFormat.Number.GetTranslatedValue()),
            new(NavSchemaObjectDropFormat.Name.ToString("D"), NavSchemaObjectDropFormat.Name.GetTranslatedValue()),
            new(NavSchemaObjectDropFormat.Caption.ToString("D"), NavSchemaObjectDropFormat.Caption.GetTranslatedValue()),
            new(NavSchemaObjectDropFormat.NumberCaption.ToString("D"), NavSchemaObjectDropFormat.NumberCaption.GetTranslatedValue()),
        };
    }

    public static IEnumerable<DropdownItemViewModel> GetNavLanguageItems()
    {
        // The LCID, written as text, is the value that gets posted back. The label comes from
        // LanguageInfoToString.
        return NavLanguages.ToArray()
            .Select(l => new DropdownItemViewModel(l.LCID.ToString(), LanguageInfoToString(l)))
            .ToArray();
    }

    public static IEnumerable<DropdownItemViewModel> GetSchemaObjectDisplayFormatItems()
    {
        return new List<DropdownItemViewModel>
        {
            new(SchemaObjectDisplayFormat.Caption.ToString("D"),  SchemaObjectDisplayFormat.Caption.GetTranslatedValue()),
            new(SchemaObjectDisplayFormat.Name.ToString("D"), SchemaObjectDisplayFormat.Name.GetTranslatedValue()),
            new(SchemaObjectDisplayFormat.CaptionName.ToString("D"),     SchemaObjectDisplayFormat.CaptionName.GetTranslatedValue()),
            new(SchemaObjectDisplayFormat.NameCaption.ToString("D"),      SchemaObjectDisplayFormat.NameCaption.GetTranslatedValue()),
        };
    }

    private static string LanguageInfoToString(NavLanguageInfo info)
    {
        // The no-load entry gets a resource message in place of a culture name. Every other entry
        // builds a CultureInfo from its LCID, which throws if the runtime does not know that LCID.
        var name = info.Equals(NavLanguageInfo.NoLoadLanguage)
            ? StringResources.NoLanguageModuleMessage
            : new CultureInfo(info.LCID).DisplayName;
        // For example, code "ENU" with a display name of "English (United States)" gives "ENU -
        // English (United States)".
        return $"{info.Code} - {name}";
    }
}
