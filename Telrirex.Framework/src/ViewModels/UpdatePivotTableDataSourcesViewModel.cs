/*
 * Exposes the cube data sources and the workbook OLAP connections as lists for binding. Each list
 * is loaded the first time it is read and is paired with a "current" selection that raises
 * PropertyChanged when it changes. Cube sources are the cube-type entries in
 * TelrirexDataSourceSettings, and the default entry becomes current. Workbook sources come from
 * the connection names that ExcelContext reports, and the first one is selected. Reading a list
 * can therefore set its current property as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Telrirex.Framework.ViewModels
{
    internal class UpdatePivotTableDataSourcesViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<CubeDataSourceViewModel> myCubeDataSources;
        public ObservableCollection<CubeDataSourceViewModel> CubeDataSources
        {
            get
            {
                // The cube list is rebuilt whenever it is null or empty, so settings with no cubes
                // are queried again on every read. The workbook list is built only once, even if
                // it is empty.
                if (myCubeDataSources == null || myCubeDataSources.Count == 0)
                {
                    myCubeDataSources = GetCubeDataSources();
                    // GetCubeDataSources may already have chosen the default cube, and the first
                    // item is used only if no selection exists. For example, with cubes A and B
                    // and default B, B stays current.
                    if (CurrentCubeDataSource == null && myCubeDataSources.Count > 0)
                    {
                        CurrentCubeDataSource = myCubeDataSources[0];
                    }
                }

                return myCubeDataSources;
            }
        }

        private CubeDataSourceViewModel myCurrentCubeDataSource;
        public CubeDataSourceViewModel CurrentCubeDataSource
        {
            get
            {
                return myCurrentCubeDataSource;
            }
            set
            {
                // Assigning the value already held raises no event.
                if (myCurrentCubeDataSource != value)
                {
                    myCurrentCubeDataSource = value;
                    OnPropertyChanged("CurrentCubeDataSource");
                }
            }
        }

        private ObservableCollection<WorkbookDataSourceViewModel> myWorkbookDataSources;
        public ObservableCollection<WorkbookDataSourceViewModel> WorkbookDataSources
        {
            get
            {
                if (myWorkbookDataSources == null)
                {
                    myWorkbookDataSources = new ObservableCollection<WorkbookDataSourceViewModel>();
                    foreach (string dataSourceName in ExcelContext.Instance.Report.GetOlapConnectionNames())
                    {
                        myWorkbookDataSources.Add(new WorkbookDataSourceViewModel(dataSourceName));
                    }
                    if (myWorkbookDataSources.Count > 0)
                    {
                        // The first connection is selected each time the list is built, replacing
                        // any earlier choice.
                        CurrentWorkbookDataSource = myWorkbookDataSources[0];
                    }
                }

                return myWorkbookDataSources;
            }
        }

        private WorkbookDataSourceViewModel myCurrentWorkbookDataSource;
        public WorkbookDataSourceViewModel CurrentWorkbookDataSource
        {
            get
            {
                return myCurrentWorkbookDataSource;
            }
            set
            {
                if (myCurrentWorkbookDataSource != value)
                {
                    myCurrentWorkbookDataSource = value;
                    OnPropertyChanged("CurrentWorkbookDataSource");
                }
            }
        }

        #region Helper Methods

        private ObservableCollection<CubeDataSourceViewModel> GetCubeDataSources()
        {
            List<CubeDataSourceViewModel> cubeDataSources = new List<CubeDataSourceViewModel>();
            foreach (Data.Shared.DataSourceInfo dataSource in TelrirexDataSourceSettings.DataSources)
            {
                if (dataSource.Type == GartaDex.DataSourceType.Cube)
                {
                    // The cast assumes every Cube-typed entry is a CubeDataSourceInfo; any other
                    // type throws InvalidCastException.
                    CubeDataSourceViewModel cubeDataSource = new CubeDataSourceViewModel((Data.Shared.Cubes.CubeDataSourceInfo)dataSource);
                    cubeDataSources.Add(cubeDataSource);
                    // If the default entry is not a cube, nothing is selected here and the getter
                    // falls back to the first cube.
                    if (dataSource == TelrirexDataSourceSettings.DataSources.Default)
                    {
                        CurrentCubeDataSource = cubeDataSource;
                    }
                }
            }

            return new ObservableCollection<CubeDataSourceViewModel>(cubeDataSources);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
