// Stand-in for Excel's Workbook, Sheets and Names objects (part of the Excel interop stand-in): an
// in-memory workbook with its sheets and defined names. Saving marks the workbook saved and takes the
// new name; nothing is written to disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    internal class WorkbookClass : Workbook, Sheets
    {
        private int myNextSheet = 1;
        private string myPassword;

        public WorkbookClass(ApplicationClass application, string name)
        {
            App = application;
            BookName = name;
            NameList = new List<NameClass>();
            SheetList = new List<WorksheetClass>();
            SheetList.Add(new WorksheetClass(this, NextSheetName()));
            ActiveSheet = SheetList[0];
        }

        public ApplicationClass App { get; }
        public List<WorksheetClass> SheetList { get; }
        public List<NameClass> NameList { get; }
        public string BookName { get; set; }
        public string FilePath { get; set; }

        public Application Application => App;
        public object Parent => App;
        public string Name => BookName;
        public string FullName => FilePath ?? BookName;
        public string Path => FilePath == null ? string.Empty : System.IO.Path.GetDirectoryName(FilePath);
        public Sheets Worksheets => this;
        public Sheets Sheets => this;
        public Names Names => new NamesClass(this, null);
        public object ActiveSheet { get; set; }
        public object CustomDocumentProperties { get; } = new PropertiesClass();
        public bool Saved { get; set; } = true;
        public bool ProtectStructure { get; private set; }
        public XlFileFormat FileFormat { get; private set; } = XlFileFormat.xlOpenXMLWorkbook;

        internal string NextSheetName()
        {
            string name;
            do
            {
                name = "Sheet" + myNextSheet++;
            }
            while (SheetList.Any(s => string.Equals(s.SheetName, name, StringComparison.OrdinalIgnoreCase)));
            return name;
        }

        public void Activate()
        {
            App.ActiveBook = this;
            App.Raise(ApplicationClass.WorkbookActivateId, this);
        }

        /// <summary>
        /// SaveChanges, Filename and RouteWorkbook are ignored here, so closing never saves the
        /// book; in Excel, SaveChanges true saves it before closing.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            object[] args = { this, false };
            if (App.Raise(ApplicationClass.WorkbookBeforeCloseId, args) || (bool)args[1])
            {
                return;
            }
            var books = ((WorkbooksClass)App.Workbooks).List;
            books.Remove(this);
            if (App.ActiveBook == this)
            {
                App.ActiveBook = null;
                books.LastOrDefault()?.Activate();
            }
        }

        public void Save()
        {
            object[] args = { this, false, false };
            App.Raise(ApplicationClass.WorkbookBeforeSaveId, args);
            if (!(bool)args[2])
            {
                Saved = true;
            }
        }

        public void SaveAs(object Filename, object FileFormat = null)
        {
            FilePath = Convert.ToString(Filename);
            BookName = System.IO.Path.GetFileName(FilePath);
            if (FileFormat is XlFileFormat format)
            {
                this.FileFormat = format;
            }
            Save();
        }

        /// <summary>
        /// Does nothing in this stub, while Excel writes a copy of the workbook to Filename and
        /// leaves the open workbook's name and path unchanged.
        /// </summary>
        public void SaveCopyAs(object Filename)
        {
        }

        /// <summary>
        /// Structure is ignored and structure protection is always turned on here; in Excel it is
        /// turned on only when Structure is true, and it defaults to false.
        /// </summary>
        public void Protect(object Password = null, object Structure = null)
        {
            myPassword = Password as string;
            ProtectStructure = true;
        }

        public void Unprotect(object Password = null)
        {
            if (myPassword != null && !Equals(myPassword, Password))
            {
                throw A1.Error("The password you supplied is not correct.");
            }
            ProtectStructure = false;
        }

        public object LinkSources(object Type = null) => null;

        /// <summary>
        /// Does nothing in this stub, while Excel replaces the formulas that use the linked source
        /// with their values.
        /// </summary>
        public void BreakLink(string Name, int Type = 1)
        {
        }

        public List<ConnectionClass> ConnectionList { get; } = new List<ConnectionClass>();

        public Connections Connections => new ConnectionsClass(this);

        public PivotCaches PivotCaches() => new PivotCachesClass(this);

        #region Sheets

        public int Count => SheetList.Count;

        public object this[object Index] => GetSheet(Index) ?? throw A1.Error("Subscript out of range");

        internal WorksheetClass GetSheet(object index)
        {
            if (index is string name)
            {
                return SheetList.FirstOrDefault(s => string.Equals(s.SheetName, name, StringComparison.OrdinalIgnoreCase));
            }
            int i = Convert.ToInt32(index);
            return i >= 1 && i <= SheetList.Count ? SheetList[i - 1] : null;
        }

        /// <summary>
        /// Adds a sheet before Before, after After, or else before the active sheet, and makes it
        /// active.
        /// </summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so each call adds exactly one worksheet; Excel adds
            // Count sheets.
            var sheet = new WorksheetClass(this, NextSheetName());
            InsertSheet(sheet, Before as WorksheetClass, After as WorksheetClass);
            sheet.Activate();
            return sheet;
        }

        internal void InsertSheet(WorksheetClass sheet, WorksheetClass before, WorksheetClass after)
        {
            int index = before != null ? SheetList.IndexOf(before)
                : after != null ? SheetList.IndexOf(after) + 1
                : Math.Max(0, SheetList.IndexOf(ActiveSheet as WorksheetClass));
            SheetList.Insert(index, sheet);
            Saved = false;
        }

        IEnumerator IEnumerable.GetEnumerator() => SheetList.ToList().GetEnumerator();

        #endregion
    }

    /// <summary>
    /// A defined name. A sheet-level name shows as Sheet!name; RefersTo keeps its leading "=".
    /// </summary>
    internal class NameClass : Name
    {
        public NameClass(WorkbookClass book, WorksheetClass scope, string localName, string refersTo)
        {
            Book = book;
            Scope = scope;
            LocalName = localName;
            RefersTo = refersTo;
        }

        public WorkbookClass Book { get; }
        public WorksheetClass Scope { get; set; }
        public string LocalName { get; set; }

        public string Name
        {
            get => Scope == null ? LocalName : A1.QuoteSheet(Scope.SheetName) + "!" + LocalName;
            set => LocalName = A1.SplitSheet(value, out _);
        }

        public string RefersTo { get; set; }

        public Range RefersToRange
        {
            get
            {
                string address = A1.SplitSheet(RefersTo.TrimStart('='), out string sheetName);
                WorksheetClass sheet = sheetName == null ? Scope ?? Book.ActiveSheet as WorksheetClass : Book.GetSheet(sheetName);
                if (sheet == null || !A1.TryParse(address.Replace("$", string.Empty), out List<Area> areas))
                {
                    throw A1.Error();
                }
                return new RangeClass(sheet, areas);
            }
        }

        public bool Visible { get; set; } = true;
        public XlXLMMacroType MacroType => XlXLMMacroType.xlNotXLM;
        public object Parent => (object)Scope ?? Book;

        public void Delete()
        {
            Book.NameList.Remove(this);
        }
    }

    /// <summary>
    /// Workbook.Names lists every name; Worksheet.Names only the names of that sheet.
    /// </summary>
    internal class NamesClass : Names
    {
        private readonly WorkbookClass myBook;
        private readonly WorksheetClass myScope;

        public NamesClass(WorkbookClass book, WorksheetClass scope)
        {
            myBook = book;
            myScope = scope;
        }

        private List<NameClass> List => myBook.NameList.Where(n => myScope == null || n.Scope == myScope).ToList();

        public int Count => List.Count;

        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            if (Index is string name)
            {
                return List.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)
                    || (myScope != null && string.Equals(n.LocalName, name, StringComparison.OrdinalIgnoreCase))) ?? throw A1.Error();
            }
            int i = Convert.ToInt32(Index);
            return i >= 1 && i <= Count ? List[i - 1] : throw A1.Error();
        }

        /// <summary>
        /// "Sheet!name" or a sheet's Names makes a sheet-level name. A name that exists in the same
        /// scope gets the new reference.
        /// </summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            string localName = A1.SplitSheet(Convert.ToString(Name), out string sheetName);
            WorksheetClass scope = sheetName != null ? myBook.GetSheet(sheetName) ?? throw A1.Error() : myScope;
            string refersTo = Convert.ToString(RefersTo ?? RefersToLocal);
            if (string.IsNullOrEmpty(localName) || localName.Any(c => char.IsWhiteSpace(c)) || string.IsNullOrEmpty(refersTo))
            {
                throw A1.Error("The syntax of this name isn't correct.");
            }
            if (!refersTo.StartsWith("="))
            {
                refersTo = "=" + refersTo;
            }
            NameClass name = myBook.NameList.FirstOrDefault(n => n.Scope == scope && string.Equals(n.LocalName, localName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                name = new NameClass(myBook, scope, localName, refersTo);
                myBook.NameList.Add(name);
            }
            name.RefersTo = refersTo;
            name.Visible = !(Visible is bool visible) || visible;
            return name;
        }

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }
}
