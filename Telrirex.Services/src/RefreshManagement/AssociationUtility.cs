using Telrirex.Data;
using Telrirex.Services.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Services.RefreshManagement
{
  internal static class AssociationUtility
  {
    private const string ClassName = "RefreshAssociationUtility";

    /// <summary>
    /// Returns associated visuals for the provided visual.
    /// </summary>
    /// <param name="dataVisual">The reference visual.</param>
    /// <param name="allDataVisuals">List of all visuals to check for associations.</param>
    public static IEnumerable<DataVisualBase> GetAssociations(DataVisualBase dataVisual, IEnumerable<DataVisualBase> allDataVisuals, bool rangeSlicerAsVisual = false)
    {
      ServiceLogger.LogEnterMethod(ClassName, "GetAssociations");

      // A slicer, or a range slicer unless rangeSlicerAsVisual is set, lists its own linked
      // charts. Any other visual is reversed: find the filters whose lists name it.
      if (dataVisual.VisualType == VisualType.Slicer || (dataVisual.VisualType == VisualType.RangeSlicer && !rangeSlicerAsVisual))
      {
        var associationIds = GetChartAssociations(dataVisual);
        // Skips any linked id with no matching visual. The query is lazy, so it reads
        // allDataVisuals each time it is enumerated.
        return associationIds.Select(a => allDataVisuals.FirstOrDefault(dv => dv.Id.ToString() == a)).Where(dv => dv != null);
      }

      return allDataVisuals.Where(dv => GetChartAssociations(dv).Contains(dataVisual.Id.ToString()));
    }

    /// <summary>
    /// Returns related slicers of a slicer.
    /// </summary>
    /// <param name="slicer">Reference slicer.</param>
    /// <param name="associations">Associations of the reference slicer.</param>
    /// <param name="allDataVisuals">List of all visuals to check for associations.</param>
    public static IEnumerable<DataVisualBase> GetRelatedSlicers(DataVisualBase slicer, IEnumerable<DataVisualBase> associations, IEnumerable<DataVisualBase> allDataVisuals)
    {
      // Each chart of the slicer is mapped back to every filter linked to it. A filter sharing
      // several charts appears once per shared chart, and range slicers are dropped.
      return associations
          .SelectMany(association => GetAssociations(association, allDataVisuals))
          .Where(association => association.Id != slicer.Id && association.VisualType == VisualType.Slicer);
    }

    private static IEnumerable<string> GetChartAssociations(DataVisualBase slicer)
    {
      ServiceLogger.LogEnterMethod(ClassName, "GetChartAssociations");

      if (slicer.VisualType == VisualType.Slicer)
      {
        // The double cast gets past compile-time type checks; it throws at run time if the options
        // are not of that type.
        return ((SlicerOptions)(object)slicer.DataVisualOptions).ChartAssociations;
      }

      if (slicer.VisualType == VisualType.RangeSlicer)
      {
        return ((RangeSlicerOptions)(object)slicer.DataVisualOptions).ChartAssociations;
      }

      // Non-filter visuals hold no associations, so they never match in the reverse lookup.
      return Enumerable.Empty<string>();
    }
  }
}
