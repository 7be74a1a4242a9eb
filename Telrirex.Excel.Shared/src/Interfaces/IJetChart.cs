using System;

namespace Telrirex.Excel.Shared.Interfaces
{
    /// <summary>
    /// Excel Chart ( Object is only validate in Excel Context, It is an 
    /// attempt to abstract Excel Chart and open the door to support for other spreadsheet )
    /// </summary>
    public interface IJetChart : IDisposable
    {
        /// <summary>
        /// Name of the Chart
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Title of the Chart
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Unique Name of the Chart ( Unique through out the workbook )
        /// </summary>
        string UniqueName { get; }

        /// <summary>
        /// Width of the chart
        /// </summary>
        double Width { get; }

        /// <summary>
        /// Height of the chart
        /// </summary>
        double Height { get; }

        /// <summary>
        /// Copy the chart
        /// </summary>
        void Copy();

        /// <summary>
        /// Copy the chart to picture
        /// </summary>
        void CopyPicture();
    }
}
