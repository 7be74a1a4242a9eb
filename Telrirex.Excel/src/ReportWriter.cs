/*
 * Writes a ReportLayout through an ExcelWriter. The sheets are set up first, then every layout
 * element is written to its location and formatted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Excel.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Excel
{
    class ReportWriter
    {
        private ExcelWriter Writer { get; set; }

        public ReportWriter(ExcelWriter writer)
        {
            Writer = writer;
        }

        /// <summary>
        /// Needs the writer from the constructor and a non-null layout. For each element the value
        /// is written before the format is applied, and elements with reference ids also get the
        /// cached locations of those ids.
        /// </summary>
        public void Write(ReportLayout layout)
        {
            if (Writer == null)
            {
                throw new InvalidOperationException("The ExcelWriter cannot be null.");
            }

            if (layout == null)
            {
                throw new ArgumentNullException("layout");
            }

            InitSheets(layout);

            foreach (LayoutElementInfo element in layout.GetLayoutElements())
            {
                if (element.ReferenceIds.Count > 0)
                {
                    List<int> ids = new List<int>(element.ReferenceIds);
                    // Copying the ids into a list gives the array that GetLocationsAt takes.
                    Writer.Write(element.Value, element.Location, layout.ReferenceCache.GetLocationsAt(ids.ToArray()));
                }
                else
                {
                    Writer.Write(element.Value, element.Location);
                }

                Writer.Format(element.Format, element.Location);
            }
        }

        private void InitSheets(ReportLayout layout)
        {
            // With options, the options sheet takes index 0 and the report moves to index 1.
            // Otherwise the report is sheet 0.
            if (layout.HasOptions())
            {
                Writer.InitSheet(0, StringResources.OptionsCaption);
                Writer.InitSheet(1, StringResources.ReportCaption);
            }
            else
            {
                Writer.InitSheet(0, StringResources.ReportCaption);
            }
        }
    }
}
