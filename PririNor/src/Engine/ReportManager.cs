using System;
using System.Collections.Generic;
using PririNor.EPPlus;
using PririNor.Extensions;
using PririNor.Models;
using GartaDex;

namespace PririNor.Engine
{
    /// <summary>
    /// You should probably use <see cref="ExecutionContext"/> instead of this.
    /// </summary>
    internal class ReportManager
    {
        #region Private Properties
        /// <summary>
        /// Each call to AddSheetMapping appends here, so one template sheet can hold several
        /// mappings, one per copy made from it.
        /// </summary>
        private List<SheetMapping> InternalSheetMappings { get; } = new List<SheetMapping>();

        /// <summary>
        /// Template sheets that have already been seen. Only the first mapping of a sheet can
        /// register a root transform.
        /// </summary>
        private List<SheetModel> MappedSheets { get; } = new List<SheetModel>();

        /// <summary>
        /// Contains the registered report.
        /// </summary>
        private ReportModel Report { get; set; }

        /// <summary>
        /// Contains the transtforms to be applied to sheet names.
        /// </summary>
        private Stack<Transform> Transforms { get; } = new Stack<Transform>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only view, so callers can enumerate the mappings but cannot add to or clear them.
        /// </summary>
        public IReadOnlyList<SheetMapping> SheetMappings => InternalSheetMappings;

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a sheet mapping for a given replicator.
        /// <remarks>
        /// Prior to registering a mapping replicator the <see cref="ReportManager.RegisterReport (PririNor.Models.ReportModel)"/> method must have been called.
        /// If the sheet is a root replicator then a sheet name transform will be added.
        /// </remarks>
        /// </summary>
        /// <param name="originalName">The original sheet name.</param>
        /// <param name="mappedName">The mapped sheet name.</param>
        public void AddSheetMapping(string originalName, string mappedName)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportManager), nameof(AddSheetMapping), "originalName", originalName, "mappedName", mappedName))
            {
                if (string.IsNullOrEmpty(originalName))
                {
                    throw new ArgumentNullException(nameof(originalName));
                }

                if (string.IsNullOrEmpty(mappedName))
                {
                    throw new ArgumentNullException(nameof(mappedName));
                }

                if (Report == null)
                {
                    throw new InvalidOperationException("No report has been registered.");
                }

                // Matches on IsEquivalentTo, not plain equality, so the name passed in need not
                // match the template sheet name exactly.
                SheetModel sheet = Report.Sheets.Find(s => s.Name.IsEquivalentTo(originalName));
                if (sheet == null)
                {
                    throw new InvalidOperationException("Sheet not found in report.");
                }

                SheetMapping mapping = new SheetMapping(sheet, mappedName);
                InternalSheetMappings.Add(mapping);

                // A second mapping for the same sheet is still recorded above, but it pushes no
                // further root transform. Only the first target name is used when names are
                // rewritten.
                if (MappedSheets.Contains(sheet))
                {
                    return;
                }

                // Only sheets that have a sheet replicator get a root transform. For other sheets
                // the mapping is recorded, and TransformName leaves their names unchanged.
                if (sheet.SheetReplicator != null)
                {
                    // A root transform may only go on top of other root transforms. If a temporal
                    // transform is still on the stack when this runs, PushTransform throws.
                    PushTransform(mapping.MapSheetName, true);
                    LogBuilder.WriteMessage(LogLevel.All, "Registered as root transform.");
                }

                MappedSheets.Add(sheet);
            }
        }

        /// <summary>
        /// Adds a function transform to sheet name transformations.
        /// </summary>
        /// <param name="function">The function to add.</param>
        /// <returns>An instance of <see cref="IDisposable"/> that will remove the transformation.</returns>
        public IDisposable PushTransform(Func<string, string> function)
        {
            return PushTransform(function, false);
        }

        /// <summary>
        /// Registers a report.
        /// </summary>
        /// <param name="report">The report to register.</param>
        public void RegisterReport(ReportModel report)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportManager), nameof(RegisterReport), "report", Convert.ToString(report)))
            {
                // Re-registering swaps the report and drops every mapping made for the previous
                // one. The transform stack is not cleared, so root transforms pushed earlier stay
                // in effect.
                Report = report ?? throw new ArgumentNullException(nameof(report));

                // Clearing MappedSheets lets the sheets of the new report register root transforms
                // again.
                MappedSheets.Clear();
                InternalSheetMappings.Clear();
            }
        }

        /// <summary>
        /// Apply sheet name transformations to the given name.
        /// </summary>
        /// <param name="sheetName">The name to transform</param>
        /// <returns>The transformed name.</returns>
        public string TransformName(string sheetName)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(ReportManager), nameof(TransformName)))
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    throw new ArgumentNullException(nameof(sheetName));
                }

                // A Stack enumerates from most recently pushed to oldest. Temporal transforms
                // therefore run first and root transforms last, and each one receives the output
                // of the one before. A transform whose name does not match passes the input
                // through unchanged.
                foreach (Transform transform in Transforms)
                {
                    sheetName = transform.Function(sheetName);
                }

                return sheetName;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds a function transform to sheet name transformations. A root transform cannot be preceeded by a temporal transform and vice versa.
        /// </summary>
        /// <param name="function">The transform to add.</param>
        /// <param name="isRootTransform">Should be true if the transformation should be added to the root context.</param>
        /// <returns>If <paramref name="isRootTransform"/> is true this method returns <code>Null</code>, otherwise the returned <see cref="IDisposable"/> can be used to remove the transformation by calling <see cref="IDisposable.Dispose"/>.</returns>
        private IDisposable PushTransform(Func<string, string> function, bool isRootTransform)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            // Uses non-short-circuit '&' between the first two operands, so the count test and the
            // root flag are both evaluated. On an empty stack, '&&' still stops Peek from running.
            // Pushing a temporal transform on top of a root transform is always allowed.
            if (Transforms.Count > 0 & isRootTransform && !Transforms.Peek().IsRootTransform)
            {
                throw new InvalidOperationException("No temporal transform can exist before a root transform.");
            }

            Transforms.Push(new Transform(isRootTransform, function));

            if (isRootTransform)
            {
                // Root transforms are never popped. TransformDisposer skips root entries, so they
                // last until the manager is discarded.
                return null;
            }

            return new TransformDisposer(this);
        }

        #endregion Private Methods

        #region Sheet Mapping

        internal class SheetMapping
        {
            #region Public Properties

            public SheetModel Sheet { get; private set; }
            public Func<string, string> MapSheetName { get; private set; }

            #endregion

            #region Public Constructors

            public SheetMapping(SheetModel sheet, string targetSheetName)
            {
                if (string.IsNullOrEmpty(targetSheetName))
                {
                    throw new ArgumentNullException(nameof(targetSheetName));
                }

                Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
                // Captures the model and the target name. For example, with sheet.Name "Sales" and
                // target "Sales (2)", the input "Sales" maps to "Sales (2)" and "Costs" is
                // returned as it was.
                MapSheetName = sheetName => sheetName.IsEquivalentTo(sheet.Name) ? targetSheetName : sheetName;
            }

            #endregion
        }

        #endregion

        #region Helper Classes

        private class TransformDisposer : IDisposable
        {
            #region Private Properties

            private ReportManager Owner { get; set; }

            #endregion Private Properties

            #region Public Constructors

            public TransformDisposer(ReportManager owner)
            {
                Owner = owner;
            }
            #endregion

            #region Public Methods

            public void Dispose()
            {
                // Pops only the top entry, and only if it is temporal. Disposing out of order can
                // remove a different temporal transform. Disposing twice pops a second entry when
                // one is left, and never touches root entries.
                if (Owner.Transforms.Count > 0 && !Owner.Transforms.Peek().IsRootTransform)
                {
                    Owner.Transforms.Pop();
                }
            }
            #endregion
        }

        /// <summary>
        /// One stack entry. The IsRootTransform flag tells apart permanent entries from scoped
        /// ones, which are removed through Dispose.
        /// </summary>
        private class Transform
        {
            #region Public Properties
            public bool IsRootTransform { get; private set; }
            public Func<string, string> Function { get; private set; }

            #endregion

            #region Public Constructors

            public Transform(bool isRootTransform, Func<string, string> function)
            {
                IsRootTransform = isRootTransform;
                Function = function;
            }
            #endregion Public Constructors
        }

        #endregion
    }
}
