// Stand-in for a Word document (part of the Word interop stand-in). The text is a list of units, one
// per character position as in Word: characters, the opening and closing marks of content controls,
// inline pictures and the end marks of table cells and rows. Ranges move with edits made before them.
// Custom XML parts are kept with the document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    internal sealed class Unit
    {
        public Unit(char character, object owner = null)
        {
            Character = character;
            Owner = owner;
        }

        public char Character { get; }

        /// <summary>
        /// The content control, inline picture or table the unit belongs to; null for plain text.
        /// </summary>
        public object Owner { get; }

        public string Text => Owner is TableClass ? "\r\a" : Owner is ContentControlClass ? string.Empty : Character.ToString();
    }

    public class DocumentClass : Document, Microsoft.Office.Core.CustomXMLParts
    {
        private readonly List<Unit> myStory = new List<Unit> { new Unit('\r') };
        private readonly List<RangeClass> myRanges = new List<RangeClass>();

        internal DocumentClass(ApplicationClass application, string name)
        {
            App = application;
            Name = name;
            Selection = new SelectionClass(NewRange(0, 0));
        }

        internal ApplicationClass App { get; }
        internal SelectionClass Selection { get; }
        internal List<ContentControlClass> Controls { get; } = new List<ContentControlClass>();
        internal List<ShapeClass> Floating { get; } = new List<ShapeClass>();
        internal List<TableClass> TableList { get; } = new List<TableClass>();

        public string Name { get; }
        public Application Application => App;
        public Shapes Shapes => new ShapesClass(Floating.ToList());
        public InlineShapes InlineShapes => Range().InlineShapes;
        public Tables Tables => Range().Tables;
        public ContentControls ContentControls => new ContentControlsClass(this, Controls.OrderBy(c => c.Position).ToList());
        public Microsoft.Office.Core.CustomXMLParts CustomXMLParts => this;
        internal List<Microsoft.Office.Core.CustomXMLPart> XmlParts { get; } = new List<Microsoft.Office.Core.CustomXMLPart>();

        Microsoft.Office.Core.CustomXMLPart Microsoft.Office.Core.CustomXMLParts.Add(string XML, object SchemaCollection)
        {
            var part = new Microsoft.Office.Core.CustomXMLPartClass("{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}", XML);
            XmlParts.Add(part);
            return part;
        }

        public Range Range(object Start = null, object End = null)
        {
            return NewRange(Position(Start, 0), Position(End, myStory.Count));
        }

        public ContentControls SelectContentControlsByTitle(string Title)
        {
            return new ContentControlsClass(this, Controls.Where(c => c.Title == Title).OrderBy(c => c.Position).ToList());
        }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            App.Remove(this);
        }

        internal RangeClass NewRange(int start, int end)
        {
            if (start < 0 || end < start || end > myStory.Count)
            {
                throw new COMException("Value out of range");
            }

            var range = new RangeClass(this, start, end);
            myRanges.Add(range);
            return range;
        }

        internal int IndexOf(Unit unit) => myStory.IndexOf(unit);

        internal string TextOf(int start, int end) => string.Concat(myStory.Skip(start).Take(end - start).Select(u => u.Text));

        internal IEnumerable<Unit> UnitsOf(int start, int end) => myStory.Skip(start).Take(end - start).ToList();

        internal void Select(int start, int end)
        {
            Selection.Range.Start = start;
            Selection.Range.End = end;
            App.Activate(this);
        }

        /// <summary>
        /// Replaces the units from start to end and returns the position after the new ones. Ranges
        /// after the edit move with it; content controls, pictures and tables whose units went are
        /// gone.
        /// </summary>
        internal int Replace(int start, int end, IList<Unit> units)
        {
            myStory.RemoveRange(start, end - start);
            myStory.InsertRange(start, units);
            foreach (RangeClass range in myRanges)
            {
                range.Start = Moved(range.Start, start, end, units.Count);
                range.End = Moved(range.End, start, end, units.Count);
            }

            Controls.RemoveAll(c => IndexOf(c.Open) < 0 || IndexOf(c.Close) < 0);
            TableList.RemoveAll(t => IndexOf(t.First) < 0);
            return start + units.Count;
        }

        /// <summary>
        /// The clipboard's content as units: cell values give a table (a single value pasted as RTF
        /// gives its text), a picture gives an inline picture.
        /// </summary>
        internal IList<Unit> ClipboardUnits(bool asRtf)
        {
            switch (ApplicationClass.Clipboard)
            {
                case null:
                    throw new COMException("This method or property is not available because the Clipboard is empty or not valid.");
                case Image picture:
                    return new[] { new InlineShapeClass(this, picture).Unit };
                case Array cells when cells.Rank == 2 && !(asRtf && cells.Length == 1):
                    return new TableClass(this, cells).Units;
                case Array cell when cell.Rank == 2:
                    return Characters(Convert.ToString(cell.Cast<object>().First(), CultureInfo.CurrentCulture));
                default:
                    return Characters(Convert.ToString(ApplicationClass.Clipboard, CultureInfo.CurrentCulture));
            }
        }

        internal static IList<Unit> Characters(string text) => (text ?? string.Empty).Select(c => new Unit(c)).ToList();

        private static int Moved(int position, int start, int end, int count)
        {
            if (position < start || (position == start && start == end))
            {
                return position;
            }

            return position < end ? start : position - (end - start) + count;
        }

        private static int Position(object value, int omitted)
        {
            return value == null || value is Missing ? omitted : Convert.ToInt32(value);
        }
    }

    internal class RangeClass : Range
    {
        internal RangeClass(DocumentClass document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
        }

        internal DocumentClass Document { get; }

        public int Start { get; internal set; }

        public int End { get; internal set; }

        public string Text
        {
            get => Document.TextOf(Start, End);
            set => End = Document.Replace(Start, End, DocumentClass.Characters(value));
        }

        public InlineShapes InlineShapes => new InlineShapesClass(this);

        /// <summary>
        /// The tables the range overlaps, or the one holding an insertion point.
        /// </summary>
        public Tables Tables => new TablesClass(Document.TableList.Where(t => t.Start < Math.Max(End, Start + 1) && t.End > Start).OrderBy(t => t.Start).ToList());

        public void Select() => Document.Select(Start, End);

        public void PasteAndFormat(WdRecoveryType Type) => Paste(false);

        public int Delete(object Unit = null, object Count = null)
        {
            int count = End - Start;
            End = Document.Replace(Start, End, new Unit[0]);
            return count;
        }

        /// <summary>
        /// The range then holds what was pasted.
        /// </summary>
        internal void Paste(bool asRtf) => End = Document.Replace(Start, End, Document.ClipboardUnits(asRtf));
    }

    internal class SelectionClass : Selection
    {
        internal SelectionClass(RangeClass range)
        {
            Range = range;
        }

        internal RangeClass Range { get; }

        public int Start => Range.Start;

        public int End => Range.End;

        /// <summary>
        /// As in Word, the selection ends up as an insertion point after the pasted content.
        /// </summary>
        public void PasteAndFormat(WdRecoveryType Type)
        {
            Range.Paste(false);
            Collapse(0);
        }

        public void PasteSpecial(object IconIndex = null, object Link = null, object Placement = null, object DisplayAsIcon = null,
            object DataType = null, object IconFileName = null, object IconLabel = null)
        {
            Range.Paste(DataType is WdPasteDataType type && type == WdPasteDataType.wdPasteRTF);
            Collapse(0);
        }

        public int Delete(object Unit = null, object Count = null) => Range.Delete();

        /// <summary>
        /// Direction 0 (wdCollapseEnd) collapses to the end; otherwise to the start.
        /// </summary>
        public void Collapse(object Direction = null)
        {
            if (Direction is int direction && direction == 0)
            {
                Range.Start = Range.End;
            }
            else
            {
                Range.End = Range.Start;
            }
        }
    }
}
