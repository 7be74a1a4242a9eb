/*
 * Exposes three display options of a data source, each as a SettingViewModel created on first
 * read. Each wrapper takes its starting value and its shared flag from the matching setting in
 * Info at that moment, and a ValueChanging handler copies every accepted change back. The drop
 * format wrapper holds a DropFormatViewModel, found in the fixed DropFormats list by the stored
 * enum value, and stores only that enum back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// Page for display options: empty tables, record counts and the drop format of schema objects.
    /// Each option writes straight back to Info.
    /// </summary>
    [Obfuscation(Exclude = true)]
    class NavDisplayViewModel : PageViewModel
    {
        #region Fields
        
        /// <summary>
        /// Cached list. DropFormat searches it, so the selected entry is one of these instances.
        /// </summary>
        private IEnumerable<DropFormatViewModel> myDropFormats;
        private SettingViewModel<bool> myDisplayEmptyTables;
        private SettingViewModel<bool> myDisplayTableRecordCount;
        private SettingViewModel<DropFormatViewModel> myDropFormat;

        #endregion

        #region Properties

        public SettingViewModel<Boolean> DisplayEmptyTables
        {
            get
            {
                // The wrapper is seeded once, so later changes made to Info directly are not shown
                // here.
                if (myDisplayEmptyTables == null)
                {
                    myDisplayEmptyTables = new SettingViewModel<Boolean>
                    {
                        Value = Info.DisplayEmptyTables.Value,
                        IsShared = Info.DisplayEmptyTables.Scope == SettingScope.Shared
                    };

                    // ValueChanging fires before the wrapper keeps the new value, so Info already
                    // holds it when the change completes.
                    myDisplayEmptyTables.ValueChanging += (sender, e) => Info.DisplayEmptyTables.Value = e.Value;
                }

                return myDisplayEmptyTables;
            }
        }

        public SettingViewModel<Boolean> DisplayTableRecordCount
        {
            get
            {
                if ( myDisplayTableRecordCount == null )
                {
                    myDisplayTableRecordCount = new SettingViewModel<bool>
                    {
                        Value = Info.DisplayRecordCount.Value,
                        IsShared = Info.DisplayRecordCount.Scope == SettingScope.Shared
                    };

                    // The property name differs from the setting: this flag is saved as
                    // Info.DisplayRecordCount.
                    myDisplayTableRecordCount.ValueChanging += ( sender, e ) => Info.DisplayRecordCount.Value = e.Value;
                }

                return myDisplayTableRecordCount;
            }
        }

        public SettingViewModel<DropFormatViewModel> DropFormat
        {
            get
            {
                if (myDropFormat == null)
                {
                    // First throws if Info.DropFormat holds a value that no entry in DropFormats
                    // matches, so the list must cover every stored format.
                    myDropFormat = new SettingViewModel<DropFormatViewModel>
                    {
                        Value = DropFormats.First(dropFormat => dropFormat.DropFormat == Info.DropFormat),
                        IsShared = Info.DropFormat.Scope == SettingScope.Shared
                    };

                    // Only the enum inside the chosen entry is saved. Its caption stays in the
                    // view model.
                    myDropFormat.ValueChanging += (sender, e) => Info.DropFormat.Value = e.Value.DropFormat;
                }

                return myDropFormat;
            }
        }

        public IEnumerable<DropFormatViewModel> DropFormats
        {
            get
            {
                if (myDropFormats == null)
                {
                    // Built once. These four entries must cover every value Info.DropFormat can
                    // hold.
                    var dropFormats = new List<DropFormatViewModel>
                    {
                        new DropFormatViewModel(NavSchemaObjectDropFormat.Caption, StringResources.CaptionsCaption),
                        new DropFormatViewModel(NavSchemaObjectDropFormat.Name, StringResources.NamesCaption),
                        new DropFormatViewModel(NavSchemaObjectDropFormat.Number, StringResources.NumbersCaption),
                        new DropFormatViewModel(NavSchemaObjectDropFormat.NumberCaption, StringResources.NumbersAndCaptionsCaption)
                    };

                    myDropFormats = dropFormats;
                }

                return myDropFormats;
            }
        }

        /// <summary>
        /// Every getter reads Info on first access, so it must be set before the view binds.
        /// </summary>
        protected NavDataSourceInfoBase Info { get; set; }

        #endregion

        #region Ctors

        public NavDisplayViewModel(NavDataSourceInfoBase info, string header, string caption)
            : base(header, caption)
        {
            this.Info = info;
        }

        #endregion
    }
}
