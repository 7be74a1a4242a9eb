/*
 * Two attribute subclasses make Excel-DNA function and argument help text resolve at read time
 * instead of being fixed when the attribute is declared. Each setter stores a key, and each getter
 * turns that key into display text. Descriptions and argument names are looked up in the shared
 * string resources under their current culture. Help topics are mapped to help URLs. Argument keys
 * that begin with a GL prefix followed by a number are instead mapped by position to captions that
 * depend on whether the default data source reports itself as a Nav or Business Central source.
 * Because nothing is cached, every read reflects the culture and data source settings in force at
 * that moment.
 */
using ExcelDna.Integration;
using Telrirex.AI;
using Telrirex.Framework;
using System;

namespace Telrirex
{
    /// <summary>
    /// Excel-DNA wrapping of ExcelFunctionAttribute used to provide language neutral help
    /// </summary>
    public class ExcelDnaFunctionAttribute :ExcelFunctionAttribute
    {
        /// <summary>
        /// Holds the resource key assigned through the setter, not the displayed text; the getter
        /// translates it on every read.
        /// </summary>
        private string myDescription = null;
        /// <summary>
        /// Holds the raw help topic as assigned: a JetHelpTopics member name, the literal "GL", or
        /// any other string, which the getter returns unchanged.
        /// </summary>
        private string myHelpTopic = null;
        /// <summary>
        /// Functions description
        /// </summary>
        public override string Description
        {
            // Looks the stored key up in the resource manager each time, so switching
            // StringResources.Culture changes the text returned without re-registering the
            // function.
            get
            {
                // ResourceManager.GetString returns null when the key has no entry, so an unknown
                // key yields a null description rather than the key itself.
                return Shared.Resources.StringResources.ResourceManager.GetString(myDescription, Shared.Resources.StringResources.Culture);
            }
            set
            {
                // Only the key is kept here; no lookup happens until Description is read.
                myDescription = value;
            }
        }

        /// <summary>
        /// Functions help topic Url
        /// </summary>
        public override string HelpTopic
        {
            // Resolves the stored value in three steps: an enum member name first, then the
            // special "GL" topic, then a pass-through of the raw value.
            get
            {
                // Enum.TryParse is case-sensitive for names, but it also accepts numeric strings,
                // so a value like "3" succeeds even if no member has that number.
                JetHelpTopics topic;
                // A null or unmatched value makes TryParse return false and falls through to the
                // "GL" check.
                if (Enum.TryParse(myHelpTopic, out topic))
                {
                    // A named topic becomes its URL through the help manager, e.g. a stored member
                    // name is returned as that topic's address.
                    return JetHelpManager.GetHelpUrl(topic);
                }
                else if (myHelpTopic == "GL")
                {
                    // The "GL" topic splits on the default data source: when it is neither a Nav
                    // nor a Business Central source, the GpGL page is used; when it is either one,
                    // NavGL is used.
                    if (!JetDataSourceSettings.DataSources.Default.IsNavDataSource && !JetDataSourceSettings.DataSources.Default.IsBusinessCentralDataSource)
                    {
                        return JetHelpManager.GetHelpUrl(JetHelpTopics.GpGL);
                    }
                    else
                    {
                        return JetHelpManager.GetHelpUrl(JetHelpTopics.NavGL);
                    }
                }
                else
                {
                    // Any other value, including null, is returned as is, which lets a caller
                    // supply a complete address directly.
                    return myHelpTopic;
                }
            }
            set
            {
                // Stored without validation; parsing happens in the getter.
                myHelpTopic = value;
            }
        }
    }

