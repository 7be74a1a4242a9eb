// Stand-in for the Word primary interop assembly (Microsoft.Office.Interop.Word), which these machines
// lack: the COM interfaces keep their interop names, with only the members the Word add-in calls.
// Optional VARIANT parameters stay object (Type.Missing or null means omitted). The in-memory classes
// under InMemory/ (ApplicationClass and the objects it hands out) implement them.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdContentControlType { wdContentControlRichText = 0, wdContentControlText = 1, wdContentControlPicture = 2, wdContentControlRepeatingSection = 9 }

    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }

    public enum WdRecoveryType { wdFormatOriginalFormatting = 16 }

    public enum WdPasteDataType { wdPasteRTF = 1 }

    public enum WdPreferredWidthType { wdPreferredWidthAuto = 1, wdPreferredWidthPercent = 2, wdPreferredWidthPoints = 3 }

    public enum WdWrapType { wdWrapSquare = 0, wdWrapTight = 1, wdWrapThrough = 2, wdWrapFront = 3, wdWrapTopBottom = 4, wdWrapBehind = 5, wdWrapInline = 7 }

    public delegate void ApplicationEvents4_DocumentChangeEventHandler();

    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
    }

    /// <summary>
    /// As in the interop assembly, <c>new Application()</c> starts Word: here an in-memory one.
    /// </summary>
    [ComImport, Guid("00020970-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : ApplicationEvents4_Event
    {
        Documents Documents { get; }
        Document ActiveDocument { get; }
        Selection Selection { get; }
        void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null);
    }

    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null);
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform);
    }

    public interface Document
    {
        string Name { get; }
        Application Application { get; }
        Shapes Shapes { get; }
        InlineShapes InlineShapes { get; }
        Tables Tables { get; }
        ContentControls ContentControls { get; }
        Microsoft.Office.Core.CustomXMLParts CustomXMLParts { get; }
        Range Range(object Start = null, object End = null);
        ContentControls SelectContentControlsByTitle(string Title);
        void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null);
    }

    public interface Range
    {
        /// <summary>
        /// In this stub, Start and End can only be read, while Word's Range lets callers set both.
        /// Only the in-memory classes move them, so code that sets them through this interface will
        /// not compile against it.
        /// </summary>
        int Start { get; }
        int End { get; }
        string Text { get; set; }
        InlineShapes InlineShapes { get; }
        Tables Tables { get; }
        void Select();
        void PasteAndFormat(WdRecoveryType Type);
        int Delete(object Unit = null, object Count = null);
    }

    public interface Selection
    {
        /// <summary>
        /// In this stub, Selection's Start and End can only be read, while in Word both can be set
        /// to move the selection.
        /// </summary>
        int Start { get; }
        int End { get; }
        void PasteAndFormat(WdRecoveryType Type);
        void PasteSpecial(object IconIndex = null, object Link = null, object Placement = null, object DisplayAsIcon = null,
            object DataType = null, object IconFileName = null, object IconLabel = null);
        int Delete(object Unit = null, object Count = null);
        void Collapse(object Direction = null);
    }

    public interface ContentControls : IEnumerable
    {
        int Count { get; }
        ContentControl Add(WdContentControlType Type = WdContentControlType.wdContentControlRichText, object Range = null);
    }

    public interface ContentControl
    {
        string Tag { get; set; }
        string Title { get; set; }
        Range Range { get; }
        bool LockContents { get; set; }
        bool LockContentControl { get; set; }
        XMLMapping XMLMapping { get; }
        void Delete(bool DeleteContents = false);
        void SetPlaceholderText(object BuildingBlock = null, object Range = null, object Text = null);
    }

    public interface XMLMapping
    {
        bool SetMapping(string XPath, string PrefixMapping = "", Microsoft.Office.Core.CustomXMLPart Source = null);
    }

    public interface InlineShapes : IEnumerable
    {
        int Count { get; }
        InlineShape this[int Index] { get; }
        InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null);
    }

    public interface InlineShape
    {
        float Width { get; set; }
        float Height { get; set; }
        string AlternativeText { get; set; }
        Shape ConvertToShape();
        void Delete();
    }

    public interface Shapes : IEnumerable
    {
        int Count { get; }
    }

    public interface Shape
    {
        float Width { get; set; }
        float Height { get; set; }
        float Top { get; set; }
        float Left { get; set; }
        string AlternativeText { get; set; }
        WrapFormat WrapFormat { get; }
        void Select(object Replace = null);
        void Delete();
    }

    public interface WrapFormat
    {
        WdWrapType Type { get; set; }
    }

    public interface Tables : IEnumerable
    {
        int Count { get; }
        Table this[int Index] { get; }
    }

    public interface Table
    {
        Range Range { get; }
        bool AllowAutoFit { get; set; }
        Columns Columns { get; }
        Rows Rows { get; }
        Cell Cell(int Row, int Column);
    }

    public interface Columns : IEnumerable
    {
        int Count { get; }
    }

    public interface Column
    {
        WdPreferredWidthType PreferredWidthType { get; set; }
        float PreferredWidth { get; set; }
    }

    public interface Rows
    {
        int Count { get; }
    }

    /// <summary>
    /// Named by the add-in's usings only.
    /// </summary>
    public interface Style
    {
    }

    public interface Cell
    {
        Range Range { get; }
    }
}
