/*
 * Holds the bindable state for picking a cube data source and one of its cubes, along with a
 * target location and a new-worksheet flag, when setting up a pivot table. The outer view model
 * builds its list of cube sources the first time DataSources is read, taking them from the
 * configured data source settings and preselecting the default or else the first. Each source view
 * model opens its data source only when Cubes is first read, lists the schema's tables and
 * preselects the first one. Both lists are cached after that first read. The notifying setters
 * raise PropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;
using Telrirex.Framework;
using Telrirex.Data;
using GartaDex;
using SharedCubes = Telrirex.Data.Shared.Cubes;
using JetData = Telrirex.Data;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared;
using System.Collections.ObjectModel;
using WinMouse = System.Windows.Input.Mouse;
using WinCursors = System.Windows.Input.Cursors;

namespace Telrirex.Framework.ViewModels
{
    internal class CreatePivotTableViewModel : INotifyPropertyChanged
    {
        private string myTitle;
        /// <summary>
        /// Stays null until DataSources is first read; null is the marker that the list has not
        /// been built yet.
        /// </summary>
        private ObservableCollection<CubeDataSourceViewModel> myDataSources;
        private CubeDataSourceViewModel myCurrentDataSource;
        private string myLocation;
        private bool myIsNewWorksheet;

        public string Title
        {
            get
            {
                return myTitle;
            }
            set
            {
                if (myTitle != value)
                {
                    myTitle = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public ObservableCollection<CubeDataSourceViewModel> DataSources
        {
            get
            {
                if (myDataSources == null)
                {
                    myDataSources = new ObservableCollection<CubeDataSourceViewModel>();
                    // Only entries of cube type are kept, and the cast to the shared cube info
                    // type depends on that type check.
                    foreach (DataSourceInfo info in JetDataSourceSettings.DataSources)
                    {
                        if (info.Type == DataSourceType.Cube)
                        {
                            CubeDataSourceViewModel item = new CubeDataSourceViewModel((SharedCubes.CubeDataSourceInfo)info);
                            myDataSources.Add(item);
                            // Casting both sides to object makes this a reference comparison, so
                            // only the exact instance held as Default is preselected; because it
                            // goes through the CurrentDataSource setter, listeners are notified
                            // during this first read.
                            if ((object)info == (object)JetDataSourceSettings.DataSources.Default)
                            {
                                CurrentDataSource = item;
                            }
                        }
                    }

                    // Fallback when no cube source matched the default: with sources A and B and
                    // neither matching, A becomes current; with no cube sources the current source
                    // stays null.
                    if (CurrentDataSource == null && myDataSources.Count > 0)
                    {
                        CurrentDataSource = myDataSources[0];
                    }
                }
                return myDataSources;
            }
        }

        public CubeDataSourceViewModel CurrentDataSource
        {
            get
            {
                return myCurrentDataSource;
            }
            set
            {
                if (myCurrentDataSource != value)
                {
                    myCurrentDataSource = value;
                    OnPropertyChanged(nameof(CurrentDataSource));
                }
            }
        }

        public string Location
        {
            get
            {
                return myLocation;
            }
            set
            {
                if (myLocation != value)
                {
                    myLocation = value;
                    OnPropertyChanged(nameof(Location));
                }
            }
        }

        public bool IsNewWorksheet
        {
            get
            {
                return myIsNewWorksheet;
            }
            set
            {
                if (myIsNewWorksheet != value)
                {
                    myIsNewWorksheet = value;
                    OnPropertyChanged("NewWorksheet");
                }
            }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    internal class CubeDataSourceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until Cubes is first read, which opens the data source; the built list is then
        /// reused on later reads, even if loading failed partway.
        /// </summary>
        private ObservableCollection<TableInfoViewModel> myCubes;
        private TableInfoViewModel myCurrentCube;

        public string Name
        {
            get
            {
                return Info.Name;
            }
        }

        public ObservableCollection<TableInfoViewModel> Cubes
        {
            get
            {
                if (myCubes == null)
                {
                    myCubes = new ObservableCollection<TableInfoViewModel>();

                    // The wait cursor covers the blocking open and schema read, and the finally
                    // block clears it on both success and failure.
                    WinMouse.OverrideCursor = WinCursors.Wait;
                    try
                    {
                        // The using block disposes the data source once every table has been
                        // wrapped in a view model.
                        using (CubeDataSource dataSource = new CubeDataSource(Info))
                        {
                            dataSource.Open();
                            foreach (JetData.TableInfo cube in dataSource.Schema.Tables)
                            {
                                myCubes.Add(new TableInfoViewModel(cube));
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        WinMouse.OverrideCursor = null;
                    }

                    // Any exception from the open or the schema read is swallowed above, which
                    // keeps only the tables added before it; if none were added, CurrentCube stays
                    // null.
                    if (myCubes.Count > 0)
                    {
                        CurrentCube = myCubes[0];
                    }
                }
                return myCubes;
            }
        }

        public TableInfoViewModel CurrentCube
        {
            get
            {
                return myCurrentCube;
            }
            set
            {
                if (myCurrentCube != value)
                {
                    myCurrentCube = value;
                    OnPropertyChanged(nameof(CurrentCube));
                }
            }
        }

        public SharedCubes.CubeDataSourceInfo Info { get; private set; }

        public CubeDataSourceViewModel(SharedCubes.CubeDataSourceInfo info)
        {
            // A null info is rejected here because Name, ToString and cube loading all read Info
            // without checking.
            Info = info ?? throw new ArgumentNullException(nameof(info));
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the same text as Name, for displays that fall back to ToString.
        /// </summary>
        public override string ToString()
        {
            return Info.Name;
        }
    }
}
