/*
 * Reads a worksheet's Excel 2010 conditional formats from its XML and wraps each
 * x14:conditionalFormatting node as a rule. The rule list is a snapshot taken in the constructor,
 * so nodes added to the XML afterwards are not seen. Formula rewriting and address edits change
 * the worksheet XML in place through each rule's Node. The collection and all its rules use one
 * namespace manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using OfficeOpenXml;

namespace PririNor.EPPlus
{
    /// <summary>
    /// The Excel 2010 conditional formats of a worksheet (extLst x14:conditionalFormatting), which
    /// EPPlus keeps only as XML.
    /// </summary>
    internal class X14ConditionalFormattingCollection
    {
        private const string X14Namespace = "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main";
        private const string ExcelMainNamespace = "http://schemas.microsoft.com/office/excel/2006/main";

        private readonly XmlNamespaceManager myNamespaceManager;

        public X14ConditionalFormattingCollection(ExcelWorksheet worksheet, XmlNamespaceManager namespaceManager)
        {
            if (worksheet == null)
                throw new ArgumentNullException(nameof(worksheet));

            // The manager is built on the worksheet document's own name table, so the prefixes
            // resolve against that document's names.
            myNamespaceManager = new XmlNamespaceManager(worksheet.WorksheetXml.NameTable);
            foreach (var prefix in new[] { "d" })
                myNamespaceManager.AddNamespace(prefix, namespaceManager?.LookupNamespace(prefix) ?? "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
            myNamespaceManager.AddNamespace("x14", X14Namespace);
            myNamespaceManager.AddNamespace("xm", ExcelMainNamespace);

            // Only conditionalFormatting elements inside an extLst ext wrapper are picked up.
            X14Rules = worksheet.WorksheetXml.SelectNodes("//d:extLst/d:ext/x14:conditionalFormattings/x14:conditionalFormatting", myNamespaceManager)
                .Cast<XmlNode>()
                .Select(node => new X14CondtionalFormattingRule(node, myNamespaceManager))
                .ToList();
        }

        public IReadOnlyList<X14CondtionalFormattingRule> X14Rules { get; }

        /// <summary>
        /// Rewrites every rule formula (xm:f) through the given function.
        /// </summary>
        public void TransformFormulaReferences(Func<string, string> transform)
        {
            foreach (X14CondtionalFormattingRule rule in X14Rules)
            {
                // ".//xm:f" finds formulas at any depth below the rule.
                foreach (XmlNode formula in rule.Node.SelectNodes(".//xm:f", myNamespaceManager))
                    formula.InnerText = transform(formula.InnerText);
            }
        }
    }

    /// <summary>
    /// One x14:conditionalFormatting element. Address is its target (xm:sqref), with the ranges
    /// separated by commas.
    /// </summary>
    internal class X14CondtionalFormattingRule
    {
        private readonly XmlNamespaceManager myNamespaceManager;

        public X14CondtionalFormattingRule(XmlNode node, XmlNamespaceManager namespaceManager)
        {
            Node = node;
            // This is the collection's shared manager, so the xm prefix resolves here.
            myNamespaceManager = namespaceManager;
        }

        public XmlNode Node { get; }

        public string Address
        {
            // The sqref separates ranges with spaces, so "A1:B2 D4" reads as "A1:B2,D4". A missing
            // sqref gives an empty string.
            get => Node.SelectSingleNode("xm:sqref", myNamespaceManager)?.InnerText.Trim().Replace(' ', ',') ?? string.Empty;
            set
            {
                XmlNode sqref = Node.SelectSingleNode("xm:sqref", myNamespaceManager);
                // Setting "A1:B2,D4" writes "A1:B2 D4". When the rule has no sqref, the value is
                // dropped.
                if (sqref != null)
                    sqref.InnerText = value.Replace(',', ' ');
            }
        }
    }
}
