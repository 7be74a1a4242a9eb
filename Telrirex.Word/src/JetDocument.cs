/*
 * Wraps a Word interop Document so callers can replace content controls with pasted content and
 * manage the document's COM lifetime. PasteContentControlData finds controls by title, unlocks and
 * deletes each one, then pastes at the position just before where it began, either as a trimmed
 * RTF value or as auto-fitted tables. PasteContentControlChart finds controls whose tag starts
 * with a prefix and pastes over either an inline shape inside the control or a floating shape
 * whose alternative text is derived from the control's tag, carrying over the old shape's
 * position, size and wrapping. Both paths work through the Word selection, so each paste step
 * selects, pastes and then collapses the selection with Unselect. Intermediate COM objects are
 * released in finally blocks, and the wrapped Document itself is released once by Dispose, Close
 * or the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using Microsoft.Office.Interop.Word;
using Array = System.Array;
using Style = Microsoft.Office.Interop.Word.Style;

namespace Telrirex.Word
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class JetDocument : IDisposable
    {
        /// <summary>
        /// Takes ownership of the interop document, because this wrapper's Dispose releases it as a
        /// COM object; a null document is rejected at once.
        /// </summary>
        public JetDocument(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }
        
        public string Name => Document.Name;
        
        /// <summary>
        /// Builds a new wrapper over Document.Shapes on every read, so each caller owns what it
        /// gets and disposes it, as GetDocumentShape does with using.
        /// </summary>
        public JetShapeCollection ShapeCollection => new(Document.Shapes);

        private Document Document { get; }
        
        /// <summary>
        /// Replaces every control whose title matches controlName with pasted content and throws on
        /// a null, empty or whitespace name. A failure on one control is logged and the loop moves
        /// on, so one bad control does not stop the rest.
        /// </summary>
        public void PasteContentControlData(string controlName, bool isArray)
        {
            if (string.IsNullOrWhiteSpace(controlName))
            {
                throw new ArgumentNullException(nameof(controlName));
            }
            
            JetLogger.Instance.Log(() => $"{controlName}: Is array - '{isArray}'");
            
            foreach (JetContentControl contentControl in GetContentControlsByTitle(controlName))
            {
                JetLogger.Instance.Log(() => $"Using {controlName}");
                
                using (contentControl)
                {
                    using (JetRange contentControlRange = contentControl.Range)
                    {
                        try
                        {
                            JetLogger.Instance.Log(() => $"Unlocking content control {controlName}");
                            
                            // Both locks are cleared first, since Word will not delete a control
                            // that has LockControl set or change content that has LockContent set.
                            contentControl.LockContent = false;
                            contentControl.LockControl = false;
                            
                            // Read before Delete so the position is still known once the control
                            // is gone. The minus one steps back from the control's first content
                            // position; for example, a range starting at 120 gives 119, the point
                            // where the paste goes in.
                            long contentControlStart = contentControlRange.Start - 1;
                            
                            JetLogger.Instance.Log(() => $"Deleting {controlName}");
                            
                            contentControl.Delete();
                            
                            // isArray picks the paste style: a single value goes in as RTF and is
                            // trimmed, while an array is pasted with original formatting and its
                            // tables are auto-fitted.
                            if (!isArray)
                            {
                                PasteContentControlValue(contentControlStart);
                            }
                            else
                            {
                                PasteContentControlArray(contentControlStart);
                            }
                        }
                        catch (Exception exception)
                        {
                            JetLogger.Instance.Log(exception);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Replaces the shape in each control whose tag begins with controlTagStart. With
        /// initialAttempt true, the first failure is rethrown to the caller; otherwise it is
        /// logged, that control is deleted and the loop continues with the next one.
        /// </summary>
        public void PasteContentControlChart(string controlTagStart, bool initialAttempt = false)
        {
            if (string.IsNullOrWhiteSpace(controlTagStart))
            {
                throw new ArgumentNullException(nameof(controlTagStart));
            }
            
            JetLogger.Instance.Log(() => $"'{controlTagStart}'");
            
            foreach (JetContentControl contentControl in SearchContentControlsByTag(controlTagStart))
            {
                using (contentControl)
                {
                    try
                    {
                        // The floating shape for this control is the one whose alternative text
                        // equals the tag with JetTag swapped for JetPicture; for example, the tag
                        // JetTag_Sales gives JetPicture_Sales.
                        string uniquePictureTag = contentControl.Tag.Replace("JetTag", "JetPicture");
                        
                        JetLogger.Instance.Log(() => $"Unique tag: '{uniquePictureTag}'");
                        JetLogger.Instance.Log(() => $"Unlocking content control {controlTagStart}");
                        
                        contentControl.LockContent = false;
                        contentControl.LockControl = false;
                        
                        using (JetRange contentControlRange = contentControl.Range)
                        using (JetInlineShapeCollection inlineShapeCollection = contentControlRange.InlineShapeCollection)
                        {
                            // An inline shape inside the control is used when one is present;
                            // otherwise the document-wide search for the tagged floating shape
                            // runs.
                            if (inlineShapeCollection.Count > 0)
                            {
                                UpdateInlineShape(inlineShapeCollection, contentControlRange);
                            }
                            else
                            {
                                UpdateDocumentShape(uniquePictureTag, contentControlRange);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        if (initialAttempt)
                        {
                            throw;
                        }
                        
                        JetLogger.Instance.Log(exception);
                        
                        contentControl.Delete();
                        continue;
                    }
                        
                    // Reached only on success. Delete(false) removes the control wrapper, while
                    // Word keeps its contents, so the pasted chart stays in place.
                    contentControl.Delete(false);
                }
            }
        }
        
        /// <summary>
        /// Inserts a content control of the given type at the current selection, first deleting any
        /// selected text so the control takes its place. Only the ContentControls collection is
        /// released here; the returned wrapper belongs to the caller.
        /// </summary>
        public JetContentControl AddContentControl(WdContentControlType type = WdContentControlType.wdContentControlRichText)
        {
            JetLogger.Instance.Log();

            ContentControls? contentControls = null;
                
            try
            {
                // if there is a selection, delete it
                using (JetSelection selection = GetSelection())
                {
                    // A collapsed selection, where End equals Start, has nothing to delete, so
                    // only a non-empty one is removed.
                    if (selection != null && selection.End > selection.Start)
                    {
                        // always remove the selection
                        selection.Delete();
                    }
                }
                    
                // Get the ContentControls collection from the document
                contentControls = Document.ContentControls;

                // Add a new content control
                return new JetContentControl(contentControls.Add(type));
            }
            finally
            {
                // The finally runs after the return value has been built, so the collection is
                // released whether Add succeeded or threw.
                if (contentControls != null)
                {
                    Marshal.ReleaseComObject(contentControls);
                }
            }
        }
        
        /// <summary>
        /// Attaches the XML to the document as a custom XML part.
        /// </summary>
        public Microsoft.Office.Core.CustomXMLPart AddXmlPart(string xml) => Document.CustomXMLParts.Add(xml);

        /// <summary>
        /// Wraps the Word range between two character positions. Start must be zero or more and end
        /// must not come before start. An equal pair gives an empty insertion point, which is how
        /// the paste helpers use it. Positions past the end of the document are left for Word to
        /// reject.
        /// </summary>
        public JetRange GetRange(long startPosition, long endPosition)
        {
            if (startPosition < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startPosition));
            }
            
            if (endPosition >= startPosition)
            {
                return new JetRange(Document.Range(startPosition, endPosition));
            }
            
            throw new ArgumentOutOfRangeException(nameof(endPosition));
        }
        
        /// <summary>
        /// Returns Word's current selection in a wrapper, or null when Word reports none. The
        /// Application reference is released in finally, while the Selection passes to the wrapper,
        /// which the caller disposes.
        /// </summary>
        public JetSelection? GetSelection()
        {
            JetLogger.Instance.Log();

            Application? application = null;
            
            try
            {
                application = Document.Application;
                    
                Selection? selection = application.Selection;
                
                return selection != null ? new JetSelection(selection) : null;
            }
            finally
            {
                if (application != null)
                {
                    Marshal.ReleaseComObject(application);
                }
            }
        }
        
        /// <summary>
        /// Closes the document in Word, either saving or discarding changes, and then releases the
        /// COM reference through Dispose.
        /// </summary>
        public void Close(bool save)
        {
            WdSaveOptions saveOptions = save ? WdSaveOptions.wdSaveChanges : WdSaveOptions.wdDoNotSaveChanges;
            
            Document.Close(saveOptions);
            
            Dispose();
        }
        
        /// <summary>
        /// Walks the document's shapes and returns the first one whose alternative text equals
        /// uniqueTag, left undisposed for the caller to own. Each shape that does not match is
        /// disposed as the loop passes it, and null is returned when none matches.
        /// </summary>
        private JetShape? GetDocumentShape(string uniqueTag)
        {
            JetLogger.Instance.Log(() => $"'{uniqueTag}'");
            
            using var shapeCollection = ShapeCollection;

            foreach (JetShape shape in shapeCollection)
            {
                if (shape.AlternativeText == uniqueTag)
                {
                    return shape;
                }
                shape.Dispose();
            }
            
            return null;
        }
        
        /// <summary>
        /// Replaces the first inline shape in the control's range; index 1 is Word's first item.
        /// The shape is converted to a floating shape so its top, left, width, height and wrapping
        /// can be read. The new content is then pasted with original formatting, the old shape is
        /// deleted, and the pasted object receives the recorded geometry.
        /// </summary>
        private void UpdateInlineShape(JetInlineShapeCollection inlineShapeCollection, JetRange contentControlRange)
        {
            JetLogger.Instance.Log();
            
            using (JetInlineShape shape = inlineShapeCollection[1])
            {
                using (JetShape jetShape = shape.ConvertToShape())
                {
                    JetLogger.Instance.Log(() => "Selecting inline shape");
                    jetShape.Select();
                    
                    double top = jetShape.Top;
                    double left = jetShape.Left;
                    double width = jetShape.Width;
                    double height = jetShape.Height;
                    // Front wrapping is not carried over: when the old shape wraps in front of
                    // text, the replacement is set to inline, while any other wrap type is copied
                    // as is.
                    WrapType wrapType = WrapType.WrapInline;
                    
                    using (JetWrapFormat wrapFormat = jetShape.WrapFormat)
                    {
                        if (wrapFormat.Type != WrapType.WrapFront)
                        {
                            wrapType = wrapFormat.Type;
                        }
                    }
                    
                    contentControlRange.PasteAndFormatOriginal();
                    
                    // The geometry has already been copied into locals, so deleting the old shape
                    // here does not lose what UpdatePastedObject needs.
                    jetShape.Delete();
                    
                    UpdatePastedObject(contentControlRange, top, left, width, height, wrapType);
                    
                    Unselect();
                }
            }
        }
        
        /// <summary>
        /// Follows the same flow as UpdateInlineShape, but for a floating shape found by tag
        /// anywhere in the document. If no shape carries the tag, nothing is pasted and the caller
        /// still deletes the control.
        /// </summary>
        private void UpdateDocumentShape(string shapeTag, JetRange contentControlRange)
        {
            JetLogger.Instance.Log(() => $"Shape: {shapeTag}");
            
            using (JetShape? shape = GetDocumentShape(shapeTag))
            {
                if (shape != null)
                {
                    shape.Select();
                    
                    double top = shape.Top;
                    double left = shape.Left;
                    double width = shape.Width;
                    double height = shape.Height;
                    WrapType wrapType = WrapType.WrapInline;
                    
                    using (JetWrapFormat wrapFormat = shape.WrapFormat)
                    {
                        if (wrapFormat.Type != WrapType.WrapFront)
                        {
                            wrapType = wrapFormat.Type;
                        }
                    }
                
                    contentControlRange.PasteAndFormatOriginal();
                    
                    shape.Delete();
                
                    UpdatePastedObject(contentControlRange, top, left, width, height, wrapType);
                
                    Unselect();
                }
            }
        }
        
        /// <summary>
        /// Takes the first inline shape now in the range, which is the object just pasted, and
        /// converts it to a floating shape. It then applies the saved top, left, width, height and
        /// wrap type, so the new object takes the old one's place and size.
        /// </summary>
        private void UpdatePastedObject(JetRange contentControlRange, double top, double left, double width, double height, WrapType wrapType)
        {
            JetLogger.Instance.Log();
            
            using (JetInlineShapeCollection inlineShapeCollection = contentControlRange.InlineShapeCollection)
            {
                using (JetShape shape = inlineShapeCollection[1].ConvertToShape())
                {
                    using (JetWrapFormat wrapFormat = shape.WrapFormat)
                    {
                        shape.Top = top;
                        shape.Left = left;
                        shape.Width = width;
                        shape.Height = height;
                        wrapFormat.Type = wrapType;
                    }
                }
            }
        }
        
        /// <summary>
        /// Collects the controls whose tag starts with tagStart, using StartsWith's case-sensitive,
        /// current-culture comparison. Controls that do not match are released at once, and
        /// matching ones are wrapped for the caller. On any error, the controls found so far are
        /// returned after logging, so a failure yields a partial or empty list instead of an
        /// exception.
        /// </summary>
        private List<JetContentControl> SearchContentControlsByTag(string tagStart)
        {
            if (string.IsNullOrEmpty(tagStart))
            {
                throw new ArgumentNullException(nameof(tagStart));
            }
            
            List<JetContentControl> jetContentControls = new();
            
            ContentControls? wordContentControls = null;
            
            try
            {
                JetLogger.Instance.Log(() => $"Finding content control named: '{tagStart}'...");
                
                wordContentControls = Document.ContentControls;
                
                foreach (ContentControl contentControl in wordContentControls)
                {
                    if (contentControl.Tag.StartsWith(tagStart))
                    {
                        jetContentControls.Add(new JetContentControl(contentControl));
                    }
                    else
                    {
                        Marshal.ReleaseComObject(contentControl);
                    }
                }

                JetLogger.Instance.Log(() => $"Found: {jetContentControls.Count}");
                
                return jetContentControls;
            }
            catch (Exception exception)
            {
                JetLogger.Instance.Log(exception);
                return jetContentControls;
            }
            finally
            {
                if (wordContentControls != null)
                {
                    Marshal.ReleaseComObject(wordContentControls);
                }
            }
        }
        
        /// <summary>
        /// Uses Word's own title lookup and wraps every control it returns. As with the tag search,
        /// errors are logged and whatever was gathered so far is returned.
        /// </summary>
        private List<JetContentControl> GetContentControlsByTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException(nameof(title));
            }
            
            List<JetContentControl> jetContentControls = new();
            
            ContentControls? wordContentControls = null;
            
            try
            {
                JetLogger.Instance.Log(() => $"Finding content control named: '{title}'...");
                    
                wordContentControls = Document.SelectContentControlsByTitle(title);
                    
                jetContentControls.AddRange(
                    from ContentControl c in wordContentControls 
                    select new JetContentControl(c));

                JetLogger.Instance.Log(() => $"Found: {jetContentControls.Count}");
                    
                return jetContentControls;
            }
            catch (Exception exception)
            {
                JetLogger.Instance.Log(exception);
                return jetContentControls;
            }
            finally
            {
                if (wordContentControls != null)
                {
                    Marshal.ReleaseComObject(wordContentControls);
                }
            }
        }
        
        /// <summary>
        /// Selects an empty range at the given position, pastes RTF there, and then trims the span
        /// from that position to where the selection ends after the paste. For example, with a
        /// start of 119 and a selection that ends at 180 after pasting, the range 119 to 180 is
        /// trimmed.
        /// </summary>
        private void PasteContentControlValue(long contentControlStart)
        {
            JetLogger.Instance.Log(() => $"Getting range from start position: '{contentControlStart}'");
            using (JetRange range = GetRange(contentControlStart, contentControlStart))
            {
                JetLogger.Instance.Log(() => "Selecting range.");
                range.Select();
                
                // The null-forgiving operator relies on Word having a selection right after
                // range.Select().
                using (JetSelection selection = GetSelection()!)
                {
                    selection.PasteSpecialRtf();
                    
                    using (JetRange updateRange = GetRange(contentControlStart, selection.Start))
                    {
                        updateRange.TrimValue();
                    }
                }

                // Runs after the selection wrapper has been disposed, so Unselect fetches a fresh
                // Selection reference of its own.
                Unselect();
            }
        }
        
        /// <summary>
        /// Works like the value path, but pastes with original formatting and then auto-fits every
        /// table in the inserted span.
        /// </summary>
        private void PasteContentControlArray(long contentControlStart)
        {
            JetLogger.Instance.Log(() => $"Getting range from start position: '{contentControlStart}'");
            using (JetRange range = GetRange(contentControlStart, contentControlStart))
            {
                JetLogger.Instance.Log(() => "Selecting range.");
                range.Select();
                        
                using (JetSelection selection = GetSelection()!)
                {
                    selection.PasteAndFormatOriginal();
                    // After the paste, the selection is an insertion point just past the data, so
                    // collapsing it leaves Start in the same place for the range below.
                    Unselect();
                    
                    // From the original position of the content control, get the new range up to the end of the inserted data.
                    using (JetRange fitTableRange = GetRange(contentControlStart, selection.Start))
                    {
                        fitTableRange.AutoFitTables();
                    }
                }
            }
        }
        
        /// <summary>
        /// Collapses Word's current selection to an insertion point at its start, the default
        /// direction of Collapse, then releases both the Application and Selection references it
        /// fetched.
        /// </summary>
        private void Unselect()
        {
            JetLogger.Instance.Log();

            Application? application = null;
            Selection? selection = null;

            try
            {
                // Unselect data from the document.
                application = Document.Application;
                selection = application.Selection;
                selection.Collapse();
            }
            finally
            {
                if (selection != null)
                {
                    Marshal.ReleaseComObject(selection);
                }
                
                if (application != null)
                {
                    Marshal.ReleaseComObject(application);
                }
            }
        }
        
        #region IDisposable
        /// <summary>
        /// Guards Dispose(bool) so the document's COM reference is released at most once, whether
        /// through Dispose, Close or the finalizer.
        /// </summary>
        private bool Disposed { get; set; }
        
        // ReSharper disable once VirtualMemberNeverOverridden.Global
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (Document != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(Document);
                    }
                    catch
                    {
                        // Do nothing.
                    }
                }
                
                Disposed = true;
            }
        }
        
        /// <summary>
        /// Close calls this as well, so a later Dispose after Close finds Disposed already set and
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        
        /// <summary>
        /// Releases the COM reference if the wrapper was never disposed; any exception thrown by
        /// the release is caught and ignored in Dispose(bool).
        /// </summary>
        ~JetDocument()
        {
            Dispose(false);
        }
        #endregion
    }
}
