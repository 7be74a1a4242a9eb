/*
 * Carries the inputs of one refresh: the visual that started it, every visual, the data source,
 * the cube and a lookup for level values. All are set once in the constructor; Fields and Table
 * read straight through to the cube.
 */
using Telrirex.Data;
using Telrirex.Services.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Services.RefreshManagement
{
  internal class RefreshContext
  {
    public DataVisualBase TriggeringVisual { get; private set; }

    public IEnumerable<DataVisualBase> AllDataVisuals { get; private set; }

    public Func<string, string, KeyValuePair<string, string>[]> GetLevelValues { get; private set; }

    public IJetDataSource DataSource { get; private set; }

    /// <summary>
    /// Reads the cube on each access, so it needs a non-null cube.
    /// </summary>
    public virtual FieldDictionary Fields
    {
      get { return Cube.Fields; }
    }

    public virtual string Table
    {
      get { return Cube.Name; }
    }

    private TableInfo Cube { get; set; }

    public RefreshContext(string triggeringVisualId, IEnumerable<DataVisualBase> allDataVisuals, IJetDataSource dataSource, TableInfo cube, Func<string, string, KeyValuePair<string, string>[]> getLevelValues)
    {
      // Matches ids as strings; stays null when no visual matches.
      TriggeringVisual = allDataVisuals.FirstOrDefault(dv => dv.Id.ToString() == triggeringVisualId);
      AllDataVisuals = allDataVisuals;
      GetLevelValues = getLevelValues;
      DataSource = dataSource;
      Cube = cube;
    }
  }
}
