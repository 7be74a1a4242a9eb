/*
 * Builds the display-settings page for an ADO data source: empty tables, record counts, language
 * captions and their group, and how schema object names are formatted. Each setting is a
 * SettingViewModel created on first read from the current value and scope stored in Info. Its
 * ValueChanging handler writes each edit straight back to Info. LoadDisplayLanguages opens a data
 * source built from Info to fill the language list; if that fails, it records an error message,
 * turns captions off and raises the error flag. ResetDisplayLanguageList restores the one-entry
 * list that holds the stored group name.
 */
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Shared.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
   /// <summary>
   /// All settings on this page read from and write to the single AdoDataSourceInfo passed to the
   /// constructor.
   /// </summary>
   [Obfuscation(Exclude = true)]
   internal class AdoDisplayViewModel : PageViewModel
   {
      //
      //********************************************************************
      public SettingViewModel<bool> DisplayEmptyTables
      //********************************************************************
      {
         get
         {
            // The value and IsShared are read from Info only once, when the property is first
            // read; later changes made directly on Info are not picked up.
            if (myDisplayEmptyTables == null)
            {
               myDisplayEmptyTables = new SettingViewModel<bool>
               {
                  Value = ((DataSourceInfo)Info).DisplayEmptyTables.Value,
                  IsShared = ((DataSourceInfo)Info).DisplayEmptyTables.Scope == SettingScope.Shared
               };
               // Reading DisplayRecordCountEnabled here also creates DisplayRecordCount if it does
               // not exist yet.
               myDisplayEmptyTables.ValueChanging += (sender, e) =>
               {
                  // When the record count flag cannot be edited, because the provider lacks record
                  // count support or that setting is shared, the incoming value is replaced with
                  // true before it is stored. Info then always keeps empty tables displayed, even
                  // if false was requested.
                  if (!DisplayRecordCountEnabled)
                  {
                     e.Value = true;
                  }

                  ((DataSourceInfo)Info).DisplayEmptyTables.Value = e.Value;
               };
            }
            return myDisplayEmptyTables;
         }
      }

      //
      //********************************************************************
      public SettingViewModel<bool> DisplayRecordCount
      //********************************************************************
      {
         get
         {
            if (myDisplayRecordCount == null)
            {
               myDisplayRecordCount = new SettingViewModel<bool>
               {
                  Value = ((DataSourceInfo)Info).DisplayRecordCount.Value,
                  IsShared = ((DataSourceInfo)Info).DisplayRecordCount.Scope == SettingScope.Shared
               };
               // Writes each edit straight through; no other setting is checked here.
               myDisplayRecordCount.ValueChanging += (sender, e) =>
               {
                  ((DataSourceInfo)Info).DisplayRecordCount.Value = e.Value;
               };
            }
            return myDisplayRecordCount;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets if the display record count flag can be edited by the user.
      /// </summary>
      //********************************************************************
      //
      public bool DisplayRecordCountEnabled => Info.ProviderSupportsRecordCount && !DisplayRecordCount.IsShared;

      //
      //********************************************************************
      /// <summary>
      /// Gets if the display empty tables flag can be edited by the user.
      /// </summary>
      //********************************************************************
      //
      public bool DisplayEmptyTablesEnabled => Info.ProviderSupportsRecordCount && !DisplayEmptyTables.IsShared;

      //
      //********************************************************************
      public SettingViewModel<bool> EnableLanguageCaptions
      //********************************************************************
      {
         get
         {
            if (myEnableLanguageCaptions == null)
            {
               // Language captions map onto Info.FriendlyNames, so turning them off here changes
               // that setting.
               myEnableLanguageCaptions = new SettingViewModel<bool>
               {
                  Value = Info.FriendlyNames.Value,
                  IsShared = Info.FriendlyNames.Scope == SettingScope.Shared
               };
               myEnableLanguageCaptions.ValueChanging += (sender, e) =>
               {
                  Info.FriendlyNames.Value = e.Value;
               };
            }
            return myEnableLanguageCaptions;
         }
      }

      //
      //********************************************************************
      public SettingViewModel<string> DisplayLanguage
      //********************************************************************
      {
         get
         {
            if (myDisplayLanguage == null)
            {
               // The selected language maps onto Info.FriendlyGroupName. It should match an entry
               // in DisplayLanguages, which starts with only this stored name.
               myDisplayLanguage = new SettingViewModel<string>
               {
                  Value = Info.FriendlyGroupName.Value,
                  IsShared = Info.FriendlyGroupName.Scope == SettingScope.Shared
               };
               myDisplayLanguage.ValueChanging += (sender, e) =>
               {
                  Info.FriendlyGroupName.Value = e.Value;
               };
            }
            return myDisplayLanguage;
         }
      }

      //
      //********************************************************************
      public ObservableCollection<string> DisplayLanguages =>
         myDisplayLanguages ?? (myDisplayLanguages = new ObservableCollection<string>(new string[] { Info.FriendlyGroupName }));
      //********************************************************************

      //
      //********************************************************************
      public SettingViewModel<DisplayFormatViewModel> DisplayFormat
      //********************************************************************
      {
         get
         {
            if (myDisplayFormat == null)
            {
               // Picks the DisplayFormats entry whose format, as a SettingValue, compares equal to
               // Info's current format. First throws InvalidOperationException if no entry
               // matches.
               myDisplayFormat = new SettingViewModel<DisplayFormatViewModel>
               {
                  Value = DisplayFormats.First(f => (SettingValue<SchemaObjectDisplayFormat>)f.DisplayFormat == Info.FriendlyNameDisplayFormat),
                  IsShared = Info.FriendlyNameDisplayFormat.Scope == SettingScope.Shared
               };
               myDisplayFormat.ValueChanging += (sender, e) =>
               {
                  // Stores only the enum value held by the chosen entry, not its caption.
                  Info.FriendlyNameDisplayFormat.Value = e.Value.DisplayFormat;
               };
            }
            return myDisplayFormat;
         }
      }

      //
      //********************************************************************
      public IEnumerable<DisplayFormatViewModel> DisplayFormats
      //********************************************************************
      {
         get
         {
            if (myDisplayFormats == null)
            {
               myDisplayFormats = new List<DisplayFormatViewModel>();
               // Adds one entry for every defined enum value, in the order Enum.GetValues returns
               // them (sorted by underlying value), each with a caption from the overridable
               // GetDisplayFormatCaption.
               foreach (SchemaObjectDisplayFormat value in Enum.GetValues(typeof(SchemaObjectDisplayFormat)))
               {
                  myDisplayFormats.Add(new DisplayFormatViewModel(
                     value, GetDisplayFormatCaption(value)));
               }
            }
            return myDisplayFormats;
         }
      }

      //
      //********************************************************************
      public bool LoadingDisplayLanguagesErrored
      //********************************************************************
      {
         get { return myLoadingDisplayLanguagesErrored; }
         private set
         {
            // PropertyChanged is raised only when the value really changes, so setting the same
            // value again does not notify.
            if (myLoadingDisplayLanguagesErrored != value)
            {
               myLoadingDisplayLanguagesErrored = value;
               OnPropertyChanged(nameof(LoadingDisplayLanguagesErrored));
            }
         }
      }

      //
      //********************************************************************
      public string LoadingDisplayLanguagesErrorMessage
      //********************************************************************
      {
         get { return myLoadingDisplayLanguagesErrorMessage; }
         private set
         {
            // Same rule as the flag above: notifies bindings only on an actual change.
            if (myLoadingDisplayLanguagesErrorMessage != value)
            {
               myLoadingDisplayLanguagesErrorMessage = value;
               OnPropertyChanged(nameof(LoadingDisplayLanguagesErrorMessage));
            }
         }
      }

      //
      //********************************************************************
      public virtual string EnableLanguageCaptionsCaption =>
         StringResources.FriendlyNamesAdoPropertyCaption;
      //********************************************************************

      //
      //********************************************************************
      public virtual string LanguageLabelCaption =>
         StringResources.FriendlyNamesGroupAdoPropertyCaption;
      //********************************************************************

      protected virtual string CaptionsNotInstalledMessage => StringResources.LanguageCaptionsNotFoundMessage;

      //
      //********************************************************************
      private AdoDataSourceInfo Info
      //********************************************************************
      {
         get;
         set;
      }

      //
      //********************************************************************
      public AdoDisplayViewModel(AdoDataSourceInfo info, string header, string caption)
      //********************************************************************
         : base(header, caption)
      {
         // A null info is rejected here, because every setting getter dereferences Info.
         Info = info ?? throw new ArgumentNullException(nameof(info));
      }


      //
      //********************************************************************
      public void LoadDisplayLanguages()
      //********************************************************************
      {
         // The wait cursor covers the whole load, including the error path; the using block
         // restores it even when an exception is caught.
         using (new WpfWaitCursor())
         {
            try
            {
               // The data source is built from the current Info, so connection changes made on
               // other pages take effect, and it is disposed once the groups are read.
               using (AdoDataSource dataSource = (AdoDataSource)JetDataSourceFactory.CreateDataSource(Info))
               {
                  dataSource.Open();
                  // The list is cleared only after Open succeeds, so a failed open leaves the old
                  // entries. If reading the groups fails, the list can be left empty or partly
                  // filled.
                  DisplayLanguages.Clear();
                  dataSource.GetFriendlyNameGroups().ForEach<string>((group) =>
                  {
                     DisplayLanguages.Add(group);
                  });
                  // Tells bindings to re-read the selected language now that the list of choices
                  // has changed.
                  OnPropertyChanged(nameof(DisplayLanguage));
                  LoadingDisplayLanguagesErrored = false;
               }
            }
            catch (Exception ex)
            {
               // A missing friendly-names install gets the overridable
               // CaptionsNotInstalledMessage; any other exception uses the text from
               // GetErrorMessage(false).
               LoadingDisplayLanguagesErrorMessage = (ex is FriendlyNamesNotInstalledException) ?
                  CaptionsNotInstalledMessage :
                  ex.GetErrorMessage(false);
               // Captions are switched off in the view model after a failed load, because no
               // language group could be read.
               EnableLanguageCaptions.Value = false;
               LoadingDisplayLanguagesErrored = true;
            }
         }
      }

      //
      //********************************************************************
      public void ResetDisplayLanguageList()
      //********************************************************************
      {
         // Puts back the single-entry list built the same way as the lazy DisplayLanguages
         // default, so the selection still matches its stored value.
         DisplayLanguages.Clear();
         DisplayLanguages.Add(Info.FriendlyGroupName);
         OnPropertyChanged(nameof(DisplayLanguage));
         LoadingDisplayLanguagesErrored = false;
         // Clears the message as well as the flag; the success path in LoadDisplayLanguages clears
         // only the flag.
         LoadingDisplayLanguagesErrorMessage = string.Empty;
      }

      //
      //********************************************************************
      protected virtual string GetDisplayFormatCaption(SchemaObjectDisplayFormat format)
      //********************************************************************
      {
         // Captions come from string resources, so they follow the UI language. The combined
         // formats put the second part in parentheses: if the resources read "Caption" and "Name",
         // CaptionName gives "Caption (Name)" and NameCaption gives "Name (Caption)".
         switch (format)
         {
            case SchemaObjectDisplayFormat.Caption:
               return StringResources.CaptionCaption;

            case SchemaObjectDisplayFormat.Name:
               return StringResources.NameCaption;

            case SchemaObjectDisplayFormat.CaptionName:
               return string.Format("{0} ({1})", StringResources.CaptionCaption, StringResources.NameCaption);

            case SchemaObjectDisplayFormat.NameCaption:
               return string.Format("{0} ({1})", StringResources.NameCaption, StringResources.CaptionCaption);

            default:
               // Any enum value not handled above falls back to the description declared on the
               // enum member.
               return EnumUtility.GetDescriptionFromValue(format);
         }
      }

      /// <summary>
      /// These backing fields stay null until their properties are first read; the getters create
      /// them and cache them for the life of the view model.
      /// </summary>
      private List<DisplayFormatViewModel> myDisplayFormats;
      private ObservableCollection<string> myDisplayLanguages;
      private bool myLoadingDisplayLanguagesErrored;
      private string myLoadingDisplayLanguagesErrorMessage;
      private SettingViewModel<bool> myDisplayEmptyTables;
      private SettingViewModel<bool> myDisplayRecordCount;
      private SettingViewModel<DisplayFormatViewModel> myDisplayFormat;
      private SettingViewModel<bool> myEnableLanguageCaptions;
      private SettingViewModel<string> myDisplayLanguage;
   }
}
