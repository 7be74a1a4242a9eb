/*
 * Turns the workbook's embedded Word template into a standalone .docx and fills its content
 * controls with named ranges and charts copied through the clipboard, reporting progress through
 * bindable flags and a status string. Export resets the flags, creates a fresh cancellation source
 * and runs GenerateDocument on a worker thread. GenerateDocument validates the output path,
 * extracts the template from a temporary copy of the workbook, opens it in Word and pastes ranges,
 * then charts. CancelExport signals the shared source, which CheckCancellation polls between
 * steps. Cancellation, an existing file and any other failure each end with a different status,
 * and the finally block restores the active worksheet, screen updating and the workbook lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Word;

namespace Telrirex.WordExport.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class GeneratedWordDocumentViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the bindable properties below; each setter raises a change
        /// notification only when the value really changes, so repeated assignments stay silent.
        /// </summary>
        private bool myIsFileExistsError;
        private bool myIsUncaughtError;
        private bool myIsGeneratingDocument;
        private bool myIsOpenFileVisible;
        private string myStatus;

        public bool IsFileExistsError
        {
            get { return myIsFileExistsError; }
            private set
            {
                if (myIsFileExistsError != value)
                {
                    myIsFileExistsError = value;
                    OnPropertyChanged("IsFileExistsError");
                }
            }
        }

        public bool IsUncaughtError
        {
            get { return myIsUncaughtError; }
            set
            {
                if (myIsUncaughtError != value)
                {
                    myIsUncaughtError = value;
                    OnPropertyChanged("IsUncaughtError");
                }
            }
        }

        /// <summary>
        /// Derived with no backing field, so nothing raises its change on its own; callers raise
        /// IsCloseVisible by hand after changing the flags it reads. Example: while generating with
        /// no error it is false, after an existing-file error it stays false, and after an uncaught
        /// error it is true.
        /// </summary>
        public bool IsCloseVisible
        {
            get { return IsUncaughtError || (!IsGeneratingDocument && !IsFileExistsError); }
        }

        public bool IsOpenFileVisible
        {
            get { return myIsOpenFileVisible; }
            private set
            {
                if (myIsOpenFileVisible != value)
                {
                    myIsOpenFileVisible = value;
                    OnPropertyChanged("IsOpenFileVisible");
                }
            }
        }

        public bool IsGeneratingDocument
        {
            get { return myIsGeneratingDocument; }
            set
            {
                if (myIsGeneratingDocument != value)
                {
                    myIsGeneratingDocument = value;
                    OnPropertyChanged("IsGeneratingDocument");
                }
            }
        }

        public string Status
        {
            get { return myStatus; }
            set
            {
                if (myStatus != value)
                {
                    myStatus = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Exists only during an export: Export creates it and clears it in its finally block.
        /// CheckCancellation reads it from the worker thread, while CancelExport signals it from
        /// the caller's side.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }

        public GeneratedWordDocumentViewModel()
        {
            // All flags start false, so bindings read an initial value of true here.
            OnPropertyChanged("IsCloseVisible");
            IsOpenFileVisible = false;
        }

        /// <summary>
        /// overWrite is passed on to ValidateOutputPath; when it is false and the file exists, the
        /// run ends with IsFileExistsError set, so the caller can call again with true.
        /// GenerateDocument catches its own exceptions, so the await normally completes; the
        /// finally block still clears the generating flag and the cancellation source.
        /// </summary>
        public async Task Export(bool overWrite = false)
        {
            Status = StringResources.GeneratingDocumentCaption;
            IsOpenFileVisible = false;
            IsFileExistsError = false;
            IsUncaughtError = false;
            IsGeneratingDocument = true;
            OnPropertyChanged("IsCloseVisible");

            // Disposes any source left from an earlier run before replacing it, so an old cancel
            // request does not reach this export.
            CancellationTokenSource?.Dispose();
            CancellationTokenSource = new CancellationTokenSource();

            try
            {
                // The Excel and Word work runs on a thread-pool thread, so the property changes
                // raised inside GenerateDocument come from that thread.
                await Task.Run(() => GenerateDocument(overWrite));
            }
            finally
            {
                IsGeneratingDocument = false;
                OnPropertyChanged("IsCloseVisible");
                CancellationTokenSource?.Dispose();
                CancellationTokenSource = null;
            }
        }

        public void CancelExport()
        {
            TelrirexLogger.Instance.Log((Func<object>)null);
            CancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Saves a copy of the workbook under a random temporary name with a .docx extension, opens
        /// that copy as an Open Packaging package, and writes the first part whose URI ends in
        /// .docx to outputPath, replacing any file there. If no part matches, outputPath is not
        /// written. Any exception is logged and rethrown, so GenerateDocument reports it as an
        /// uncaught error.
        /// </summary>
        private void CreateWordTemplateFromEmbeddedPart(string outputPath)
        {
            try
            {
                string temporaryWorkbookCopy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                temporaryWorkbookCopy = Path.ChangeExtension(temporaryWorkbookCopy, ".docx");
                File.Create(temporaryWorkbookCopy).Dispose();

                TelrirexLogger.Instance.Log(()=>"Copying workbook to '" + temporaryWorkbookCopy + "'.");
                ExcelContext.Instance.Report.SaveCopyAs(temporaryWorkbookCopy);

                TelrirexLogger.Instance.Log(()=>"Opening package.");
                Package workbook = Package.Open(temporaryWorkbookCopy);

                foreach (PackagePart part in workbook.GetParts())
                {
                    string partName = part.Uri.ToString();
                    TelrirexLogger.Instance.Log(()=>"Inspecting part name '" + partName + "'.");

                    // The pattern needs at least one character before .docx at the very end of the
                    // URI, so a part named "/x/template.docx" matches but "/x/template.docx.rels"
                    // does not.
                    if (Regex.IsMatch(partName, ".+[.]docx$"))
                    {
                        // We found Word Document template file. Read the data to embedded part stream.
                        File.Delete(outputPath);
                        // CreateDirectory does nothing when the folder already exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(outputPath));

                        TelrirexLogger.Instance.Log(()=>"Writing Word document embedded in Excel to '" + outputPath + "'.");

                        using (FileStream fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                        {
                            using (System.IO.Stream sourceStream = part.GetStream())
                            {
                                // Copies in 256-byte chunks until Read returns 0. Each write uses
                                // readCount, so a 600-byte part is written as 256, 256 and 88
                                // bytes.
                                int chunkSize = 256;
                                byte[] chunkBytes = new byte[chunkSize];
                                int readCount = sourceStream.Read(chunkBytes, 0, chunkSize);
                                while (readCount > 0)
                                {
                                    fileStream.Write(chunkBytes, 0, readCount);
                                    readCount = sourceStream.Read(chunkBytes, 0, chunkSize);
                                }

                                sourceStream.Close();
                                fileStream.Close();
                            }
                        }
                        // Only the first matching part is written; later .docx parts are ignored.
                        break;
                    }
                }

                // The package is closed before the temporary copy is deleted.
                workbook.Close();

                // Clean up temporary workbook file.
                File.Delete(temporaryWorkbookCopy);
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
                throw;
            }
        }

        /// <summary>
        /// Checks in order: a blank name, a folder that does not exist (Directory.Exists is false
        /// for null), then the full path. ".docx" is appended unless the name already ends with it
        /// in any case, so "Report" becomes "Report.docx" and "Report.DOCX" is kept. An existing
        /// file throws FileAlreadyExistsException unless overwriteFile is set, and a read-only file
        /// throws even then.
        /// </summary>
        private string ValidateOutputPath(string fileName, string exportDirectory, bool overwriteFile)
        {
            if (String.IsNullOrWhiteSpace(fileName))
            {
                throw new BelroTiaException(StringResources.MissingFileNameMessage);
            }

            if (!Directory.Exists(exportDirectory))
            {
                throw new BelroTiaException(String.Format(StringResources.InvalidOutputLocationPathMessage, exportDirectory ?? String.Empty));
            }

            TelrirexLogger.Instance.Log(()=>"Validating directory: '" + exportDirectory + "', file name: '" + fileName + "'");
            if (!fileName.EndsWith(".docx", StringComparison.CurrentCultureIgnoreCase))
            {
                fileName += ".docx";
            }

            string outputPath = Path.Combine(exportDirectory, fileName);
            FileInfo outputFile = new FileInfo(outputPath);
            if (outputFile.Exists)
            {
                if (!overwriteFile)
                {
                    throw new FileAlreadyExistsException();
                }

                if (outputFile.IsReadOnly)
                {
                    throw new BelroTiaException(StringResources.FileIsReadyOnlyMessage);
                }
            }

            return outputPath;
        }

        /// <summary>
        /// Turns a cancel request into CancellationException, which GenerateDocument maps to the
        /// cancelled status. Because it is only polled between steps and before each range or
        /// chart, the item being copied when cancel is requested finishes first.
        /// </summary>
        private void CheckCancellation()
        {
            if (CancellationTokenSource.IsCancellationRequested)
            {
                throw new CancellationException();
            }
        }

        /// <summary>
        /// Runs on the worker thread. The attribute lets the catch blocks below see corrupted-state
        /// exceptions that .NET Framework would otherwise not deliver. The order is: unlock the
        /// workbook and pause screen updating, read the settings, require at least one range or
        /// chart, validate the path, extract the template, then open it in Word and paste the
        /// ranges before the charts.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void GenerateDocument(bool overWrite)
        {
            // Captured first so the finally block can reactivate it, whichever sheet the copying
            // leaves active.
            using (TelrirexWorksheet originalActiveWorksheet = ExcelContext.Instance.Report.ActiveWorksheet)
            {
                try
                {
                    ExcelContext.Instance.Report.Unlock();
                    ExcelContext.Instance.Application.DisableScreenUpdating();
                    var settings = ExcelContext.Instance.Report.GetWordExportSettings();

                    // Both lists empty means there is nothing to export, which is reported as an
                    // uncaught error.
                    if (!settings.NamedRangeNames.Any() && !settings.Charts.Any())
                    {
                        throw new BelroTiaException(StringResources.NoRangesOrChartsDefinedInTemplateMessage);
                    }

                    CheckCancellation();
                    // The path is validated before anything is written, so an existing file
                    // without overWrite stops the run before that file is replaced.
                    string outputPath = ValidateOutputPath(settings.FileName, settings.ExportDirectory, overWrite);
                    CreateWordTemplateFromEmbeddedPart(outputPath);

                    CheckCancellation();

                    using (WordApplication wordApp = new WordApplication())
                    {
                        using (ITelrirexNamedRangeCollection workbookNamedRanges = ExcelContext.Instance.Report.Names)
                        {
                            using (TelrirexDocument telrirexDocument = wordApp.OpenDocument(outputPath))
                            {
                                try
                                {
                                    LogParticulars(workbookNamedRanges, settings);
                                    InsertNamedRanges(settings.NamedRangeNames, workbookNamedRanges, telrirexDocument);
                                    InsertCharts(settings.Charts.Select(c => c.Key), telrirexDocument);
                                    TelrirexLogger.Instance.Log(()=>"Closing Telrirex document.");
                                    telrirexDocument.Close(true);
                                    // The success status and the open-file button are set only
                                    // after every range and chart was pasted and the document
                                    // closed without throwing.
                                    Status = StringResources.DocumentGeneratedCaption;
                                    IsOpenFileVisible = true;
                                }
                                finally
                                {
                                    // Runs even when pasting throws, so Quit is also reached on
                                    // failure; doc may be null, hence the null-conditional Close.
                                    using (TelrirexDocument doc = wordApp.ActiveDocument)
                                    {
                                        doc?.Close(false);
                                    }
                                    wordApp.Quit();
                                }
                            }
                        }
                    }

                }
                catch (CancellationException exception)
                {
                    Status = StringResources.OperationCancelledMessage;
                }
                catch (FileAlreadyExistsException)
                {
                    // With IsGeneratingDocument false and this flag true, IsCloseVisible is false,
                    // leaving the caller to offer an export with overwrite.
                    IsFileExistsError = true;
                    Status = StringResources.FileNameExistsInLocationMessage;
                }
                catch (Exception ex)
                {
                    // Any other failure shows its message as the status; IsUncaughtError makes
                    // IsCloseVisible true whatever the other flags are.
                    IsUncaughtError = true;
                    Status = ex.Message;
                    TelrirexLogger.Instance.Log(ex);
                }
                finally
                {
                    // Runs for success, cancellation and every error, so the workbook is locked
                    // again and screen updating restored after each export.
                    originalActiveWorksheet.Activate();
                    ExcelContext.Instance.Application.RestoreScreenUpdating();
                    ExcelContext.Instance.Report.Lock(false);
                }
            }
        }

        /// <summary>
        /// The walk over the workbook's named ranges happens inside the delegate handed to the
        /// logger, and each range is disposed right after its name is read. The settings lists and
        /// the chart key|value pairs are logged as they are.
        /// </summary>
        private void LogParticulars(ITelrirexNamedRangeCollection names, DataExportSettings settings)
        {
            TelrirexLogger.Instance.Log(()=>
            {
                List<string> namedRangeNames = new List<string>();
                foreach (ITelrirexNamedRange telrirexNamedRange in names)
                {
                    using (telrirexNamedRange)
                    {
                        namedRangeNames.Add(telrirexNamedRange.Name);
                    }
                }

                return "Named ranges found in workbook: " + String.Join(", ", namedRangeNames);
            });

            TelrirexLogger.Instance.Log(()=>"Named ranges in DataExportSettings: " + String.Join(", ", settings.NamedRangeNames));
            TelrirexLogger.Instance.Log(()=>"Charts in DataExportSettings: " + String.Join(", ", settings.Charts.Select(c => String.Format("{0}|{1}", c.Key, c.Value))));
        }

        /// <summary>
        /// Returns true when Excel reports cut/copy mode after the copy, and also when the name has
        /// no Range, so the paste still follows with isArray false. Any exception is logged and
        /// gives false instead of throwing, which lets InsertNamedRanges retry. isArray tells
        /// whether the range's Value is an Array and is passed on to the paste.
        /// </summary>
        private bool TryCopyTelrirexRange(string namedRangeName, ITelrirexNamedRangeCollection workbookNamedRanges, out bool isArray)
        {
            isArray = false;
            try
            {
                TelrirexLogger.Instance.Log(() => "Instantiating '" + namedRangeName + "' as TelrirexRange.");
                using (ITelrirexNamedRange telrirexNamedRange = workbookNamedRanges[namedRangeName])
                {
                    using (ITelrirexRange telrirexRange = telrirexNamedRange.Range)
                    {
                        if (telrirexRange == null)
                        {
                            return true;
                        }

                        ClearClipboard();
                        TelrirexLogger.Instance.Log(() => "Copying TelrirexRange '" + namedRangeName + "'.");
                        telrirexRange.Copy();
                        isArray = telrirexRange.Value is Array;
                        return ExcelContext.Instance.Application.InCutCopyMode;
                    }
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }

            return false;
        }

        /// <summary>
        /// For each export name, in list order, it checks for cancellation, logs and skips names
        /// the workbook lacks, tries the clipboard copy up to five times, then pastes into the
        /// document's content control for that name. Five failed attempts throw BelroTiaException,
        /// which is logged, rethrown and shown by GenerateDocument as an uncaught error.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void InsertNamedRanges(List<string> exportNamedRangesNames, ITelrirexNamedRangeCollection workbookNamedRanges, TelrirexDocument telrirexDocument)
        {
            try
            {
                foreach (string exportNamedRangeName in exportNamedRangesNames)
                {
                    CheckCancellation();
                    TelrirexLogger.Instance.Log(() => "Checking if workbook contains named range '" + exportNamedRangeName + "'.");
                    // Note that while named ranges should always exist because they are on the list form what the dialog provides,
                    // TelrirexRange expects the Worksheet name as opposed to the Worksheet CodeName. If the user ever changes the Worksheet name
                    // after the export config dialog shows, it is possible that this copy operation will fail.
                    if (workbookNamedRanges.Contains(exportNamedRangeName))
                    {
                        bool success = false;
                        bool isArray = false;
                        // This is a known problem and a professional environment Excel application, whether it is 32 or 64 bit, root causes it for different reasons.
                        // A clipboard op is used so there can be a lot of things that can throw including cross thread operation issues.
                        // Retrying works best in all cases because we have no idea why the op fails. We will retry up to 5 times.
                        for (int i = 0; i < 5; i++)
                        {
                            if (TryCopyTelrirexRange(exportNamedRangeName, workbookNamedRanges, out isArray))
                            {
                                success = true;
                                break;
                            }
                        }

                        if (!success)
                        {
                            throw new BelroTiaException(String.Format(StringResources.CouldNotCopyRangeToClipboardMessage, exportNamedRangeName));
                        }

                        TelrirexLogger.Instance.Log(()=>"Pasting TelrirexRange '" + exportNamedRangeName + "'.");
                        // isArray comes from the attempt that succeeded.
                        telrirexDocument.PasteContentControlData(exportNamedRangeName, isArray);
                    }
                    else
                    {
                        TelrirexLogger.Instance.Log(()=>"Workbook does not contain named range: '" + exportNamedRangeName + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
                throw;
            }
        }

        /// <summary>
        /// Gathers the workbook's charts only when at least one name is requested, matches each
        /// name to a chart's UniqueName, and pastes it into the content control tagged with that
        /// name. It first pastes as a chart; one specific COMException leads to a second try that
        /// copies a picture and pastes with false. Other errors are logged and rethrown.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void InsertCharts(IEnumerable<string> exportChartNames, TelrirexDocument telrirexDocument)
        {
            // Starts as an empty list so the finally block has a list to walk even when no names
            // are requested or GetCharts throws.
            IEnumerable<ITelrirexChart> charts = new List<ITelrirexChart>();
            try
            {
                if (exportChartNames.Any())
                {
                    TelrirexLogger.Instance.Log(() => "Gathering chart objects from worksheets.");
                    charts = ExcelContext.Instance.Report.GetCharts();
                }

                foreach (string exportChartName in exportChartNames)
                {
                    CheckCancellation();
                    TelrirexLogger.Instance.Log(()=>"Checking if workbook contains chart '" + exportChartName + "'.");
                    // Takes the first chart with that UniqueName; any later chart with the same
                    // name is never used.
                    ITelrirexChart chart = charts.FirstOrDefault(c => c.UniqueName == exportChartName);
                    if (chart != null)
                    {
                        using (chart)
                        {
                            ClearClipboard();
                            TelrirexLogger.Instance.Log(()=>"Copying chart '" + exportChartName + "'.");
                            chart.Copy();
                            TelrirexLogger.Instance.Log(()=>"Pasting chart '" + exportChartName + "'.");
                            // The tag is the prefix plus the chart name; for example, chart
                            // "Sales" gives "TelrirexTag Sales".
                            string contentControlTag = "TelrirexTag " + exportChartName;

                            try
                            {
                                telrirexDocument.PasteContentControlChart(contentControlTag, true);
                            }
                            catch (COMException e)
                            {
                                // We will end up here if the Chart's XLChartType is one that Word will not present
                                // as 'ChartShape' (EMF or 14 in Word). In this case we will copy the Chart
                                // as a picture. Word will present these types of charts as EnhancedMetafiles,
                                // the 'InlineShape'.Type for which is 3 (wdInlineShapeEnhancedMetaFile).
                                // The online documentation for the presentation for charts in Word documents
                                // is a bit muddy and care should be taken if modifying the following code.
                                if (e.Message == "The requested member of the collection does not exist.")
                                {
                                    TelrirexLogger.Instance.Log(()=>"Chart failed to copy as chart. Trying to copy as picture - '" + exportChartName + "'.");
                                    ClearClipboard();
                                    TelrirexLogger.Instance.Log(()=>"Copying chart '" + exportChartName + "'.");
                                    chart.CopyPicture();

                                    TelrirexLogger.Instance.Log(()=>"Pasting chart '" + exportChartName + "'.");
                                    contentControlTag = "TelrirexTag " + exportChartName;
                                    telrirexDocument.PasteContentControlChart(contentControlTag, false);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    else
                    {
                        TelrirexLogger.Instance.Log(()=>"Workbook does not contain chart: '" + exportChartName + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
                throw;
            }
            finally
            {
                // Disposes every gathered chart, including the ones never matched to an export
                // name.
                charts.ForEach(c => c.Dispose());
            }
        }

        /// <summary>
        /// WPF's Clipboard.Clear needs an STA thread, and this runs on the Task.Run worker, so the
        /// call is routed through ExcelThreadUtility.InvokeIfRequired.
        /// </summary>
        private void ClearClipboard()
        {
            TelrirexLogger.Instance.Log(()=>"Clearing the Windows clipboard.");
            ExcelThreadUtility.InvokeIfRequired(System.Windows.Clipboard.Clear, false);
        }
    }
}
