/*
 * Holds the text lines of a calculated-field formula, loads and saves them as calcFormula XML, and
 * extracts the field names the lines reference through FIELD(...) expressions. The parsed
 * NavCalcFormula is a data member only. The XML form carries the lines alone.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using Regex = GartaDex.Regex;

using GartaDex;

namespace Telrirex.Data.Shared.Nav
{
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    class NavCalcFormulaCollection : StringCollection
    {
        public const string XmlStartElement = "calcFormula";
        [DataMember]
        public NavCalcFormula CalcFormula { get; private set; }
        const string XmlCalcFormulaLineElement = "calcFormulaLine";
        /// <summary>
        /// Captures the name inside =FIELD(...), skipping an inner FILTER( or UPPERLIMIT( wrapper.
        /// For example, "=FIELD(UPPERLIMIT(Date Filter))" yields "Date Filter" and "=FIELD(No.)"
        /// yields "No.".
        /// </summary>
        const string UsedFieldPattern = @"=FIELD\((FILTER\((?<UsedField>[^\)]+)|UPPERLIMIT\((?<UsedField>[^\)]+)|(?<UsedField>[^\)]+))\)";
        const string XmlCalcFormulaLineAttribute = "line";

        public NavCalcFormulaCollection()
            : this((IEnumerable<string>)null)
        {
        }

        public NavCalcFormulaCollection(IEnumerable<string> calcFormulaLines)
            : base(calcFormulaLines)
        {
            this.CalcFormula = new NavCalcFormula();
        }

        public NavUsedFieldCollection GetUsedFields()
        {
            var regex = new Regex(UsedFieldPattern);

            var result = new NavUsedFieldCollection();

            // Every match in every line is added to the result, in line order.
            foreach (var calcFormulaLine in this)
            {
                foreach (Match match in regex.Matches(calcFormulaLine))
                {
                    ((CollectionBase<string>)result).Add(match.Groups["UsedField"].Value);
                }
            }

            return result;
        }

        #region IXmlStorable members

        public override void LoadXml(XmlElement element)
        {
            // Elements with any other name are ignored. Loaded lines are appended to those already
            // held, not put in their place.
            if (element != null && element.Name == XmlStartElement)
            {
                foreach (var childNode in element.ChildNodes)
                {
                    var calcFormulaLineAttribute =
                        ((XmlNode)childNode).Attributes[XmlCalcFormulaLineAttribute];
                    // Each child node's line attribute becomes one formula line.
                    this.Add(XmlUtility.GetStringAttributeValue(calcFormulaLineAttribute));
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // An empty collection writes no element at all, so an empty collection stays empty
            // after a save and load.
            if (writer != null && this.Count > 0)
            {
                writer.WriteStartElement(XmlStartElement);

                foreach (string calcFormulaLine in this.List)
                {
                    writer.WriteStartElement(XmlCalcFormulaLineElement);
                    writer.WriteAttributeString(XmlCalcFormulaLineAttribute, calcFormulaLine);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
