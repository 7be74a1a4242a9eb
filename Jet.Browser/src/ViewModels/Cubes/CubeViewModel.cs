/*
 * Presents a cube as a table view model by splitting its members into a measure tree and a field
 * list. Measures lazily builds measure wrappers, grouped under named folders, and subscribes to
 * each one. On that first build it also numbers every measure and field into the flat AllItems
 * list. GetFields supplies the user hierarchies and the levels of the other hierarchies, and
 * subscribes to them too. When a measure's IsFavorite changes, Field_PropertyChanged updates the
 * matching folder's flag and clears the FavoriteMeasures cache, which is rebuilt from Measures on
 * the next read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared;
using Telrirex.Drilldown;
using Telrirex.Framework;
using Telrirex.Services.Shared.Models;
using GartaDex;
using System.Collections.ObjectModel;

namespace Telrirex.Browser.ViewModels.Cubes
{
    [Obfuscation(Exclude = true)]
    internal class CubeViewModel : TableViewModel
    {
        #region Variables and Properties
        /// <summary>
        /// Built once, on the first read of Measures. Holds folder view models and the measures
        /// that have no folder name, in display order.
        /// </summary>
        private ObservableCollection<object> myMeasures;
        /// <summary>
        /// Cache of the favorites tree. It is set to null whenever a measure's favorite flag
        /// changes, so the next read rebuilds it.
        /// </summary>
        private ObservableCollection<object> myFavoriteMeasures;

        /// <summary>
        /// Override Measures to only return the measures from the cube.
        /// </summary>
        public new ObservableCollection<object> Measures
        {
            get
            {
                // The collection is assigned before it is filled, so SetFieldIndexes below can
                // read Measures again without re-entering this block. Sorting by folder descending
                // before GroupBy fixes the folder order, because GroupBy keeps keys in first-seen
                // order. Measures without a folder name are added loose, at the point where their
                // group falls.
                if (myMeasures == null)
                {
                    // Initialize the collection of measures.
                    myMeasures = new ObservableCollection<object>();

                    // Get all the measures in the table; organized by folder.
                    var measures = from folder in (from measure in Table.Fields.Cast<CubeMemberInfo>()
                                                   where measure.MemberType == MemberType.Measure
                                                   orderby measure.Folder descending
                                                   select measure).GroupBy(measure => measure.Folder)
                                   select new { Folder = folder.Key, Measures = folder };

                    // Loop through all the folders.
                    foreach (var folder in measures)
                    {
                        // Wrap in a quickview folder.
                        CubeMeasureFolderViewModel viewModel = new CubeMeasureFolderViewModel(folder.Folder);

                        // Loop through all the measures.
                        foreach (CubeMemberInfo measure in folder.Measures)
                        {
                            // Wrap in a quickview measure.
                            CubeMeasureViewModel measureViewModel = new CubeMeasureViewModel(DataSourceName, CompanyName, Name, DropCaption, measure);

                            // Listen to any property changes that happen.
                            measureViewModel.PropertyChanged += Field_PropertyChanged;

                            // If the folder is empty (no folder name) then just add them directly.
                            if (string.IsNullOrEmpty(folder.Folder))
                            {
                                myMeasures.Add(measureViewModel);
                            }
                            else
                            {
                                viewModel.Measures.Add(measureViewModel);
                            }
                        }

                        // Only add the folder itself when it has a name.
                        if (!string.IsNullOrEmpty(folder.Folder))
                        {
                            // Add the folder.
                            myMeasures.Add(viewModel);
                        }
                    }

                    // Initialize the AllItems collection.
                    SetFieldIndexes();
                }
                return myMeasures;
            }
        }

        /// <summary>
        /// Override Measures to only return the measures from the cube that are favorited.
        /// </summary>
        public ObservableCollection<object> FavoriteMeasures
        {
            get
            {
                if (myFavoriteMeasures == null)
                {
                    myFavoriteMeasures = new ObservableCollection<object>();
                    // The list is rebuilt from Measures, so it reflects the current favorite
                    // flags. Folder entries are fresh copies, but the measures inside them are the
                    // same instances as in Measures.
                    foreach (object folderObject in Measures)
                    {
                        // Only show folders that have been favorited by the user.
                        if (folderObject is CubeMeasureFolderViewModel)
                        {
                            CubeMeasureFolderViewModel folder = folderObject as CubeMeasureFolderViewModel;

                            // Wrap in a quickview folder.
                            CubeMeasureFolderViewModel measureFolder = new CubeMeasureFolderViewModel(folder.DisplayName);
                            // folder.IsFavorite is computed from the children, so the copy is
                            // flagged favorite exactly when at least one child is.
                            measureFolder.SetFavorite(folder.IsFavorite);

                            // Example: a folder with measures A, B and C where only B is favorite
                            // yields a copy holding just B. A folder with no favorite child is
                            // left out entirely.
                            if (folder.IsFavorite)
                            {
                                foreach (CubeMeasureViewModel child in folder.Measures)
                                {
                                    // Only show measures in or outside folders who have been 
                                    // favorited by the user.
                                    if (child.IsFavorite)
                                    {
                                        measureFolder.Measures.Add(child);
                                    }
                                }
                                myFavoriteMeasures.Add(measureFolder);
                            }
                        }
                        else
                        {
                            CubeMeasureViewModel measureViewModel = folderObject as CubeMeasureViewModel;
                            if (measureViewModel.IsFavorite)
                            {
                                myFavoriteMeasures.Add(measureViewModel);
                            }
                        }
                    }
                }
                return myFavoriteMeasures;
            }
            // Only UpdateFavoriteFolders sets this, and only to null. Raising the change makes
            // bound views read the getter again and get a rebuilt list.
            private set
            {
                myFavoriteMeasures = value;
                OnPropertyChanged("FavoriteMeasures");
            }
        }

        /// <summary>
        /// Flat list of folders, measures, fields and hierarchy levels in Index order.
        /// SetFieldIndexes fills it once, on the first build of Measures, and nothing clears it.
        /// </summary>
        public ObservableCollection<ISelectableItem> AllItems { get; set; }
        #endregion Variables and Properties

        #region Constructors
        public CubeViewModel(TableInfo cube, string dataSourceName, string companyName)
            : base(cube, dataSourceName, companyName)
        {
            AllItems = new ObservableCollection<ISelectableItem>();
        }
        #endregion Constructors

        /// <summary>
        /// Each read returns a new command that does nothing and can never execute, so the cube
        /// itself offers no drilldown.
        /// </summary>
        public override DrilldownCommand DrilldownCommand
        {
            get { return new DrilldownCommand(() => { }, arg => false); }
        }

        #region Protected methods
        /// <summary>
        /// The returned list holds user hierarchies by display name, then levels whose parent is a
        /// non-user hierarchy, also by display name. Levels of user hierarchies are not listed
        /// here; they live in each UserHierarchyViewModel's Levels. The busy flag is cleared in the
        /// finally block even if building the list throws.
        /// </summary>
        protected override List<FieldViewModel> GetFields()
        {
            OnIsBusy(true);
            try
            {
                List<FieldViewModel> viewModels = new List<FieldViewModel>();

                IEnumerable<UserHierarchyViewModel> hierarchies = Table.Fields.Cast<CubeMemberInfo>()
                                                                             .Where(field => field.MemberType == MemberType.Hierarchy && field.HierarchyType == HierarchyType.User)
                                                                             .OrderBy(field => field.DisplayName)
                                                                             .Select(field => new UserHierarchyViewModel(DataSourceName, CompanyName, Name, DropCaption, field));

                viewModels.AddRange(hierarchies.ToList());

                IEnumerable<FieldViewModel> levels = Table.Fields.Cast<CubeMemberInfo>()
                                                                 .Where(field =>
                                                                     field.MemberType == MemberType.Level &&
                                                                     (field.Parent.MemberType == MemberType.Hierarchy
                                                                     && field.Parent.HierarchyType != HierarchyType.User)
                                                                 )
                                                                 .OrderBy(field => field.DisplayName)
                                                                 .Select(field => new CubeMemberViewModel(DataSourceName, CompanyName, Name, DropCaption, field));

                viewModels.AddRange(levels.ToList());

                // Bind:
                viewModels.ForEach(field =>
                    {
                        // These subscriptions carry each field's favorite changes and busy state
                        // up to this table.
                        field.PropertyChanged += Field_PropertyChanged;
                        field.IsBusy += Field_IsBusy;
                    });

                FieldsLoaded = true;
                return viewModels;
            }
            finally
            {
                OnIsBusy(false);
            }
        }
        /// <summary>
        /// Only IsFavorite changes are intercepted. The base handler still runs for every change,
        /// after the favorites update.
        /// </summary>
        protected override void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFavorite")
            {
                // A sender that is not a measure becomes null here, and UpdateFavoriteFolders
                // ignores it.
                UpdateFavoriteFolders(sender as CubeMeasureViewModel);
            }
            base.Field_PropertyChanged(sender, e);
        }
        #endregion Protected methods

        #region Private methods
        private void UpdateFavoriteFolders(CubeMeasureViewModel measure)
        {
            // Reset the favorites list.
            if (measure != null)
            {
                // Folders are matched by display name against the measure's Folder. A loose
                // measure finds no folder, because unnamed folders are never added, so only the
                // cache reset below applies to it.
                CubeMeasureFolderViewModel folder = Measures.FirstOrDefault(measureFolder => measureFolder is CubeMeasureFolderViewModel && ((CubeMeasureFolderViewModel)measureFolder).DisplayName == measure.Folder) as CubeMeasureFolderViewModel;
                if (folder != null)
                {
                    if (measure.IsFavorite)
                    {
                        folder.SetFavorite(true);
                    }
                    else
                    {
                        // Example: unfavoriting the last favorite measure in a folder of three
                        // gives a count of 0, so the folder is cleared. If another child is still
                        // a favorite, the folder stays marked.
                        int numberOfFavoritesInFolder = folder.Measures.Count(m => m.IsFavorite);
                        if (numberOfFavoritesInFolder == 0)
                        {
                            folder.SetFavorite(false);
                        }
                    }
                }
                // Clears the cache and raises the change, so FavoriteMeasures is rebuilt on its
                // next read.
                FavoriteMeasures = null;
            }
        }


        /// <summary>
        /// Number all fields and measures so that they can be ordered properly.
        /// </summary>
        private void SetFieldIndexes()
        {
            // Indexes are assigned depth first: each folder or hierarchy, then its children.
            // Example: Measures holding folder F with two measures, plus a loose measure M, gives
            // F=0, its measures 1 and 2, and M=3; the first field then gets 4.
            int index = 0;
            foreach (ISelectableItem value in Measures)
            {
                value.Index = index++;
                AllItems.Add(value);
                if (value is CubeMeasureFolderViewModel)
                {
                    foreach (CubeMeasureViewModel viewModel in (value as CubeMeasureFolderViewModel).Measures)
                    {
                        viewModel.Index = index++;
                        AllItems.Add(viewModel);
                    }
                }
            }

            // Every field must implement ISelectableItem for this loop. CubeMemberViewModel and
            // UserHierarchyViewModel both do.
            foreach (ISelectableItem value in Fields)
            {
                value.Index = index++;
                AllItems.Add(value);
                if (value is UserHierarchyViewModel)
                {
                    // The levels of a user hierarchy come directly after their hierarchy. This
                    // matches GetFields, which leaves them out of the top-level list.
                    foreach (CubeMemberViewModel viewModel in (value as UserHierarchyViewModel).Levels)
                    {
                        viewModel.Index = index++;
                        AllItems.Add(viewModel);
                    }
                }
            }
        }
        #endregion Private methods
    }
}
