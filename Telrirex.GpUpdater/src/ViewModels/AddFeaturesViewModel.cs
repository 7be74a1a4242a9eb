/*
 * Holds a set of on/off feature choices, a file path and a running flag for data binding. Each is
 * exposed as a property whose setter stores the new value and calls OnPropertyChanged with the
 * property's own name, but only when the value actually differs. The properties share no state and
 * do not constrain each other, so any rule linking them lives outside this class. The constructor
 * turns on every feature choice through the setters.
 */
using System.Reflection;
using GartaDex;

namespace Telrirex.GpUpdater.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class AddFeaturesViewModel : ViewModelBase
    {
        /// <summary>
        /// The backing fields start at false and null and are written only through their property
        /// setters, so every change after construction passes the equality check and the
        /// notification step.
        /// </summary>
        private bool myAddFriendlyNames;
        private bool myAddDateTable;
        private bool myAddViews;
        private bool myAddTableRelationships;
        private bool myUseDefaultTableRelationships;
        private string myTableRelationshipsFilePath;
        private bool myAddAllUsersRole;
        private bool myAddTelrirexEssentialsRole;
        private bool myAddGpReportingRoles;
        private bool myIsRunning;

        public bool AddFriendlyNames
        {
            get => myAddFriendlyNames;
            set
            {
                // Setting true while the field is already true returns without calling
                // OnPropertyChanged, so repeated writes of the same value raise no notification.
                if (myAddFriendlyNames != value)
                {
                    myAddFriendlyNames = value;
                    // The name is passed as a string literal, so renaming the property also means
                    // changing this string, or listeners will watch a name that is never raised.
                    OnPropertyChanged("AddFriendlyNames");
                }
            }
        }

        public bool AddDateTable
        {
            get => myAddDateTable;
            set
            {
                if (myAddDateTable != value)
                {
                    myAddDateTable = value;
                    OnPropertyChanged("AddDateTable");
                }
            }
        }

        public bool AddViews
        {
            get => myAddViews;
            set
            {
                if (myAddViews != value)
                {
                    myAddViews = value;
                    OnPropertyChanged("AddViews");
                }
            }
        }

        public bool AddTableRelationships
        {
            get => myAddTableRelationships;
            set
            {
                if (myAddTableRelationships != value)
                {
                    myAddTableRelationships = value;
                    OnPropertyChanged("AddTableRelationships");
                }
            }
        }

        /// <summary>
        /// This value is stored independently of AddTableRelationships and
        /// TableRelationshipsFilePath, so turning AddTableRelationships off leaves it unchanged.
        /// </summary>
        public bool UseDefaultTableRelationships
        {
            get => myUseDefaultTableRelationships;
            set
            {
                if (myUseDefaultTableRelationships != value)
                {
                    myUseDefaultTableRelationships = value;
                    OnPropertyChanged("UseDefaultTableRelationships");
                }
            }
        }

        public string TableRelationshipsFilePath
        {
            get => myTableRelationshipsFilePath;
            set
            {
                // Comparison is by string value, and null differs from empty, so switching between
                // the two still raises a change.
                if (myTableRelationshipsFilePath != value)
                {
                    myTableRelationshipsFilePath = value;
                    OnPropertyChanged("TableRelationshipsFilePath");
                }
            }
        }

        public bool AddAllUsersRole
        {
            get => myAddAllUsersRole;
            set
            {
                if (myAddAllUsersRole != value)
                {
                    myAddAllUsersRole = value;
                    OnPropertyChanged("AddAllUsersRole");
                }
            }
        }

        public bool AddTelrirexEssentialsRole
        {
            get => myAddTelrirexEssentialsRole;
            set
            {
                if (myAddTelrirexEssentialsRole != value)
                {
                    myAddTelrirexEssentialsRole = value;
                    OnPropertyChanged("AddTelrirexEssentialsRole");
                }
            }
        }

        public bool AddGpReportingRoles
        {
            get => myAddGpReportingRoles;
            set
            {
                if (myAddGpReportingRoles != value)
                {
                    myAddGpReportingRoles = value;
                    OnPropertyChanged("AddGpReportingRoles");
                }
            }
        }

        /// <summary>
        /// Nothing in this class sets IsRunning, so it stays false after construction until outside
        /// code changes it.
        /// </summary>
        public bool IsRunning
        {
            get => myIsRunning;
            set
            {
                if (myIsRunning != value)
                {
                    myIsRunning = value;
                    OnPropertyChanged("IsRunning");
                }
            }
        }

        /// <summary>
        /// Every feature starts selected, including the default relationships.
        /// TableRelationshipsFilePath starts as null.
        /// </summary>
        public AddFeaturesViewModel()
        {
            // Each assignment goes through its setter, and every field starts false, so each of
            // these eight lines raises one change notification. IsRunning and the file path keep
            // their defaults.
            AddDateTable = true;
            AddFriendlyNames = true;
            AddTableRelationships = true;
            AddViews = true;
            UseDefaultTableRelationships = true;
            AddAllUsersRole = true;
            AddTelrirexEssentialsRole = true;
            AddGpReportingRoles = true;
        }
    }
}
