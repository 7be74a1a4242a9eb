/*
 * Wraps a user-defined cube hierarchy as a member view model. It also holds a view model for each
 * child level, built once in the constructor. Setting IsFavorite pushes the same flag to every
 * level.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Telrirex.Data.Cubes;
using GartaDex;

namespace Telrirex.Browser.ViewModels.Cubes
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class UserHierarchyViewModel : CubeMemberViewModel
    {
        /// <summary>
        /// Filled only in the constructor, with one entry for each child of the hierarchy member,
        /// in the member's child order.
        /// </summary>
        public ObservableCollection<CubeMemberViewModel> Levels { get; private set; }

        /// <summary>
        /// Marks this hierarchy and all of its levels as one of the user's favorites.
        /// </summary>
        public override bool IsFavorite
        {
            get
            {
                return base.IsFavorite;
            }
            // The base flag is set first and the levels next, so handlers of the final IsFavorite
            // notification see the levels already updated.
            set
            {
                base.IsFavorite = value;
                Levels.ForEach(level => level.IsFavorite = value);
                OnPropertyChanged("IsFavorite");
            }
        }

        public UserHierarchyViewModel(string dataSourceName, string companyName, string tableName, string tableDropCaption, CubeMemberInfo userHierarchy) 
            : base(dataSourceName, companyName, tableName, tableDropCaption, userHierarchy)
        {
            Levels = new ObservableCollection<CubeMemberViewModel>();
            foreach (CubeMemberInfo level in userHierarchy.Children)
            {
                CubeMemberViewModel cubeMember = new CubeMemberViewModel(DataSourceName, CompanyName, TableName, TableDropCaption, level);
                Levels.Add(cubeMember);
            }
        }
    }
}
