using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using GartaDex;

namespace Telrirex.Data.Nav
{
  /// <summary>
  /// This class represents an enum object in Nav schema
  /// </summary>
  internal class NavEnum : SchemaObjectInfo
  {
    #region Private Constants

    private const string XmlIdAttribute = "ID";
    private const string XmlNameAttribute = "Name";
    private const string EnumValuesElementName = "Values";
    
    #endregion

    #region Public Properties

    /// <summary>
    /// Get or set the id of this enum.
    /// </summary>
    public int Id { get; set; }

    #endregion

    #region Private Properties

    /// <summary>
    /// Get the list of enum values. It will be used to create enum object initially. This list will not be used in future.
    /// </summary>
    private List<NavEnumValue> EnumValues { get; set; } = new List<NavEnumValue>();

    #endregion

    #region Constructors

    /// <summary>
    /// It will create the enum object that contain an enumValues list
    /// </summary>
    /// <param name="name">Enum name</param>
    /// <param name="enumElement">Enum element in metadata</param>
    /// <param name="metadataNamespace">Xml namespace for element</param>
    public NavEnum(string name, XElement enumElement, XNamespace metadataNamespace)
      : base(name)
    {
      if (enumElement == null)
      {
        throw new ArgumentNullException("enumElement");
      }

      if (metadataNamespace == null)
      {
        throw new ArgumentNullException("metadataNamespace");
      }

      Id = int.Parse(enumElement.Attribute(XmlIdAttribute).Value);

      // Populate the enum value list.
      foreach (var enumValueElement in enumElement.Element(metadataNamespace + EnumValuesElementName).Elements())
      {
        // An empty name is replaced by a single space. The value then stays a real entry and
        // cannot be mistaken for one of the empty strings used to fill ordinal gaps.
        var enumValue = new NavEnumValue(string.Equals(enumValueElement.Attribute(XmlNameAttribute).Value, string.Empty) ? " " : enumValueElement.Attribute(XmlNameAttribute).Value, enumValueElement, metadataNamespace);
        EnumValues.Add(enumValue);
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// This will return enum value string
    /// </summary>
    /// <returns>Comma seperated string of enum values</returns>
    public string GetEnumValuesString()
    {
      // The output position must match the ordinal. For example, ordinals 0, 2 and 3 produce
      // "A,,B,C". Values are assumed to be in ascending ordinal order; a lower ordinal is appended
      // without any gap handling.
      int lastOrdinal = 0;
      var enumValueList = new List<string>();
      foreach (var nextEnumValue in this.EnumValues)
      {
        if (nextEnumValue.Ordinal > lastOrdinal)
        {
          for (int skip = 0; skip < nextEnumValue.Ordinal - lastOrdinal; skip++)
          {
            // Gaps between enum ordinal need empty strings
            enumValueList.Add(string.Empty);
          }

          lastOrdinal = nextEnumValue.Ordinal;
        }

        enumValueList.Add(nextEnumValue.Name);
        lastOrdinal++;
      }

      return string.Join(",", enumValueList);
    }

    /// <summary>
    /// Adds the nav extension enum.
    /// </summary>
    /// <param name="enumExtensionElement">The enum extension element.</param>
    /// <param name="metadataNamespace">The metadata namespace.</param>
    /// <returns>true if it succeeds, false if it fails.</returns>
    /// <exception cref="ArgumentNullException">Thrown when one or more required arguments are null.</exception>
    public bool AddNavExtensionEnum(XElement enumExtensionElement, XNamespace metadataNamespace)
    {
      if (enumExtensionElement == null)
      {
        throw new ArgumentNullException("enumExtensionElement");
      }

      if (metadataNamespace == null)
      {
        throw new ArgumentNullException("metadataNamespace");
      }

      // The Id is overwritten with the extension's ID, and the extension values are appended after
      // the base values.
      Id = int.Parse(enumExtensionElement.Attribute(XmlIdAttribute).Value);

      // Populate the enum value list.
      foreach (var enumValueElement in enumExtensionElement.Elements())
      {
        var enumValue = new NavEnumValue(string.Equals(enumValueElement.Attribute(XmlNameAttribute).Value, string.Empty) ? " " : enumValueElement.Attribute(XmlNameAttribute).Value, enumValueElement, metadataNamespace);
        EnumValues.Add(enumValue);
      }

      return EnumValues != null;
    }

    /// <summary>
    /// This will try get enum value captions in the specific language from ML
    /// </summary>
    /// <param name="languageCode">The language code</param>
    /// <param name="captionMlString">The output caption ML string</param>
    /// <returns>Return true if caption value are translated in target language</returns>
    public bool TryGetEnumValuesMlCaptionsString(string languageCode, out string captionMlString)
    {
      captionMlString = null;
      int lastOrdinal = 0;
      var enumValueList = new List<string>();
      var missingTranslationCount = 0;
      foreach (var nextEnumValue in this.EnumValues)
      {
        if (nextEnumValue.Ordinal > lastOrdinal)
        {
          for (int skip = 0; skip < nextEnumValue.Ordinal - lastOrdinal; skip++)
          {
            // Gaps between enum ordinal need empty strings
            enumValueList.Add(string.Empty);
          }

          lastOrdinal = nextEnumValue.Ordinal;
        }

        if (nextEnumValue.CaptionMlDictionary.ContainsKey(languageCode))
        {
          enumValueList.Add(nextEnumValue.CaptionMlDictionary[languageCode]);
        }
        else
        {
          missingTranslationCount++;
          enumValueList.Add(nextEnumValue.Name);
        }

        lastOrdinal++;
      }

      // Returns false only when no value has a translation. With partial coverage, any missing
      // caption falls back to the value name.
      if (missingTranslationCount == this.EnumValues.Count)
      {
        return false;
      }

      captionMlString = string.Join(",", enumValueList);
      return true;
    }

    #endregion
  }

  /// <summary>
  /// This class represents an EnumValue object in NAV metadata
  /// </summary>
  internal class NavEnumValue : SchemaObjectInfo
  {
    #region Private Constants

    private const string XmlOrdinalAttribute = "Ordinal";
    private const string XmlCaptionMlElementName = "CaptionML";
    
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the ordinal property of this enum value.
    /// </summary>
    public int Ordinal { get; set; }

    /// <summary>
    /// Control addin caption ml
    /// </summary>
    public Dictionary<string, string> CaptionMlDictionary { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="NavEnumValue" /> class.
    /// </summary>
    /// <param name="name">Enum value name.</param>
    /// <param name="valueElement">Enum value element from the XML schema where the value is defined.</param>
    /// <param name="metadataNamespace">Name space containing the informaton.</param>
    /// <exception cref="ArgumentNullException">Thrown when one or more required arguments are null.</exception>
    public NavEnumValue(string name, XElement valueElement, XNamespace metadataNamespace)
      : base(name)
    {
      if (valueElement == null)
      {
        throw new ArgumentNullException("valueElement");
      }

      if (metadataNamespace == null)
      {
        throw new ArgumentNullException("metadataNamespace");
      }

      // Throws if the Ordinal attribute is missing or is not an integer.
      Ordinal = int.Parse(valueElement.Attribute(XmlOrdinalAttribute).Value);

      var captionMlElement = valueElement.Element(metadataNamespace + XmlCaptionMlElementName);
      if (captionMlElement != null)
      {
        // When there is no CaptionML element, the dictionary is empty and never null, so lookups
        // in NavEnum need no null check.
        CaptionMlDictionary = NavRtcDataSourceBase.ParseCaptionML(captionMlElement.Value);
      }
      else
      {
        CaptionMlDictionary = new Dictionary<string, string>();
      }
    }

    #endregion
  }
}
