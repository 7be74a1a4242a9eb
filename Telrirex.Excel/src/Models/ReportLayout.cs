using System.Collections.Generic;

using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Base class for laying out a report.
    /// </summary>
    internal abstract class ReportLayout
    {
        #region Properties

        /// <summary>
        /// The references used by the layout.
        /// </summary>
        public ReferenceCache ReferenceCache { get; private set; }

        /// <summary>
        /// The elements of the layout.
        /// </summary>
        protected LayoutElementCollection LayoutElements { get; private set; }

        /// <summary>
        /// Index of the report grid.
        /// </summary>
        protected int ReportGridIndex { get; private set; }

        /// <summary>
        /// Index of the options grid.
        /// </summary>
        protected int OptionsGridIndex { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected ReportLayout()
        {
            this.ReferenceCache = new ReferenceCache();
            LayoutElements = new LayoutElementCollection();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Perform the layout and return its elements.
        /// </summary>
        /// <returns>The layout elements.</returns>
        public IEnumerable<LayoutElementInfo> GetLayoutElements()
        {
            // Each call runs the layout again and appends to the same collection, so a second call
            // adds a second set of markers.
            PerformLayout();
            return LayoutElements;
        }

        /// <summary>
        /// Does the report have an options sheet?
        /// </summary>
        /// <returns>True if the report has options.</returns>
        public virtual bool HasOptions()
        {
            return false;
        }

        /// <summary>
        /// Lay out the report.
        /// </summary>
        protected virtual void PerformLayout()
        {
            SetGridIndexes();
            MarkJetWorksheets();
        }

        private void MarkJetWorksheets()
        {
            // The report sheet's marker is a tag value placed at cell 0,0 of the report grid.
            string tag = TagResources.Auto + "+" + TagResources.Hide + "+" + TagResources.Values;
            LayoutElementInfo reportMarker = new LayoutElementInfo(tag, new Location(ReportGridIndex, 0, 0));
            LayoutElements.Add(reportMarker);

            if (HasOptions())
            {
                // The options marker carries the report tags plus HideSheet.
                tag = tag + "+" + TagResources.HideSheet;
                LayoutElementInfo optionsMarker = new LayoutElementInfo(tag, new Location(OptionsGridIndex, 0, 0));
                LayoutElements.Add(optionsMarker);
            }
        }

        private void SetGridIndexes()
        {
            // When there are options, the options sheet takes grid 0 and the report moves to grid
            // 1.
            ReportGridIndex = HasOptions() ? 1 : 0;
            OptionsGridIndex = 0;
        }

        #endregion Methods
    }
}
