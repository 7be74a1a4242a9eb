using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telrirex.Word.Core
{
    /// <summary>
    /// NavXmlElement represents the data for each branch of the Xml used to NavViewModels.
    /// </summary>
    internal class NavXmlElement
    {
        /// <summary>
        /// Name of node.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Name to display which may be different from <see cref="Name"/>
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// XPath used to select specific node.
        /// </summary>
        public string XPath { get; private set; }

        /// <summary>
        /// Parent node.
        /// </summary>
        public NavXmlElement Parent { get; private set; }

        /// <summary>
        /// List of child nodes.
        /// </summary>
        public List<NavXmlElement> Children { get; private set; }

        public NavXmlElement(string name, string namespaceAlias, NavXmlElement parent = null)
        {
            // Both checks treat an empty string like null and throw ArgumentNullException for
            // either.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(namespaceAlias)) throw new ArgumentNullException("namespaceAlias");

            Name = name;
            Parent = parent;
            // Parent must be assigned before this call, because the display name strips the
            // parent's name prefix.
            DisplayName = GetDisplayName();
            // The XPath is built from the parent's XPath, so parents must be created before their
            // children.
            XPath = GetXPath(namespaceAlias);
            Children = new List<NavXmlElement>();
        }

        /// <summary>
        /// Creates a display name usually based on <see cref="Name"/> but parses the string up into separate words.
        /// Example of Node name and output DisplayName:
        ///   PartTextBlock - Part Text Block
        ///   JetPartSippage_RotationMultiplierValue (parent JetPartSippage) - Rotation Multiplier Value
        /// </summary>
        private string GetDisplayName()
        {
            string displayName = Name;
            // Check if name starts with the parent's name and remove that if exists.
            if (Parent != null && !string.IsNullOrEmpty(Parent.Name))
            {
                // The prefix test ignores case and needs the underscore, so "Part_Size" under
                // "PART" becomes "Size", while "PartSize" under "Part" is left whole.
                if (Name.ToUpper().IndexOf(Parent.Name.ToUpper() + "_") == 0)
                {
                    displayName = Name.Substring(Parent.Name.Length + 1);
                }
            }
            // Create List of words from name
            var wordRegex = Regex.Matches(displayName, @"[A-Z]+(?![a-z])|[A-Z][a-z]+|[0-9]+");

            // When nothing matches, for example a name made only of lowercase letters, the name is
            // kept as it stands rather than being replaced by an empty string.
            if (wordRegex.Count > 0)
            {
                displayName = string.Join(" ", wordRegex.Cast<Match>().Select(word => word.Value));
            }
            return displayName;
        }

        private string GetXPath(string namespaceAlias)
        {
            string parentXpath = Parent == null ? string.Empty : Parent.XPath;
            // Each step selects the first sibling of that name, so a parent "ns" with "Doc" and
            // child "Title" gives "/ns:Doc[1]/ns:Title[1]"; repeated siblings all map to the first
            // one.
            return string.Format("{0}/{1}:{2}[1]", parentXpath, namespaceAlias, Name);
        }
    }
}
