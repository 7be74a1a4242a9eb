// Stand-in for Word's content controls (with their XML mapping), pictures, floating shapes and tables
// (part of the Word interop stand-in), kept in the in-memory document's units.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    internal class ContentControlClass : ContentControl, XMLMapping
    {
        internal ContentControlClass(DocumentClass document, WdContentControlType type)
        {
            Document = document;
            Type = type;
            Open = new Unit('[', this);
            Close = new Unit(']', this);
        }

        internal DocumentClass Document { get; }
        internal Unit Open { get; }
        internal Unit Close { get; }
        internal int Position => Document.IndexOf(Open);
        internal string PlaceholderText { get; private set; }
        internal WdContentControlType Type { get; }

        public string Tag { get; set; }
        public string Title { get; set; }
        public bool LockContents { get; set; }
        public bool LockContentControl { get; set; }

        /// <summary>
        /// The content between the control's marks.
        /// </summary>
        public Range Range => Document.NewRange(Document.IndexOf(Open) + 1, Document.IndexOf(Close));

        public XMLMapping XMLMapping => this;

        /// <summary>
        /// As in Word, a control bound to a node shows its value: a text control the node's text, a
        /// picture control the picture the node holds (base64); a repeating section keeps its content.
        /// False when the XPath selects nothing.
        /// </summary>
        public bool SetMapping(string XPath, string PrefixMapping = "", Microsoft.Office.Core.CustomXMLPart Source = null)
        {
            // With no Source this stub returns false; Word instead tries the XPath against the
            // document's custom XML parts and maps to the first one where it selects a node.
            Microsoft.Office.Core.CustomXMLNode node = Source?.SelectSingleNode(XPath);
            if (node == null)
            {
                return false;
            }

            // The node's text is copied in once, and later changes to the node or to the control
            // are not carried across, whereas Word keeps a mapped control and its node in step
            // both ways.
            if (Type != WdContentControlType.wdContentControlRepeatingSection)
            {
                Document.Replace(Document.IndexOf(Open) + 1, Document.IndexOf(Close), Type == WdContentControlType.wdContentControlPicture
                    ? new[] { new InlineShapeClass(Document, Image.FromStream(new MemoryStream(Convert.FromBase64String(node.Text)))).Unit }
                    : DocumentClass.Characters(node.Text));
            }

            return true;
        }

        public void Delete(bool DeleteContents = false)
        {
            if (!Document.Controls.Contains(this))
            {
                throw new COMException("The object has been deleted.");
            }

            if (LockContentControl)
            {
                throw new COMException("This content control cannot be deleted.");
            }

            if (DeleteContents)
            {
                Document.Replace(Document.IndexOf(Open) + 1, Document.IndexOf(Close), new Unit[0]);
            }

            Document.Replace(Document.IndexOf(Close), Document.IndexOf(Close) + 1, new Unit[0]);
            Document.Replace(Document.IndexOf(Open), Document.IndexOf(Open) + 1, new Unit[0]);
        }

        public void SetPlaceholderText(object BuildingBlock = null, object Range = null, object Text = null)
        {
            // This stub only stores the text and ignores BuildingBlock and Range; Word also shows
            // the placeholder text inside the control while it is empty.
            PlaceholderText = Text as string;
        }
    }

    internal class ContentControlsClass : ContentControls
    {
        private readonly DocumentClass myDocument;
        private readonly List<ContentControlClass> myControls;

        internal ContentControlsClass(DocumentClass document, List<ContentControlClass> controls)
        {
            myDocument = document;
            myControls = controls;
        }

        public int Count => myControls.Count;

        public IEnumerator GetEnumerator() => myControls.GetEnumerator();

        /// <summary>
        /// An empty control at the start of the given range, or of the selection when none is given.
        /// </summary>
        public ContentControl Add(WdContentControlType Type = WdContentControlType.wdContentControlRichText, object Range = null)
        {
            var control = new ContentControlClass(myDocument, Type);
            // The control is inserted empty at the range's start, and the range's content stays
            // outside it; Word instead wraps the given range's content in the new control.
            int at = (Range as RangeClass)?.Start ?? myDocument.Selection.Start;
            myDocument.Replace(at, at, new[] { control.Open, control.Close });
            myDocument.Controls.Add(control);
            return control;
        }
    }

    internal class InlineShapeClass : InlineShape
    {
        internal InlineShapeClass(DocumentClass document, Image picture)
        {
            Document = document;
            Picture = picture;
            Unit = new Unit('\u0001', this);
            // Word sizes a picture in points from its pixels and resolution (96 dpi when it has none).
            Width = picture.Width * 72f / (picture.HorizontalResolution > 0 ? picture.HorizontalResolution : 96f);
            Height = picture.Height * 72f / (picture.VerticalResolution > 0 ? picture.VerticalResolution : 96f);
        }

        internal DocumentClass Document { get; }
        internal Unit Unit { get; }
        internal Image Picture { get; }

        public float Width { get; set; }
        public float Height { get; set; }
        public string AlternativeText { get; set; }

        /// <summary>
        /// Takes the picture out of the text into a floating shape anchored where it was, wrapped in
        /// front of the text.
        /// </summary>
        public Shape ConvertToShape()
        {
            int at = Document.IndexOf(Unit);
            Document.Replace(at, at + 1, new Unit[0]);
            var shape = new ShapeClass(this, Document.NewRange(at, at));
            Document.Floating.Add(shape);
            return shape;
        }

        public void Delete()
        {
            int at = Document.IndexOf(Unit);
            Document.Replace(at, at + 1, new Unit[0]);
        }
    }

    internal class InlineShapesClass : InlineShapes
    {
        private readonly RangeClass myRange;

        internal InlineShapesClass(RangeClass range)
        {
            myRange = range;
        }

        private List<InlineShapeClass> Items => myRange.Document.UnitsOf(myRange.Start, myRange.End).Select(u => u.Owner).OfType<InlineShapeClass>().ToList();

        public int Count => Items.Count;

        public InlineShape this[int Index] => Index >= 1 && Index <= Items.Count
            ? Items[Index - 1]
            : throw new COMException("The requested member of the collection does not exist.");

        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        /// <summary>
        /// Inserts the picture file at the start of the given range, or of this collection's range.
        /// </summary>
        public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
        {
            Image picture;
            using (Stream file = File.OpenRead(FileName))
            using (Image read = Image.FromStream(file))
            {
                picture = new Bitmap(read);
            }

            var shape = new InlineShapeClass(myRange.Document, picture);
            // LinkToFile and SaveWithDocument are ignored, and a range that is not collapsed is
            // not replaced: the picture goes in before its content, whereas Word replaces such a
            // range with the picture.
            int at = (Range as RangeClass)?.Start ?? myRange.Start;
            myRange.Document.Replace(at, at, new[] { shape.Unit });
            return shape;
        }
    }

    internal class ShapeClass : Shape, WrapFormat
    {
        private readonly InlineShapeClass myInline;
        private WdWrapType myType = WdWrapType.wdWrapFront;

        internal ShapeClass(InlineShapeClass inline, RangeClass anchor)
        {
            myInline = inline;
            Anchor = anchor;
            Width = inline.Width;
            Height = inline.Height;
            AlternativeText = inline.AlternativeText;
        }

        internal RangeClass Anchor { get; }

        public float Width { get; set; }
        public float Height { get; set; }
        public float Top { get; set; }
        public float Left { get; set; }
        public string AlternativeText { get; set; }
        public WrapFormat WrapFormat => this;

        /// <summary>
        /// Inline wrapping puts the picture back into the text at its anchor, with this shape's size.
        /// </summary>
        public WdWrapType Type
        {
            get => myType;
            set
            {
                if (value == WdWrapType.wdWrapInline && Anchor.Document.Floating.Remove(this))
                {
                    myInline.Width = Width;
                    myInline.Height = Height;
                    myInline.AlternativeText = AlternativeText;
                    Anchor.Document.Replace(Anchor.Start, Anchor.Start, new[] { myInline.Unit });
                }

                myType = value;
            }
        }

        public void Select(object Replace = null) => Anchor.Select();

        public void Delete() => Anchor.Document.Floating.Remove(this);
    }

    internal class ShapesClass : Shapes
    {
        private readonly List<ShapeClass> myShapes;

        internal ShapesClass(List<ShapeClass> shapes)
        {
            myShapes = shapes;
        }

        public int Count => myShapes.Count;

        public IEnumerator GetEnumerator() => myShapes.GetEnumerator();
    }

    /// <summary>
    /// A table built from a block of cell values: each cell's text ends with an end-of-cell mark and
    /// each row with an end-of-row mark, as in Word.
    /// </summary>
    internal class TableClass : Table, Columns, Rows
    {
        private readonly DocumentClass myDocument;
        private readonly Unit[,] myCellEnds;
        private readonly Unit[] myRowEnds;
        private readonly List<ColumnClass> myColumns;

        internal TableClass(DocumentClass document, Array cells)
        {
            myDocument = document;
            int rows = cells.GetLength(0);
            int columns = cells.GetLength(1);
            myCellEnds = new Unit[rows, columns];
            myRowEnds = new Unit[rows];
            myColumns = Enumerable.Range(0, columns).Select(c => new ColumnClass()).ToList();
            Units = new List<Unit>();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    object value = cells.GetValue(r + cells.GetLowerBound(0), c + cells.GetLowerBound(1));
                    Units.AddRange(DocumentClass.Characters(Convert.ToString(value, CultureInfo.CurrentCulture)));
                    Units.Add(myCellEnds[r, c] = new Unit('\a', this));
                }

                Units.Add(myRowEnds[r] = new Unit('\a', this));
            }

            document.TableList.Add(this);
        }

        internal List<Unit> Units { get; }
        internal Unit First => Units[0];
        internal int Start => myDocument.IndexOf(First);
        internal int End => myDocument.IndexOf(myRowEnds[myRowEnds.Length - 1]) + 1;

        public Range Range => myDocument.NewRange(Start, End);
        public bool AllowAutoFit { get; set; }
        public Columns Columns => this;
        public Rows Rows => this;
        int Columns.Count => myColumns.Count;
        int Rows.Count => myRowEnds.Length;

        public IEnumerator GetEnumerator() => myColumns.GetEnumerator();

        /// <summary>
        /// Row and column count from 1; the cell's range ends with its end-of-cell mark.
        /// </summary>
        public Cell Cell(int Row, int Column)
        {
            if (Row < 1 || Row > myRowEnds.Length || Column < 1 || Column > myColumns.Count)
            {
                throw new COMException("The requested member of the collection does not exist.");
            }

            Unit before = Column > 1 ? myCellEnds[Row - 1, Column - 2] : Row > 1 ? myRowEnds[Row - 2] : null;
            int start = before == null ? Start : myDocument.IndexOf(before) + 1;
            return new CellClass(myDocument.NewRange(start, myDocument.IndexOf(myCellEnds[Row - 1, Column - 1]) + 1));
        }
    }

    internal class TablesClass : Tables
    {
        private readonly List<TableClass> myTables;

        internal TablesClass(List<TableClass> tables)
        {
            myTables = tables;
        }

        public int Count => myTables.Count;

        public Table this[int Index] => Index >= 1 && Index <= myTables.Count
            ? myTables[Index - 1]
            : throw new COMException("The requested member of the collection does not exist.");

        public IEnumerator GetEnumerator() => myTables.GetEnumerator();
    }

    internal class ColumnClass : Column
    {
        public WdPreferredWidthType PreferredWidthType { get; set; } = WdPreferredWidthType.wdPreferredWidthPoints;
        public float PreferredWidth { get; set; } = 72f;
    }

    internal class CellClass : Cell
    {
        internal CellClass(Range range)
        {
            Range = range;
        }

        public Range Range { get; }
    }
}