    /// <summary>
    /// Applies the same deferred lookup to individual function arguments, adding positional GL
    /// captions and descriptions that depend on the data source.
    /// </summary>
    public class ExcelDnaArgumentAttribute : ExcelArgumentAttribute
    {
        /// <summary>
        /// Prefix that marks a Name key as a positional GL argument; the digits after it select the
        /// slot, as in "GLArgumentCaption3".
        /// </summary>
        const string GLArgumentCaption = "GLArgumentCaption";
        /// <summary>
        /// Prefix that marks a Description key as a positional GL argument, with the slot number
        /// appended in the same way.
        /// </summary>
        const string GLArgumenDescription = "GLArgumentDescription";
        private string myName;
        private string myDescription;
        /// <summary>
        /// Name must be assigned before it is read, because the getter calls StartsWith on the
        /// stored key.
        /// </summary>
        public override string Name
        {
            get
            {
                // Keys without the GL prefix are ordinary resource keys; prefixed keys skip the
                // resource manager entirely and use the positional table.
                if (!myName.StartsWith(GLArgumentCaption))
                {
                    return Shared.Resources.StringResources.ResourceManager.GetString(myName, Shared.Resources.StringResources.Culture);
                }
                else
                {
                    // Example: "GLArgumentCaption2" is routed here, while "AccountKey" would be
                    // looked up by name in the resources.
                    return GetGLArgumentCaption();
                }
            }

            set
            {
                myName = value;
            }
        }

