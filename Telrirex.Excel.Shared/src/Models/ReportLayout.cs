using System.Collections.Generic;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Base class which represents the layout for a report.  This contains the positioning of
    /// the table on a grid.
    /// </summary>
    internal abstract class ReportLayout
    {
        /// <summary>
        /// Built once per layout and replaced only by this class.
        /// </summary>
        public ReferenceCache ReferenceCache { get; private set; }
        protected LayoutElementCollection LayoutElements { get; private set; }
        /// <summary>
        /// Sheet index of the report grid. It is 1 when an options sheet exists, because the
        /// options sheet takes index 0.
        /// </summary>
        protected int ReportGridIndex { get; private set; }
        protected int OptionsGridIndex { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected ReportLayout()
        {
            ReferenceCache = new ReferenceCache();
            LayoutElements = new LayoutElementCollection();
        }

        /// <summary>
        /// Gets all layout elements in layout.
        /// </summary>
        /// <returns>Layout elements in layout.</returns>
        public IEnumerable<LayoutElementInfo> GetLayoutElements()
        {
            // The layout is recomputed on every call, so each call adds the marker elements to
            // LayoutElements again.
            PerformLayout();
            return LayoutElements;
        }

        /// <summary>
        /// Determines if report contains options
        /// </summary>
        public virtual bool HasOptions()
        {
            return false;
        }

        /// <summary>
        /// Performs the layout which populates Layout elements, Mapped Graid elements, and Updates Reference Cache Locations.
        /// </summary>
        protected virtual void PerformLayout()
        {
            // Grid indexes must be set before marking, because marking places its tags at those
            // indexes.
            SetGridIndexes();
            MarkJetWorksheets();
        }

        private void MarkJetWorksheets()
        {
            // The tag is placed at cell 0,0 of the report grid and joins its parts with "+".
            var tagValue = TagResources.Auto + "+" + TagResources.Hide + "+" + TagResources.Values;
            var layoutElement = new LayoutElementInfo(tagValue, new Location(ReportGridIndex, 0, 0));
            LayoutElements.Add(layoutElement);
            if (HasOptions())
            {
                // The options sheet gets the report tag plus HideSheet.
                tagValue = tagValue + "+" + TagResources.HideSheet;
                var optionsLayoutElement = new LayoutElementInfo(tagValue, new Location(OptionsGridIndex, 0, 0));
                LayoutElements.Add(optionsLayoutElement);
            }
        }

        private void SetGridIndexes()
        {
            // Depends on HasOptions, so an override must return the same result on every call.
            ReportGridIndex = HasOptions() ? 1 : 0;
            OptionsGridIndex = 0;
        }
    }
}
