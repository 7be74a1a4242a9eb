using System;
using Telrirex;

namespace Telrirex.Data
{
    /// <summary>
    /// Jet prep and cleanup code implements IJetProgressManager and adds it to the
    /// Jet collection. The data source will then forward a report canceled call
    /// from the end user to anyone implementing this interface.
    /// </summary>
	public interface IJetProgressManager
    {
        /// <summary>
        /// Fires when the current report run is canceled by the end user.
        /// </summary>
		event Action ReportCanceled;
        
		/// <summary>
		/// Gets a flag indicating whether the report has been canceled
		/// by this object.
		/// </summary>
		bool Canceled { get; }
	}
}
