// Stand-in for the Office core type library (assembly "office", namespace Microsoft.Office.Core), which
// these machines lack: only the types and members the solution calls, as plain interfaces and enums.
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2
    }

    public interface _IMsoDispObj
    {
    }

    public interface DocumentProperty
    {
        string Name { get; set; }
        object Value { get; set; }
        void Delete();
    }

    public interface DocumentProperties : System.Collections.IEnumerable
    {
        int Count { get; }
        DocumentProperty this[object Index] { get; }
        DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
    }

    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1,
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeDate = 3,
        msoPropertyTypeString = 4
    }

    public interface CommandBar
    {
        bool Enabled { get; set; }
    }

    public interface CommandBars : System.Collections.IEnumerable
    {
    }

    public interface IRibbonUI
    {
        void Invalidate();

        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }

        string Tag { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface CustomXMLPrefixMappings : _IMsoDispObj
    {
        string LookupPrefix(string NamespaceURI);
    }

    public interface CustomXMLNode : _IMsoDispObj
    {
        string BaseName { get; }

        string Text { get; set; }
    }

    public interface CustomXMLPart : _IMsoDispObj
    {
        string Id { get; }

        string XML { get; }

        string NamespaceURI { get; }

        CustomXMLPrefixMappings NamespaceManager { get; }

        CustomXMLNode SelectSingleNode(string XPath);
    }

    public interface CustomXMLParts : _IMsoDispObj
    {
        CustomXMLPart Add(string XML = "", object SchemaCollection = null);
    }

    /// <summary>
    /// In-memory custom XML part over an XmlDocument: nodes are found by XPath with the part's
    /// prefixes.
    /// </summary>
    public class CustomXMLPartClass : CustomXMLPart, CustomXMLPrefixMappings
    {
        private readonly XmlDocument myDocument = new XmlDocument();
        private readonly XmlNamespaceManager myNamespaces;

        public CustomXMLPartClass(string id, string xml)
        {
            Id = id;
            myDocument.LoadXml(xml);
            myNamespaces = new XmlNamespaceManager(myDocument.NameTable);
            NamespaceURI = myDocument.DocumentElement.NamespaceURI;
            // Only the root element's namespace is mapped, under its own prefix or ns0, so
            // LookupPrefix gives null for any other namespace in the part, unlike Office, which
            // gives every namespace of a part a prefix.
            myNamespaces.AddNamespace(myDocument.DocumentElement.Prefix.Length > 0 ? myDocument.DocumentElement.Prefix : "ns0", NamespaceURI);
        }

        public string Id { get; }

        public string XML => myDocument.OuterXml;

        public string NamespaceURI { get; }

        public CustomXMLPrefixMappings NamespaceManager => this;

        public string LookupPrefix(string NamespaceURI) => myNamespaces.LookupPrefix(NamespaceURI);

        public CustomXMLNode SelectSingleNode(string XPath)
        {
            XmlNode node = myDocument.SelectSingleNode(XPath, myNamespaces);
            return node == null ? null : new Node(node);
        }

        private class Node : CustomXMLNode
        {
            private readonly XmlNode myNode;

            public Node(XmlNode node)
            {
                myNode = node;
            }

            public string BaseName => myNode.LocalName;

            public string Text
            {
                get => myNode.InnerText;
                set => myNode.InnerText = value;
            }
        }
    }
}