        /// <summary>
        /// Follows the same rule as Name: it must be assigned before reading, and the GL prefix
        /// selects the positional table.
        /// </summary>
        public override string Description
        {
            get
            {
                // An unprefixed key goes through the resource manager, which returns null when the
                // key has no entry.
                if (!myDescription.StartsWith(GLArgumenDescription))
                {
                    return Shared.Resources.StringResources.ResourceManager.GetString(myDescription, Shared.Resources.StringResources.Culture);
                }
                else
                {
                    return GetGLArgumentDescription();
                }
            }

            set
            {
                myDescription = value;
            }
        }
        /// <summary>
        /// Maps a GL slot number to a caption. The two data-source columns are shifted against each
        /// other: Nav slot 1 shows What and slot 2 shows Account, which are non-Nav slots 2 and 3.
        /// After that the columns diverge into periods, segments and budget on one side and dates,
        /// views, dimensions and business unit on the other.
        /// </summary>
        private string GetGLArgumentCaption()
        {
            int index;
            // Parses whatever follows the prefix. "GLArgumentCaption" alone leaves an empty
            // string, so parsing fails and the raw key is returned. int.TryParse also accepts a
            // sign, so "-1" parses but matches no case.
            var parsed = int.TryParse(myName.Substring(GLArgumentCaption.Length), out index);
            if (parsed)
            {
                // Business Central and Nav sources share one column; every other source uses the
                // non-Nav column.
                bool isNav = JetDataSourceSettings.DataSources.Default.IsNavDataSource || JetDataSourceSettings.DataSources.Default.IsBusinessCentralDataSource ;
                switch (index)
                {
                    case 1:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.WhereCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.WhatCaption;
                        }
                    case 2:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.WhatCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.AccountCaption;
                        }
                    case 3:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.AccountCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.StartDateCaption;
                        }
                    case 4:
                        if (!isNav)
                        {
                            // Non-Nav slot 4 starts the period pair at the same position where Nav
                            // slot 4 shows the end date.
                            return Shared.Resources.StringResources.StartPeriodCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.EndDateCaption;
                        }
                    case 5:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.EndPeriodCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ViewCaption;
                        }
                    case 6:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.CategoryFilterCaption;
                        }
                        else
                        {
                            // Nav slots 6 to 9 format ViewDimCaption with dimension numbers 1 to
                            // 4, so the dimension number is index minus 5.
                            return string.Format(Shared.Resources.StringResources.ViewDimCaption, 1);
                        }
                    case 7:
                        if (!isNav)
                        {
                            // Non-Nav slots 7 to 16 format SegmentCaption with segment numbers 1
                            // to 10, so the segment number is index minus 6; for example, slot 12
                            // shows segment 6.
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 1);
                        }
                        else
                        {
                            return string.Format(Shared.Resources.StringResources.ViewDimCaption, 2);
                        }
                    case 8:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 2);
                        }
                        else
                        {
                            return string.Format(Shared.Resources.StringResources.ViewDimCaption, 3);
                        }
                    case 9:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 3);
                        }
                        else
                        {
                            return string.Format(Shared.Resources.StringResources.ViewDimCaption, 4);
                        }
                    case 10:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 4);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.BusinessUnitCaption;
                        }
                    case 11:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 5);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.BudgetCaption;
                        }
                    case 12:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 6);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.CompanyCaption;
                        }
                    case 13:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 7);
                        }
                        else
                        {
                            // Nav slots 13 and 15 to 19 show ReservedCaption, as do both columns
                            // of slot 19.
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 14:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 8);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ExcludeCloseCaption;
                        }
                    case 15:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 9);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 16:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentCaption, 10);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 17:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.BudgetCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 18:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.IncludeUnpostedCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 19:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    // Slot 20 has no case, so it falls through to the raw key, as do slots below 1
                    // and above 22.
                    case 21:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                        else
                        {
                            // Slot 21 shows a caption only for Nav sources.
                            return Shared.Resources.StringResources.ShowQueryCaption;
                        }
                    case 22:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.CompanyCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                }
            }
            // An unparsable suffix or an unmatched slot returns the stored key itself, not a
            // resource lookup, so the prefixed key text is what gets displayed.
            return myName;
        }

        /// <summary>
        /// Mirrors the caption table slot for slot, returning argument descriptions. Its Reserved
        /// slots return ReservedCaption as their description text.
        /// </summary>
        private string GetGLArgumentDescription()
        {
            int index;
            // Parsing follows the same rules as for captions: an empty suffix or a non-numeric
            // suffix fails, and the raw key is returned.
            var parsed = int.TryParse(myDescription.Substring(GLArgumenDescription.Length), out index);
            if (parsed)
            {
                // Evaluated again on every read, so a change of default data source changes the
                // description that is returned.
                bool isNav = JetDataSourceSettings.DataSources.Default.IsNavDataSource || JetDataSourceSettings.DataSources.Default.IsBusinessCentralDataSource;
                switch (index)
                {
                    case 1:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.WhereArgumentDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.WhatArgumentDescription;
                        }
                    case 2:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.WhatArgumentDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.AccountArgumentDescription;
                        }
                    case 3:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.AccountArgumentDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.StartDateArgumentDescription;
                        }
                    case 4:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.StartPeriodArgumentDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.EndDateArgumentDescription;
                        }
                    case 5:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.EndPeriodArgumentDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ViewArgumentDescription;
                        }
                    case 6:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.CategoryFilterArgumentDescription;
                        }
                        else
                        {
                            // As with captions, Nav slots 6 to 9 format the dimension description
                            // with numbers 1 to 4.
                            return string.Format(Shared.Resources.StringResources.ViewDimArgumentDescription, 1);
                        }
                    case 7:
                        if (!isNav)
                        {
                            // Non-Nav segment descriptions use index minus 6, e.g. slot 10 formats
                            // segment 4.
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 1);
                        }
                        else
                        {
                            return string.Format(Shared.Resources.StringResources.ViewDimArgumentDescription, 2);
                        }
                    case 8:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 2);
                        }
                        else
                        {
                            return string.Format(Shared.Resources.StringResources.ViewDimArgumentDescription, 3);
                        }
                    case 9:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 3);
                        }
                        else
                        {
                            return string.Format(Shared.Resources.StringResources.ViewDimArgumentDescription, 4);
                        }
                    case 10:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 4);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.BusinessUnitArgumentDescription;
                        }
                    case 11:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 5);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.BudgetArgumentDescription;
                        }
                    case 12:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 6);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.CompanyArgumentDescription;
                        }
                    case 13:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 7);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 14:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 8);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ExcludeCloseArgumentDescription;
                        }
                    case 15:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 9);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 16:
                        if (!isNav)
                        {
                            return string.Format(Shared.Resources.StringResources.SegmentArgumentDescription, 10);
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 17:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.BudgetArgumentDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 18:
                        if (!isNav)
                        {
                            // Slot 18 for non-Nav sources uses the IncludeUnposted description
                            // resource.
                            return Shared.Resources.StringResources.IncludeUnpostedDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    case 19:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                    // Slots 20 and 21 have no description case, unlike the caption table, where
                    // slot 21 exists for Nav sources, so "GLArgumentDescription21" returns the raw
                    // key.
                    case 22:
                        if (!isNav)
                        {
                            return Shared.Resources.StringResources.CompanyArgumentDescription;
                        }
                        else
                        {
                            return Shared.Resources.StringResources.ReservedCaption;
                        }
                }
            }
            // Unmatched or unparsable keys come back unchanged, just like in the caption method.
            return myDescription;
        }
    }
}
