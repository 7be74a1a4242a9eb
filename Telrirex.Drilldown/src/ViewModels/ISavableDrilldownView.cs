/*
 * Contract for a drilldown view whose table layout can be saved, with field names mapped to column
 * names and titles.
 */
using Telrirex.Data.Shared;

namespace Telrirex.Drilldown.ViewModels
{
    internal interface ISavableDrilldownView
    {
        DrilldownTableView DrilldownView { get; }

        void SaveDrilldownTableView();

        string GetColumnName(string fieldName);

        string GetColumnTitle(string fieldName);
    }
}
