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
    /// <summary>
    /// Each item's value is the enum's numeric form ("D"), so the posted value binds back to the
    /// enum by number, not by name.
    /// </summary>
    public static IEnumerable<DropdownItemViewModel> GetNavSchemaObjectDropFormatItems()
    {
        return new List<DropdownItemViewModel>
        {
            new(NavSchemaObjectDropFormat.Json.ToString("D"), NavSchemaObjectDropFormat.Json.GetTranslatedValue()),
            new(NavSchemaObjectDropFormat.None.ToString("D"), NavSchemaObjectDropFormat.None.GetTranslatedValue()),
            new(NavSchemaObjectDropFormat.Soap.ToString("D"), NavSchemaObjectDropFormat.Soap.GetTranslatedValue()),
            new(NavSchemaObjectDropFormat.Xml.ToString("D"), NavSchemaObjectDropFormat.Xml.GetTranslatedValue()),
        };
    }

    /// <summary>
    /// Values are LCIDs as strings; text is "Code - display name" built by LanguageInfoToString.
    /// </summary>
    public static IEnumerable<DropdownItemViewModel> GetNavLanguageItems()
    {
        return NavLanguages.ToArray()
            .Select(l => new DropdownItemViewModel(l.LCID.ToString(), LanguageInfoToString(l)))
            .ToArray();
    }

    /// <summary>
    /// Values use the numeric enum form so posted choices bind back by number.
    /// </summary>
    public static IEnumerable<DropdownItemViewModel> GetSchemaObjectDisplayFormatItems()
    {
        return new List<DropdownItemViewModel>
        {
            new(SchemaObjectDisplayFormat.Default.ToString("D"),  SchemaObjectDisplayFormat.Default.GetTranslatedValue()),
            new(SchemaObjectDisplayFormat.Extended.ToString("D"), SchemaObjectDisplayFormat.Extended.GetTranslatedValue()),
            new(SchemaObjectDisplayFormat.Json.ToString("D"),     SchemaObjectDisplayFormat.Json.GetTranslatedValue()),
            new(SchemaObjectDisplayFormat.Xml.ToString("D"),      SchemaObjectDisplayFormat.Xml.GetTranslatedValue()),
        };
    }

    /// <summary>
    /// NoLoadLanguage is tested first because its LCID is not meant to be turned into a
    /// CultureInfo; it gets a resource message instead.
    /// </summary>
    private static string LanguageInfoToString(NavLanguageInfo info)
    {
        var name = info.Equals(NavLanguageInfo.NoLoadLanguage)
            ? StringResources.NoLanguageModuleMessage
            : new CultureInfo(info.LCID).DisplayName;
        return $"{info.Code} - {name}";
    }
}
