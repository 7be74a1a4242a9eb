using GartaDex;
using System;
using System.Globalization;
using System.Linq;
using GartaDex.Resources;

namespace Telrirex.Data.Cubes
{
    // Contains techniques for schemas of datasources that can be used for reporting.
    internal class CubeDataSourceSchema : DataSourceSchema
    {
        // Determines whether or not the specified field is a date field.
        public override bool FieldIsDate(FieldInfo field)
        {
            // Fields that are not CubeLevelInfo (hierarchies, dimensions, measures) are never
            // reported as dates, whatever their field type.
            var cubeField = field as CubeLevelInfo;
            return cubeField != null && IsDateType(GetFieldType(field));
        }

        // Determines whether or not the specified field type is a number type.
        protected override bool IsNumericType(int fieldType)
        {
            // Only type 2 counts as numeric; every other cube type falls through to text in
            // IsTextType.
            return fieldType == 2;
        }

        // Determines whether or not the specified field type is a binary type. In cubes, there is no support for
        // binary data, so should just return false.
        protected override bool IsBinaryType(int fieldType)
        {
            return false;
        }

        // Determines whether or not the specified field type is a text type.
        protected override bool IsTextType(int fieldType)
        {
            // The exact complement of IsNumericType, so date level types are also text here.
            return fieldType != 2;
        }

        // Determines whether or not the specified field type is a date type.
        protected override bool IsDateType(int fieldType)
        {
            return fieldType == 516 ||
                   fieldType == 4289;
        }

        // Determines whether or not the specified field type is a guid type. In cubes, there is no support for guid
        // data, so should just return false.
        protected override bool IsGuidType(int fieldType)
        {
            return false;
        }

        // Parses the value using the specified field type returning the typed value (number, date or the original string).
        protected override object ParseFieldValue(int fieldType, string value, CultureInfo culture)
        {
            if (fieldType == 2)
                return Convert.ToDouble(value, culture);
            else
            {
                DateTime dateValue;
                // A date type whose value fails to parse is returned as the original string rather
                // than throwing.
                if (IsDateType(fieldType) && DateTime.TryParse(value, culture, DateTimeStyles.None, out dateValue))
                {
                    return dateValue;
                }
            }
            return value;
        }

        // Tries to take a string, which should either be a key or label, and return that value qualified with the specified
        // level (e.g. 'ABC' becomes '[Customer].[ABC]').
        // returns: false for invalid values
        public bool TryQualifyLevelValue(CubeLevelInfo level, string value, out string qualifiedValue)
        {
            if (level == null)
                throw new ArgumentNullException("level");
            if (value == null)
                throw new ArgumentNullException("value");

            bool isValueQualified;
            // Keys are tried before labels, so a value that is both a key and a caption resolves
            // as a key.
            CubeValueType valueType = level.GetValueType(value, out isValueQualified);

            switch (valueType)
            {
                case CubeValueType.Key:
                    qualifiedValue = BuildQualifiedKeyValue(level, value, isValueQualified);
                    return true;
                case CubeValueType.Label:
                    qualifiedValue = BuildQualifiedLabelValue(level, value, isValueQualified);
                    return true;
                default:
                    // Unknown values give an empty qualifiedValue, never null, so callers can
                    // still use the string.
                    qualifiedValue = string.Empty;
                    return false;
            }
        }

        /// <summary>
        /// Walks down single-child chains until a level is reached; throws when any member on the
        /// way has zero or several children.
        /// </summary>
        public CubeLevelInfo FindLevel(CubeMemberInfo field)
        {
            var level = field as CubeLevelInfo;
            if (level != null)
            {
                // Specified field is already a level
                return level;
            }
            else if (field.Children.Count() != 1)
            {
                // A non-key field should have only 1 level leaf-element child
                if (field.MemberType == Services.Shared.Models.MemberType.Dimension)
                {
                    throw new CubeDimensionAmbiguousException(field.Caption);
                }
                else
                {
                    throw new CubeHierarchyAmbiguousException(field.Caption);
                }
            }
            // The Count check above guarantees exactly one child here, so ElementAtOrDefault never
            // yields null.
            return FindLevel(field.Children.ElementAtOrDefault(0));
        }

        // Determines whether or not passed level is a date type.
        public bool IsDate(Microsoft.AnalysisServices.AdomdClient.LevelTypeEnum fieldType)
        {
            return IsDateType((int)fieldType);
        }

        // Builds a string that is fully qualified with its level (e.g. '[ABC]' becomes '[Customer].[ABC]').
        // param isQualified: If value is already qualified this should be true and the value will returned untouched.
        private string BuildQualifiedLabelValue(CubeLevelInfo level, string value, bool isQualified)
        {
            if (isQualified)
            {
                // Value is already qualified
                return value;
            }
            else
            {
                // Label form uses plain brackets, e.g. parent '[Customer]' and 'ABC' give
                // '[Customer].[ABC]'.
                return string.Format("{0}.[{1}]", level.Parent.Name, value);
            }
        }

        // Builds a string that is fully qualified with its level (e.g. '1234' becomes '[Customer].&[1234]').
        // param isQualified: If value is already qualified this should be true and the value will returned untouched.
        private string BuildQualifiedKeyValue(CubeLevelInfo level, string value, bool isQualified)
        {
            if (isQualified)
            {
                // Value is already qualified
                return value;
            }
            else
            {
                // Key form adds '&', e.g. parent '[Customer]' and '1234' give
                // '[Customer].&[1234]'; this must match CubeLevelInfo.QualifyKey.
                return string.Format("{0}.&[{1}]", level.Parent.Name, value);
            }
        }
    }
}
