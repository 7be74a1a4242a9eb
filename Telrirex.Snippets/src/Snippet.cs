/*
 * Captures a block of worksheet cells as a portable model and replays it at another position in a
 * workbook. Create trims the source range to the used area and turns each formula or formatted
 * cell into a LayoutElementInfo at a zero-based offset. Range references in its formula become
 * numbered "{n}" placeholders whose ids point into ReferenceCache, and named ranges inside the
 * block become NamedLocations. LoadXml and WriteXml move the elements, cache, named locations and
 * description to and from schema-checked XML. To drop a snippet, GetDropString and GetDropSize
 * give its extent, SetDropRange must run before UpdateLocations, and UpdateLocations prepares the
 * options sheet and then shifts every stored location to absolute workbook positions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Telrirex.Excel;
using Telrirex.Excel.Shared;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Models;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Snippets.Resources;

namespace Telrirex.Snippets
{
    internal partial class Snippet
    {
        /// <summary>
        /// The root element name and namespace are shared by WriteXml, LoadXml and
        /// ValidateXmlElement, so what is written is what is read and validated.
        /// </summary>
        private const string XmlVersion = "1.0";
        private const string XmlEncoding = "utf-8";
        private const string XmlStandAlone = "no";
        private const string XmlNamespaceAttribute = "xmlns";
        private const string XmlNamespace = Global.TelrirexSnippetsNamespaceUri;
        private const string XmlStartElement = "snippet";
        private const string XmlLayoutElementCollectionElement = "layoutElements";
        private const string XmlDescriptionElement = "description";
        /// <summary>
        /// Text that GetDropString puts at the start of the drop string, ahead of the tab and
        /// line-break padding.
        /// </summary>
        private const string DropFormula = "=NP(\"DropSnippet\")";

        /// <summary>
        /// Initializes a new instance of the <see cref="Snippet"/> class.
        /// </summary>
        public Snippet()
        {
            // OptionsGridIndex starts at -1, so until it is set, UpdatedNamedLocations treats
            // every named location as part of the main snippet block rather than the options
            // sheet.
            LayoutElements = new LayoutElementCollection();
            ReferenceCache = new ReferenceCache();
            NamedLocations = new NamedLocationCollection();
            Description = string.Empty;
            UnsupportedFormattingInSnippet = false;
            OptionsGridIndex = -1;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the reference cache.
        /// </summary>
        /// <value>
        /// The reference cache.
        /// </value>
        public ReferenceCache ReferenceCache { get; private set; }

        /// <summary>
        /// Gets the layout elements.
        /// </summary>
        /// <value>
        /// The layout elements.
        /// </value>
        public LayoutElementCollection LayoutElements { get; private set; }

        /// <summary>
        /// Gets the named locations.
        /// </summary>
        /// <value>
        /// The named locations.
        /// </value>
        public NamedLocationCollection NamedLocations { get; private set; }

        /// <summary>
        /// Gets the drop range.
        /// </summary>
        /// <value>
        /// The drop range.
        /// </value>
        public TelrirexRange DropRange { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [unsupported formatting in snippet].
        /// </summary>
        /// <value>
        /// <c>true</c> if [unsupported formatting in snippet]; otherwise, <c>false</c>.
        /// </value>
        public bool UnsupportedFormattingInSnippet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [lock worksheet].
        /// </summary>
        /// <value>
        /// <c>true</c> if [lock worksheet]; otherwise, <c>false</c>.
        /// </value>
        public bool LockWorksheet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [fit columns].
        /// </summary>
        /// <value>
        /// <c>true</c> if [fit columns]; otherwise, <c>false</c>.
        /// </value>
        public bool FitColumns { get; set; }

        /// <summary>
        /// Gets or sets the index of the options grid.
        /// </summary>
        /// <value>
        /// The index of the options grid.
        /// </value>
        public int OptionsGridIndex { get; set; }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>
        /// The options.
        /// </value>
        public Collection<OptionSnippet> Options
        {
            // The collection is created on first read, so Options never returns null; Clone and
            // Equals read it and so create it.
            get { return myOptions ?? (myOptions = new Collection<OptionSnippet>()); }
        }

        /// <summary>
        /// Creates the specified snippet using the specified range and name.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="namedRanges">The named ranges.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static Snippet Create(TelrirexRange range, ITelrirexNamedRangeCollection namedRanges, string name)
        {
            // A null range gives a null snippet rather than an exception, so callers must check
            // the result.
            if (range == null)
            {
                return null;
            }

            Snippet snippet = new Snippet {Name = name};
            // Trimming to the used range keeps empty trailing rows and columns out of the scan, so
            // they add no elements and do not widen the drop size.
            range = GetUsedRange(range);

            // Row and column are 1-based indexes into the trimmed range; CreateLayoutElement turns
            // them into zero-based offsets, so the cell at row 2, column 3 becomes Location(0, 2,
            // 1).
            for (int row = 1; row <= range.Rows.Count; row++)
            {
                for (int column = 1; column <= range.Columns.Count; column++)
                {
                    ITelrirexRange cell = range[row, column, false];
                    // Cells with no formula and only default formatting are skipped, so a sparse
                    // block gives few elements.
                    if (snippet.ShouldCreateLayoutElement(cell))
                    {
                        snippet.LayoutElements.Add(snippet.CreateLayoutElement(range, cell, namedRanges, row, column));
                    }
                }
            }

            // A named range is kept only when it is on the same sheet (grid index 0) and both of
            // its corners fall inside the trimmed range. Its location is stored relative to the
            // range's top-left cell, together with its address mode.
            foreach (ITelrirexNamedRange range2 in namedRanges)
            {
                if (range2.Range == null)
                {
                    continue;
                }

                // For example, if the range starts at row 5, column 2 and the name covers the
                // single cell at row 6, column 3, the stored start is (1, 1).
                Location location = snippet.GetLocation(range2.Range, range.Parent.Name, range.Row, range.Column);
                if (location.GridIndex == 0 && snippet.RangeContainsLocation(range, location))
                {
                    NamedLocation namedLocation = new NamedLocation
                                                      {
                                                          Name = range2.Name,
                                                          Location = location,
                                                          AddressMode = range2.AddressMode
                                                      };
                    snippet.NamedLocations.Add(namedLocation);
                }
            }

            return snippet;
        }

        /// <summary>
        /// Creates the specified XML reader.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <c>null</c>.</exception>
        public static Snippet LoadXml(XmlReader reader, string name)
        {
            // Unlike Create, a missing reader is an error rather than a null result.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            Snippet snippet = new Snippet {Name = name};

            // The XML is parsed and validated against the embedded schema before any content is
            // read, so malformed or invalid input fails as a BelroTiaException before the snippet
            // is filled.
            XElement element = LoadRootElement(reader);
            ValidateXmlElement(element);

            XName layoutElementsName = XName.Get(XmlLayoutElementCollectionElement, XmlNamespace);
            XElement layoutElements = element.Element(layoutElementsName);
            if (layoutElements != null)
            {
                // All layout elements are parsed into a list in document order before any of them
                // is added to the snippet.
                List<LayoutElementInfo> layoutElementInfos =
                    new List<LayoutElementInfo>(
                        from layoutElement in layoutElements.Elements()
                        select LayoutElementInfo.LoadXml(layoutElement));
                layoutElementInfos.ForEach(
                    layoutElement => snippet.LayoutElements.Add(layoutElement));
            }

            XName referenceCacheName = XName.Get("referenceCache", XmlNamespace);
            XElement referenceCacheElement = element.Element(referenceCacheName);
            // The reference cache element is handed over without a presence check here; named
            // locations and description below are optional and keep their constructor defaults
            // when absent.
            snippet.ReferenceCache = ReferenceCache.LoadXml(referenceCacheElement);

            XName namedLocationsName = XName.Get("namedLocations", XmlNamespace);
            XElement namedLocationsElement = element.Element(namedLocationsName);
            // With no namedLocations element the empty collection from the constructor stays in
            // place.
            if (namedLocationsElement != null)
            {
                snippet.NamedLocations = NamedLocationCollection.LoadXml(namedLocationsElement);
            }

            XName descriptionName = XName.Get(XmlDescriptionElement, XmlNamespace);
            XElement descriptionElement = element.Element(descriptionName);
            if (descriptionElement != null)
            {
                // With no description element, Description stays string.Empty from the
                // constructor.
                snippet.Description = descriptionElement.Value;
            }

            return snippet;
        }

        /// <summary>
        /// Keeps the range's first row and column and clips its last row and column to those of the
        /// worksheet's used range. For example, a range covering rows 1 to 100 and columns 1 to 26
        /// on a sheet used up to row 20, column 5 becomes rows 1 to 20, columns 1 to 5. A range
        /// already inside the used area is returned unchanged.
        /// </summary>
        private static TelrirexRange GetUsedRange(TelrirexRange range)
        {
            // The worksheet and used range are disposed when the block ends; the returned range is
            // a separate object built from their cells.
            using (ITelrirexWorksheet worksheet = range.Parent)
            using (ITelrirexRange usedRange = worksheet.UsedRange)
            {
                if (range.LastColumn > usedRange.LastColumn ||
                    range.LastRow > usedRange.LastRow)
                {
                    // Each bound takes the smaller of the range's and the used range's last index.
                    int lastColumn = range.LastColumn > usedRange.LastColumn
                                         ? usedRange.LastColumn
                                         : range.LastColumn;
                    int lastRow = range.LastRow > usedRange.LastRow
                                      ? usedRange.LastRow
                                      : range.LastRow;
                    range = (TelrirexRange) worksheet.GetReplicationRange(
                        worksheet.ReplicationCell(range.Row, range.Column),
                        worksheet.ReplicationCell(lastRow, lastColumn));
                }
            }
            return range;
        }

        /// <summary>
        /// Only XML parse errors and security errors are wrapped. The message names the reader's
        /// BaseURI and includes the original message, and the original exception is kept as the
        /// inner exception. Other exceptions pass through unchanged.
        /// </summary>
        private static XElement LoadRootElement(XmlReader reader)
        {
            try
            {
                return XElement.Load(reader);
            }
            catch (XmlException e)
            {
                Exception ex = new BelroTiaException(
                    string.Format(
                        StringResources.InvalidSnippetXmlMessage, reader.BaseURI, Environment.NewLine, e.Message), e);
                throw ex;
            }
            catch (System.Security.SecurityException e)
            {
                Exception ex = new BelroTiaException(
                    string.Format(
                        StringResources.InvalidSnippetFileMessage, reader.BaseURI, Environment.NewLine, e.Message), e);
                throw ex;
            }
        }

        private static void ValidateXmlElement(XElement element)
        {
            // The schema comes from embedded resource bytes. It is compiled once per call, and the
            // root is checked against its global "snippet" element declaration.
            using (MemoryStream schemaStream = new MemoryStream(SnippetResources.SnippetSchema))
            using (XmlReader schemaReader = XmlReader.Create(schemaStream))
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(XmlNamespace, schemaReader);
                schemaSet.Compile();

                XmlQualifiedName rootName = new XmlQualifiedName(XmlStartElement, XmlNamespace);
                // The handler throws for any reported problem, warnings included, so validation
                // stops at the first one and no partial result is used.
                element.Validate(schemaSet.GlobalElements[rootName], schemaSet, (sender, args) =>
                    {
                        throw new BelroTiaException(
                            string.Format(StringResources.InvalidSnippetXmlMessage, element.BaseUri, Environment.NewLine, args.Exception.Message), args.Exception);
                    });
            }
        }

        /// <summary>
        /// Updates the locations in this <see cref="Snippet"/>.
        /// </summary>
        public void UpdateLocations()
        {
            // The order matters. UpdateOptionsSheet runs first because it finds the option columns
            // and row and may drop options already present on the options sheet. Layout elements
            // are shifted before AddOptionElements inserts the option rows, which already carry
            // absolute positions and must not be shifted again. SetDropRange must have been
            // called, because DropRange is read here.
            int optionsGridIndex;
            int optionTitleColumn, optionValueColumn, optionLookupColumn, optionRow;
            bool optionsSheetAdded;
            UpdateOptionsSheet(out optionsGridIndex, out optionTitleColumn, out optionValueColumn, out optionLookupColumn, out optionRow, out optionsSheetAdded);

            // Location is zero-based while DropRange uses 1-based rows and columns, so a drop at
            // row 3, column 2 gives origin X = 1, Y = 2; the grid index is the drop sheet's
            // position in the workbook.
            Location location = new Location(GetGridIndex(), DropRange.Column - 1, DropRange.Row - 1);
            UpdateLayoutElements(location);
            // The same starting optionRow is given to the named-location update and to
            // AddOptionElements, so the value names and the option rows they describe line up one
            // per row.
            UpdatedNamedLocations(location, optionsGridIndex, optionRow, optionValueColumn);
            AddOptionElements(optionsGridIndex, optionTitleColumn, optionValueColumn, optionLookupColumn, optionRow, optionsSheetAdded);
            // Cached references are moved by the same origin as the layout elements, so the "{n}"
            // placeholders resolve to the shifted cells.
            ReferenceCache.UpdateLocations(location);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public Snippet Clone()
        {
            // Scalar settings are copied directly; the collections are rebuilt below so that later
            // changes to the clone do not reach this snippet's elements, named locations or
            // options.
            Snippet clone = new Snippet
                                {
                                    Name = Name, 
                                    DropRange = DropRange, 
                                    FitColumns = FitColumns, 
                                    LockWorksheet = LockWorksheet, 
                                    OptionsGridIndex = OptionsGridIndex,
                                    Description = Description,
                                    UnsupportedFormattingInSnippet = UnsupportedFormattingInSnippet,
                                };

            foreach (LayoutElementInfo layoutElement in LayoutElements)
            {
                // An element's reference ids index this snippet's cache. The referenced entries
                // are fetched and added to the clone's own cache, and the ids that Add returns
                // replace the old ones in the same order, so placeholder {k} still maps to the
                // k-th id.
                int[] oldReferenceIds = layoutElement.ReferenceIds.ToArray();
                List<int> referenceIds = ReferenceCache.GetLocationsAt(oldReferenceIds)
                    .Select(reference => clone.ReferenceCache.Add(reference))
                    .ToList();
                // Description and UnsupportedFormattingInSnippet are copied with the other
                // properties when the clone is created.
                LayoutElementInfo cloneElement = new LayoutElementInfo(layoutElement.Value, layoutElement.Location, referenceIds);
                // The format is copied into the new element's own Format object rather than
                // sharing the source's.
                cloneElement.Format.Copy(layoutElement.Format);
                clone.LayoutElements.Add(cloneElement);
            }

            foreach (NamedLocation namedLocation in NamedLocations)
            {
                // New NamedLocation objects are needed because UpdatedNamedLocations assigns
                // Location on each one; sharing them would move the original's locations too.
                NamedLocation cloneLocation = new NamedLocation
                                                  {
                                                      Name = namedLocation.Name, 
                                                      Location = namedLocation.Location, 
                                                      AddressMode = namedLocation.AddressMode
                                                  };
                clone.NamedLocations.Add(cloneLocation);
            }

            foreach (OptionSnippet option in Options)
            {
                // Options are cloned one by one because UpdateExistingOptions removes entries from
                // the Options collection during a drop.
                clone.Options.Add(option.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <c>null</c>.</exception>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Children are written as layoutElements, referenceCache, namedLocations and
            // description, the same elements LoadXml reads. Options, DropRange, LockWorksheet,
            // FitColumns and OptionsGridIndex are not written, so after a round trip through
            // LoadXml they have their constructor defaults.
            XDeclaration declaration = new XDeclaration(XmlVersion, XmlEncoding, XmlStandAlone);
            XName startElement = XName.Get(XmlStartElement, XmlNamespace);
            XElement root = new XElement(startElement,
                                         new XAttribute(XmlNamespaceAttribute, XmlNamespace),
                                         new XElement(XName.Get(XmlLayoutElementCollectionElement, XmlNamespace),
                                                      LayoutElements.Select(
                                                          layoutElement => layoutElement.ToElement())),
                                         ReferenceCache.ToElement(),
                                         NamedLocations.ToElement(),
                                         new XElement(XName.Get(XmlDescriptionElement, XmlNamespace), Description));
            XDocument document = new XDocument(declaration, root);
            document.WriteTo(writer);
        }

        /// <summary>
        /// Gets the size of the drop range.
        /// </summary>
        public Size GetDropSize()
        {
            // Tracks the largest zero-based column and row touched by any element's start or end
            // corner. For example, elements ending at most at X = 2 and Y = 4 give Size(3, 5);
            // with no elements the result is Size(1, 1).
            int maxWidth = 0;
            int maxHeight = 0;
            foreach (Location location in LayoutElements.Select(element => element.Location))
            {
                if (location.Start.X > maxWidth)
                {
                    maxWidth = location.Start.X;
                }
                if (location.Start.Y > maxHeight)
                {
                    maxHeight = location.Start.Y;
                }
                if (location.End.X > maxWidth)
                {
                    maxWidth = location.End.X;
                }
                if (location.End.Y > maxHeight)
                {
                    maxHeight = location.End.Y;
                }
            }
            return new Size(maxWidth + 1, maxHeight + 1);
        }

        /// <summary>
        /// Gets the drop string.
        /// </summary>
        /// <returns>The drop string.</returns>
        public string GetDropString()
        {
            Size size = GetDropSize();

            // Builds Height lines, each holding Width - 1 tab separators and ending in CRLF, with
            // the formula at the very start. For a Size(3, 2) the text is the formula, then
            // "\t\t\r\n\t\t\r\n", a tab-separated block three cells wide and two lines high.
            StringBuilder builder = new StringBuilder(DropFormula);
            for (int i = 0; i < size.Height; i++)
            {
                for (int j = 1; j < size.Width; j++)
                {
                    builder.Append("\t");
                }
                builder.Append("\r\n");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Sets the drop range.
        /// </summary>
        /// <param name="dropCell">The drop cell.</param>
        public void SetDropRange(TelrirexRange dropCell)
        {
            // The sheet is used only to build the range and is disposed when the block ends.
            using (ITelrirexWorksheet sheet = dropCell.Parent)
            {
                Size size = GetDropSize();
                // Offsetting by size minus one gives the bottom-right cell; a drop at B2 with
                // Size(3, 2) ends one row down and two columns right, at D3.
                TelrirexRange endRange = dropCell.Offset(size.Height - 1, size.Width - 1);
                DropRange = (TelrirexRange) sheet.GetReplicationRange(dropCell, endRange);
            }
        }

        private bool ShouldCreateLayoutElement(ITelrirexRange cell)
        {
            // Returns true at the first property that differs from the defaults checked here. Font
            // size and borders are not checked, so a cell whose only formatting is a border or
            // font size is not captured.
            if (!string.IsNullOrEmpty(cell.FormulaString))
            {
                return true;
            }
            if (cell.BackgroundColor != Color.White)
            {
                return true;
            }
            if (cell.FontColor != Color.Black)
            {
                return true;
            }
            if (cell.Bold)
            {
                return true;
            }
            if (cell.Italic)
            {
                return true;
            }
            if (cell.HorizontalAlignment != HorizontalAlignments.Left &&
                cell.HorizontalAlignment != HorizontalAlignments.General)
            {
                return true;
            }
            // A null IndentLevel is treated like zero.
            if (cell.IndentLevel != null)
            {
                if (cell.IndentLevel != 0)
                {
                    return true;
                }
            }
            if (!string.IsNullOrEmpty(cell.NumberFormat) &&
                cell.NumberFormat != "General")
            {
                return true;
            }
            return false;
        }

        private LayoutElementInfo CreateLayoutElement(TelrirexRange range, ITelrirexRange cell, ITelrirexNamedRangeCollection namedRanges, int row, int column)
        {
            // The formula is rewritten with placeholders before the element is built, and the
            // element's location is the cell's zero-based offset inside the captured range.
            string formula = cell.FormulaString;
            List<int> referenceIds;
            AddReferences(range, cell, namedRanges, ref formula, out referenceIds);

            LayoutElementInfo elementInfo = new LayoutElementInfo(formula, new Location(0, column - 1, row - 1), referenceIds);
            // If any formatting read fails with a RuntimeBinderException, the flag is raised and
            // the element is still returned with whatever formatting was copied before the
            // failure.
            try
            {
                elementInfo.Format.Bold = cell.Bold;
                elementInfo.Format.Italics = cell.Italic;
                elementInfo.Format.HorizontalAlignment = cell.HorizontalAlignment;
                elementInfo.Format.FontSize = cell.FontSize;
                // Colors, number format and indent are set only when they differ from the defaults
                // tested in ShouldCreateLayoutElement; otherwise Format keeps its own defaults.
                if (cell.BackgroundColor != Color.White)
                {
                    elementInfo.Format.BackgroundColor = cell.BackgroundColor;
                }
                if (cell.FontColor != Color.Black)
                {
                    elementInfo.Format.ForegroundColor = cell.FontColor;
                }
                if (!string.IsNullOrEmpty(cell.NumberFormat) &&
                    cell.NumberFormat != "General")
                {
                    elementInfo.Format.CustomNumberFormat = cell.NumberFormat;
                }
                if (cell.IndentLevel != null)
                {
                    if (cell.IndentLevel != 0)
                    {
                        elementInfo.Format.Indent = cell.IndentLevel.Value;
                    }
                }

                // Each border reported by the cell is added to the element's Format in the order
                // GetBorders returns them.
                foreach (BorderInfo border in cell.GetBorders())
                {
                    elementInfo.Format.Borders.Add(border);
                }
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                UnsupportedFormattingInSnippet = true;
            }

            return elementInfo;
        }

        private void AddReferences(TelrirexRange range, ITelrirexRange cell, ITelrirexNamedRangeCollection namedRanges, ref string formula, out List<int> referenceIds)
        {
            // Tokens are read from the unmodified cell formula while edits go to a copy, so token
            // positions refer to the original text. replacementOffset carries the total length
            // change from earlier replacements, and substitutionIndex counts the placeholders
            // written so far.
            FunctionTokenizer tokenizer = FunctionTokenizer.GetTokenizer(cell.FormulaString);
            referenceIds = new List<int>();
            StringBuilder formulaBuilder = new StringBuilder(formula);
            int substitutionIndex = 0;
            int replacementOffset = 0;
            // Only range-subtype tokens are considered; every other token is left as it is in the
            // formula.
            foreach (FunctionToken token in tokenizer)
            {
                if (token.Subtype == FunctionTokenSubtype.Range)
                {
                    AddReference(token, range, namedRanges, referenceIds, formulaBuilder, ref substitutionIndex, ref replacementOffset);
                }
            }
            formula = formulaBuilder.ToString();
        }

        private void AddReference(FunctionToken token, TelrirexRange range, ITelrirexNamedRangeCollection namedRanges, List<int> referenceIds, StringBuilder formulaBuilder, ref int substitutionIndex, ref int replacementOffset)
        {
            int referenceId;
            // Tokens matching a workbook name are stored as named references first. Otherwise the
            // token is tried as a cell address: an in-range address gets a placeholder, an
            // out-of-range or other-sheet address becomes a wildcard, and text that does not parse
            // as an address is stored as a named reference after all.
            if (namedRanges.Contains(token.Value, null))
            {
                AddNamedReference(token, formulaBuilder, substitutionIndex, ref replacementOffset, out referenceId);
                referenceIds.Add(referenceId);
                // substitutionIndex is advanced only when an id is added, so placeholder {k}
                // always matches referenceIds[k], and wildcard replacements leave no gaps.
                substitutionIndex++;
            }
            else
            {
                TryAddCellReferenceResult result = TryAddCellReference(range, token, formulaBuilder, substitutionIndex, ref replacementOffset, out referenceId);
                if (result == TryAddCellReferenceResult.CellReferenceAdded)
                {
                    referenceIds.Add(referenceId);
                    substitutionIndex++;
                }
                else if (result == TryAddCellReferenceResult.NoReferenceAdded)
                {
                    AddNamedReference(token, formulaBuilder, substitutionIndex, ref replacementOffset, out referenceId);
                    referenceIds.Add(referenceId);
                    substitutionIndex++;
                }
            }
        }

        private void AddNamedReference(FunctionToken token, StringBuilder formula, int substitutionIndex, ref int replacementOffset, out int referenceId)
        {
            ReplaceCellReferences(token, formula, substitutionIndex, ref replacementOffset);
            // The reference keeps the token's original text, while the formula gets a placeholder
            // in its place.
            referenceId = ReferenceCache.Add(new Reference(token.Value));
        }

        private TryAddCellReferenceResult TryAddCellReference(TelrirexRange range, FunctionToken token, StringBuilder formula, int substitutionIndex, ref int replacementOffset, out int referenceId)
        {
            AddressMode addressMode;
            Location location;
            // The parsed address is made relative to the range's top-left row and column; text
            // that does not parse yields NoReferenceAdded.
            if (!GetLocation(range.Parent.Name, token.Value, range.Row, range.Column, out addressMode,
                             out location))
            {
                referenceId = -1;
                return TryAddCellReferenceResult.NoReferenceAdded;
            }
            // A reference to another sheet, or one not fully inside the captured range, is
            // replaced by the string literal "*" (three characters with the quotes) and produces
            // no id.
            if (location.GridIndex == -1 || !RangeContainsLocation(range, location))
            {
                // token.Position is taken as the index just past the token's end, so subtracting
                // its length gives the start; the offset maps that start into the edited text.
                int startIndex = token.Position - token.Value.Length + replacementOffset;
                formula.Remove(startIndex, token.Value.Length);
                formula.Insert(startIndex, "\"*\"");
                // For example, replacing an eight-character token with the three characters of "*"
                // lowers the offset by 5 for the tokens that follow.
                replacementOffset += 3 - token.Value.Length;
                referenceId = -1;
                return TryAddCellReferenceResult.WildcardFilterAdded;
            }

            ReplaceCellReferences(token, formula, substitutionIndex, ref replacementOffset);
            referenceId = ReferenceCache.Add(new Reference(location, addressMode));
            return TryAddCellReferenceResult.CellReferenceAdded;
        }

        private void ReplaceCellReferences(FunctionToken token, StringBuilder formula, int substitutionIndex,
                                           ref int replacementOffset)
        {
            // For "=A1+B2", replacing A1 with "{0}" lengthens the text by one, so
            // replacementOffset becomes 1 and B2's start moves one place right before it becomes
            // "{1}".
            int startIndex = token.Position - token.Value.Length + replacementOffset;
            formula.Remove(startIndex, token.Value.Length);
            string substitution = "{" + substitutionIndex + "}";
            formula.Insert(startIndex, substitution);
            replacementOffset += substitution.Length - token.Value.Length;
        }

        private bool RangeContainsLocation(TelrirexRange range, Location location)
        {
            // Both corners must lie within zero-based column 0 to Columns.Count - 1 and row 0 to
            // Rows.Count - 1; with three columns, X = 3 fails because 4 > 3. The grid index is not
            // checked here; callers test it separately.
            if (location.Start.X < 0)
            {
                return false;
            }
            if (location.Start.Y < 0)
            {
                return false;
            }
            if (location.Start.X + 1 > range.Columns.Count)
            {
                return false;
            }
            if (location.Start.Y + 1 > range.Rows.Count)
            {
                return false;
            }
            if (location.End.X < 0)
            {
                return false;
            }
            if (location.End.Y < 0)
            {
                return false;
            }
            if (location.End.X + 1 > range.Columns.Count)
            {
                return false;
            }
            if (location.End.Y + 1 > range.Rows.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <param name="namedRange">Name of the range.</param>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <param name="originRow">The origin row.</param>
        /// <param name="originColumn">The origin column.</param>
        /// <returns></returns>
        private Location GetLocation(ITelrirexRange namedRange, string sheetName, int originRow, int originColumn)
        {
            using (ITelrirexWorksheet worksheet = namedRange.Parent)
            {
                // The start and end are the named range's first and last cells. Each is stored as
                // an offset from the origin row and column, so the location is relative to the
                // captured block.
                ITelrirexRange startCell = worksheet.ReplicationCell(namedRange.Row, namedRange.Column);
                ITelrirexRange endCell = worksheet.ReplicationCell(namedRange.LastRow, namedRange.LastColumn);

                // Grid index 0 marks the same sheet as the block and -1 marks any other sheet;
                // Create keeps only grid index 0.
                int gridIndex = (worksheet.Name == sheetName) ? 0 : -1;
                int startRow = startCell.Row - originRow;
                int startColumn = startCell.Column - originColumn;
                int endRow = endCell.Row - originRow;
                int endColumn = endCell.Column - originColumn;

                return new Location(gridIndex, startColumn, startRow, endColumn, endRow);
            }
        }

        private bool GetLocation(string sheetName, string reference, int originRow, int originColumn, out AddressMode addressMode, out Location location)
        {
            string referenceSheetName;
            Location excelLocation;
            // Returns false only when the text is not an address. A reference without a sheet name
            // counts as being on the current sheet, giving grid index 0.
            if (ExcelReference.ParseString(reference, out referenceSheetName, out excelLocation, out addressMode))
            {
                Point start = new Point(excelLocation.Start.X - originColumn, excelLocation.Start.Y - originRow);
                Point end = new Point(excelLocation.End.X - originColumn, excelLocation.End.Y - originRow);
                int gridIndex = string.IsNullOrEmpty(referenceSheetName) || sheetName == referenceSheetName ? 0 : -1;
                location = new Location(gridIndex, start, end);
                return true;
            }
            location = default(Location);
            return false;
        }

        private int GetGridIndex()
        {
            // The drop sheet and its workbook are disposed after their position is found.
            using (ITelrirexWorksheet sheet = DropRange.Parent)
            using (ITelrirexWorkbook workbook = sheet.Parent)
            {
                return GetGridIndex(sheet, workbook);
            }
        }

        private int GetGridIndex(ITelrirexWorksheet sheet, ITelrirexWorkbook workbook)
        {
            // Counts worksheets in enumeration order until one has an equivalent name; every
            // enumerated sheet is disposed, whether or not it matches. A sheet that is not found
            // throws rather than returning a default index.
            int index = 0;
            foreach (ITelrirexWorksheet workSheet in workbook.Worksheets)
            {
                if (workSheet.Name.IsEquivalentTo(sheet.Name))
                {
                    workSheet.Dispose();
                    return index;
                }
                workSheet.Dispose();
                index++;
            }
            throw new InvalidOperationException("The Range's sheet does not exist in its parent workbook.");
        }

        private void UpdateOptionsSheet(out int gridIndex, out int titleColumn, out int valueColumn,
                                              out int lookupColumn,
                                              out int optionRow, out bool optionsSheetAdded)
        {
            // All outputs start at zero. With no options the method returns at once,
            // AddOptionElements then inserts nothing, and no workbook objects are opened.
            gridIndex = titleColumn = valueColumn = lookupColumn = optionRow = 0;
            optionsSheetAdded = false;
            if (Options.Count <= 0)
            {
                return;
            }

            // The sheet, workbook, worksheet collection, names and options sheet are all disposed
            // when the block ends, in reverse order of creation.
            using (ITelrirexWorksheet sheet = DropRange.Parent)
            using (ITelrirexWorkbook workbook = sheet.Parent)
            using (ITelrirexWorksheetCollection workSheets = workbook.Worksheets)
            using (ITelrirexNamedRangeCollection names = workbook.Names)
            using (ITelrirexWorksheet optionsSheet = workbook.GetReportOptionsSheet())
            {
                // With no options sheet in the workbook a new one is built, and the flag tells
                // AddOptionElements to append the hide rows; otherwise the existing sheet is
                // extended.
                if (optionsSheet == null)
                {
                    optionsSheetAdded = true;
                    AddOptionsSheet(workSheets, out gridIndex, out titleColumn, out valueColumn, out lookupColumn,
                                    out optionRow);
                }
                else
                {
                    UpdateExistingOptions(out gridIndex, out titleColumn, out valueColumn, out lookupColumn,
                                          out optionRow, workbook, names, optionsSheet);
                }
            }
        }

        private void UpdateExistingOptions(out int gridIndex, out int titleColumn, out int valueColumn,
                                           out int lookupColumn,
                                           out int optionRow, ITelrirexWorkbook workbook, ITelrirexNamedRangeCollection names,
                                           ITelrirexWorksheet optionsSheet)
        {
            optionsSheet.AddTag("HideSheet");

            using (ReportOptionCollection options = optionsSheet.GetReportOptions())
            {
                // The report options give 1-based columns, which are turned into the zero-based
                // columns used by Location.
                titleColumn = options.TitleColumn - 1;
                valueColumn = options.ValueColumn - 1;
                lookupColumn = options.LookupColumn - 1;

                // A lookup column of -1 means none was reported. A column is added only when some
                // option has a lookup formula; otherwise it stays -1, and AddOptionElements never
                // uses it because it only places lookups for options that have a formula.
                if (lookupColumn == -1)
                {
                    if (Options.Any(o => !string.IsNullOrEmpty(o.LookupFormula)))
                    {
                        // add the extra column for lookups
                        lookupColumn = AddLookupColumn(valueColumn, optionsSheet);
                    } 
                }

                gridIndex = GetGridIndex(optionsSheet, workbook);

                // Each workbook name that points to a range on the options sheet and matches an
                // option's ValueName marks that option as already present. The option and its
                // named location are removed, so only new options get rows and named locations
                // later.
                foreach (ITelrirexNamedRange name in names)
                {
                    // Every name and its range and sheet are disposed after the check, including
                    // names skipped for having no range.
                    using (name)
                    {
                        if (name.Range == null)
                        {
                            continue;
                        }

                        using (ITelrirexRange range = name.Range)
                        using (ITelrirexWorksheet sheet = range.Parent)
                        {
                            OptionSnippet option = Options.FirstOrDefault(o => o.ValueName.IsEquivalentTo(name.Name));
                            if (option != null && sheet.Name.IsEquivalentTo(optionsSheet.Name))
                            {
                                // remove the option that's already there
                                NamedLocation namedLocation = NamedLocations.FirstOrDefault(n => n.Name == option.ValueName);
                                NamedLocations.Remove(namedLocation);
                                Options.Remove(option);
                            }
                        }
                    }
                }

                // Rows for the remaining options are inserted right below the last existing
                // option. For example, with the last option on row 10 and two new options, rows
                // "11:12" are inserted. As a zero-based row, optionRow then points at sheet row
                // optionRow + 1, the first inserted row.
                optionRow = options.Last().Row;
                if (Options.Count > 0)
                {
                    using (
                        ITelrirexRange replicationRange = optionsSheet.GetReplicationRange(string.Format("{0}:{1}",
                                                                                                    optionRow + 1,
                                                                                                    optionRow +
                                                                                                    Options.Count)))
                    {
                        replicationRange.InsertDown();
                    }
                }
            }
        }

        private int AddLookupColumn(int valueColumn, ITelrirexWorksheet optionsSheet)
        {
            // The lookup column sits directly right of the value column. Its zero-based index is
            // turned into a 1-based column letter, a whole column is inserted there, and the
            // header is written in row 1.
            int lookupColumn = valueColumn + 1;
            string columnLetter = ExcelReference.GetColumnLetter(lookupColumn + 1);
            using (ITelrirexRange columnRange = optionsSheet.GetReplicationRange(columnLetter + ":" + columnLetter))
            {
                columnRange.InsertRight();
            }
            using (ITelrirexRange header = optionsSheet.ReplicationCell(1, lookupColumn + 1))
            {
                header.Formula = TagResources.Lookup;
            }
            return lookupColumn;
        }

        private void UpdateLayoutElements(Location origin)
        {
            // Each element moves to the drop sheet's grid index and is offset by the origin; an
            // element at (1, 0) with origin (3, 4) ends at (4, 4). Locations are relative before
            // this runs and absolute after, so running it again would shift them a second time.
            foreach (LayoutElementInfo layoutElement in LayoutElements)
            {
                layoutElement.Location = new Location(origin.GridIndex,
                                                      layoutElement.Location.Start.X + origin.Start.X,
                                                      layoutElement.Location.Start.Y + origin.Start.Y);
            }
        }

        private void AddOptionElements(int optionsGridIndex, int titleColumn, int valueColumn, int lookupColumn, int optionRow, bool optionsSheetAdded)
        {
            // Option rows are inserted at the front of LayoutElements, in option order. Each
            // option gets the option tag in column 0, then its title, its value and, if present,
            // its lookup formula in their columns, one row per option starting at optionRow.
            int elementIndex = 0;
            foreach (OptionSnippet option in Options)
            {
                LayoutElements.Insert(elementIndex++,
                                      new LayoutElementInfo(TagResources.Option,
                                                            new Location(optionsGridIndex, 0, optionRow)));
                LayoutElements.Insert(elementIndex++,
                                      new LayoutElementInfo(option.Title,
                                                            new Location(optionsGridIndex, titleColumn, optionRow)));
                LayoutElements.Insert(elementIndex++,
                                      new LayoutElementInfo(option.Value,
                                                            new Location(optionsGridIndex, valueColumn, optionRow)));
                if (!string.IsNullOrEmpty(option.LookupFormula))
                {
                    LayoutElements.Insert(elementIndex++,
                                      new LayoutElementInfo(option.LookupFormula,
                                                            new Location(optionsGridIndex, lookupColumn, optionRow)));
                }
                optionRow++;
            }

            // For a newly added options sheet, the hide tag and a message are placed one blank row
            // below the options. Starting at row 1 with two options, the options use rows 1 and 2,
            // and the hide row is 4.
            if (optionsSheetAdded)
            {
                string hideMessage = string.Format(StringResources.OptionHideMessage, TagResources.Option);
                LayoutElements.Insert(elementIndex++,
                                      new LayoutElementInfo(TagResources.Hide,
                                                            new Location(optionsGridIndex, 0, optionRow + 1)));
                LayoutElements.Insert(elementIndex,
                                      new LayoutElementInfo(hideMessage,
                                                            new Location(optionsGridIndex, titleColumn, optionRow + 1)));
            }
        }

        private void UpdatedNamedLocations(Location origin, int optionsGridIndex, int optionRow, int valueColumn)
        {
            // Named locations are visited from top row down, so option value names get option rows
            // in the same top-to-bottom order.
            foreach (NamedLocation namedLocation in NamedLocations.OrderBy(n => n.Location.Start.Y))
            {
                int startColumn = namedLocation.Location.Start.X;
                int startRow = namedLocation.Location.Start.Y;
                int endColumn = namedLocation.Location.End.X;
                int endRow = namedLocation.Location.End.Y;
                int gridIndex = origin.GridIndex;

                // Outside the options grid, only the axes the address mode marks absolute are
                // shifted by the origin, and relative axes keep their stored offsets. A
                // ColumnAbsolute location at (1, 2) with origin (3, 4) becomes (4, 2).
                if (namedLocation.Location.GridIndex != OptionsGridIndex)
                {
                    if (namedLocation.AddressMode == AddressMode.Absolute || namedLocation.AddressMode == AddressMode.ColumnAbsolute)
                    {
                        startColumn += origin.Start.X;
                    }
                    if (namedLocation.AddressMode == AddressMode.Absolute || namedLocation.AddressMode == AddressMode.RowAbsolute)
                    {
                        startRow += origin.Start.Y;
                    }
                    if (namedLocation.AddressMode == AddressMode.Absolute || namedLocation.AddressMode == AddressMode.ColumnAbsolute)
                    {
                        endColumn += origin.Start.X;
                    }
                    if (namedLocation.AddressMode == AddressMode.Absolute || namedLocation.AddressMode == AddressMode.RowAbsolute)
                    {
                        endRow += origin.Start.Y;
                    }
                }
                else
                {
                    // A location on the options grid is moved to the value column of the next
                    // option row; endRow takes the current row and then optionRow advances for the
                    // next such name.
                    gridIndex = optionsGridIndex;
                    startColumn = valueColumn;
                    endColumn = valueColumn;
                    startRow = optionRow;
                    endRow = optionRow++;
                }

                namedLocation.Location = new Location(gridIndex, startColumn, startRow, endColumn, endRow);
            }
        }

        #region Nested type: TryAddCellReferenceResult

        /// <summary>
        /// Outcomes of TryAddCellReference: a placeholder and id were added, a "*" literal was
        /// written with no id, or the text was not an address.
        /// </summary>
        private enum TryAddCellReferenceResult
        {
            CellReferenceAdded,
            WildcardFilterAdded,
            NoReferenceAdded,
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Only objects of exactly the same runtime type can be equal, so a subclass instance
            // never equals a Snippet.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Snippet other = (Snippet) obj;
            // Layout elements and options are compared regardless of order: counts must match and
            // each item must be contained in the other collection.
            if (LayoutElements.Count != other.LayoutElements.Count)
            {
                return false;
            }
            if (LayoutElements.Any(o => !other.LayoutElements.Contains(o)))
            {
                return false;
            }
            // DropRange values are equal when both are null or when Equals says they match.
            if ((DropRange == null) ^ (other.DropRange == null))
            {
                return false;
            }
            if (DropRange != null && !DropRange.Equals(other.DropRange))
            {
                return false;
            }
            if (Name != other.Name)
            {
                return false;
            }
            if (!ReferenceCache.Equals(other.ReferenceCache))
            {
                return false;
            }
            if (Description != other.Description)
            {
                return false;
            }
            if (!NamedLocations.Equals(other.NamedLocations))
            {
                return false;
            }
            if (LockWorksheet != other.LockWorksheet)
            {
                return false;
            }
            if (FitColumns != other.FitColumns)
            {
                return false;
            }
            if (OptionsGridIndex != other.OptionsGridIndex)
            {
                return false;
            }
            if (Options.Count != other.Options.Count)
            {
                return false;
            }
            if (Options.Any(o => !other.Options.Contains(o)))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // XOR of member hash codes, with a null DropRange contributing 0.
            return 0 ^ LayoutElements.GetHashCode() ^ Name.GetHashCode() ^ ReferenceCache.GetHashCode() ^ Description.GetHashCode() ^ NamedLocations.GetHashCode() ^ (DropRange == null ? 0 : DropRange.GetHashCode()) ^ LockWorksheet.GetHashCode() ^ FitColumns.GetHashCode();
        }

        /// <summary>
        /// Backing field for Options; it stays null until the property is first read.
        /// </summary>
        private Collection<OptionSnippet> myOptions;
    }
}
