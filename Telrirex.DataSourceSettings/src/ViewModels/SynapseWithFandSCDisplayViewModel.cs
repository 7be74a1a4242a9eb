/*
 * Backs the Display page of the data source settings. Each setting is wrapped lazily in a
 * SettingViewModel seeded from the shared Info object, and a ValueChanging handler writes every
 * edit straight back to Info. The language list starts as a single placeholder built from the
 * stored group name. LoadDisplayLanguages opens the data source and fills the list with every
 * resource culture, sorted by display name; on failure it records an error and turns captions off.
 * ResetDisplayLanguageList restores the placeholder. DisplayFormat and DisplayFormats together
 * keep the Caption format from appearing as a choice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.SynapseWithFandSC;
using Telrirex.Data.Shared.SynapseWithFandSC;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class SynapseWithFandSCDisplayViewModel : PageViewModel
    {
        #region Instance Fields

        /// <summary>
        /// Built once by DisplayFormats and reused afterwards; it holds every display format except
        /// Caption.
        /// </summary>
        List<DisplayFormatViewModel> myDisplayFormats;

        /// <summary>
        /// Created lazily by DisplayLanguages and then cleared and refilled rather than replaced,
        /// so a view bound to it sees each change through collection notifications.
        /// </summary>
        private ObservableCollection<CultureViewModel> myDisplayLanguages;
        /// <summary>
        /// Error state of the last language load, exposed through properties whose setters notify
        /// only when the value really changes.
        /// </summary>
        private bool myLoadingDisplayLanguagesErrored;
        private string myLoadingDisplayLanguagesErrorMessage;
        /// <summary>
        /// Each SettingViewModel field below is created on the first read of its property and then
        /// cached, so its starting value reflects Info at that moment rather than at construction.
        /// </summary>
        private SettingViewModel<bool> myDisplayEmptyTables;
        private SettingViewModel<bool> myDisplayRecordCount;
        private SettingViewModel<DisplayFormatViewModel> myDisplayFormat;
        private SettingViewModel<bool> myEnableLanguageCaptions;
        private SettingViewModel<CultureViewModel> myDisplayLanguage;
        #endregion

        #region Properties

        public SettingViewModel<bool> DisplayEmptyTables
        {
            get
            {
                if (myDisplayEmptyTables == null)
                {
                    myDisplayEmptyTables = new SettingViewModel<bool>
                    {
                        Value = Info.DisplayEmptyTables.Value,
                        IsShared = Info.DisplayEmptyTables.Scope == SettingScope.Global
                    };
                    // When the record count option can't be edited here, because the provider
                    // lacks record count support or that setting is global, the event argument is
                    // overwritten with true and Info receives true, so unticking the box still
                    // stores true.
                    myDisplayEmptyTables.ValueChanging += (sender, e) =>
                    {
                        if (!DisplayRecordCountEnabled)
                        {
                            e.Value = true;
                        }

                        Info.DisplayEmptyTables.Value = e.Value;
                    };
                }

                return myDisplayEmptyTables;

            }
        }

        public SettingViewModel<bool> DisplayRecordCount
        {
            get
            {
                if (myDisplayRecordCount == null)
                {
                    myDisplayRecordCount = new SettingViewModel<bool>
                    {
                        Value = Info.DisplayRecordCount.Value,
                        IsShared = Info.DisplayRecordCount.Scope == SettingScope.Global,
                    };
                    // Each edit is written straight to Info as it happens, with no check.
                    myDisplayRecordCount.ValueChanging += (sender, e) =>
                    {
                        Info.DisplayRecordCount.Value = e.Value;
                    };
                }

                return myDisplayRecordCount;
            }
        }

        /// <summary>
        /// Editable only when the provider supports record counts and the setting isn't global; for
        /// example, supported but global gives false. Reading DisplayRecordCount here creates that
        /// setting if it doesn't exist yet.
        /// </summary>
        public bool DisplayRecordCountEnabled
        {
            get { return Info.ProviderSupportsRecordCount && !DisplayRecordCount.IsShared; }
        }

        public bool DisplayEmptyTablesEnabled
        {
            get { return Info.ProviderSupportsRecordCount && !DisplayEmptyTables.IsShared; }
        }
        public SettingViewModel<bool> EnableLanguageCaptions
        {
            get
            {
                if (myEnableLanguageCaptions == null)
                {
                    // Maps to Info.FriendlyNames; LoadDisplayLanguages also sets this to false
                    // when loading fails.
                    myEnableLanguageCaptions = new SettingViewModel<bool>
                                                   {
                                                       Value = Info.FriendlyNames.Value,
                                                       IsShared = Info.FriendlyNames.Scope == SettingScope.Global,
                                                   };
                    myEnableLanguageCaptions.ValueChanging += (sender, e) => { Info.FriendlyNames.Value = e.Value; };
                }

                return myEnableLanguageCaptions;
            }
        }

        public SettingViewModel<CultureViewModel> DisplayLanguage
        {
            get
            {
                if (myDisplayLanguage == null)
                {
                    // First throws if no culture's Name equals the stored group name, and the
                    // placeholder added by DisplayLanguages is built from that same stored name to
                    // give it something to match. The result is cached, so later reloads of the
                    // list don't rebuild it.
                    myDisplayLanguage = new SettingViewModel<CultureViewModel>
                                            {
                                                Value =
                                                    DisplayLanguages.First(
                                                        a =>
                                                        a.Name ==
                                                        Info.
                                                        FriendlyGroupName.Value),
                                                IsShared =
                                                    Info.FriendlyGroupName.
                                                    Scope == SettingScope.Global,
                                            };
                    // A selection whose Name is null or empty is not stored, which leaves the
                    // previous group name in Info.
                    myDisplayLanguage.ValueChanging +=
                        (sender, e) =>
                        { if (!string.IsNullOrEmpty(e.Value.Name)) Info.FriendlyGroupName.Value = e.Value.Name; };
                }

                return myDisplayLanguage;
            }
        }

        public ObservableCollection<CultureViewModel> DisplayLanguages
        {
            get
            {
                if (myDisplayLanguages == null)
                {
                    // Before the Display Languages are validated, we should put in a place holder language
                    // object that contains the language that's stored in the settings.  That way if and when
                    // validation fails, there's at least a computable value that the viewmodel can use.
                    myDisplayLanguages = new ObservableCollection<CultureViewModel>
                                             {
                                                 new CultureViewModel(new CultureInfo(Info.FriendlyGroupName))
                                             };
                }

                return myDisplayLanguages;
            }
        }
        public SettingViewModel<DisplayFormatViewModel> DisplayFormat
        {
            get
            {
                if (myDisplayFormat == null)
                {
                    // Caption isn't in DisplayFormats, so a stored Caption is shown as Name;
                    // without this mapping First would find no entry and throw. Any other stored
                    // format selects its own entry.
                    myDisplayFormat = new SettingViewModel<DisplayFormatViewModel>
                                          {
                                              Value =
                                                  Info.FriendlyNameDisplayFormat ==
                                                  SchemaObjectDisplayFormat.Caption
                                                      ? DisplayFormats.First(
                                                          f =>
                                                          f.DisplayFormat ==
                                                          SchemaObjectDisplayFormat.Name)
                                                      : DisplayFormats.First(
                                                          f =>
                                                          f.DisplayFormat ==
                                                          Info.FriendlyNameDisplayFormat),
                                              IsShared =
                                                  Info.FriendlyNameDisplayFormat.
                                                  Scope == SettingScope.Global,
                                          };
                    // Because Caption can't be picked from the list, this handler never writes
                    // Caption back to Info.
                    myDisplayFormat.ValueChanging +=
                        (sender, e) =>
                        { Info.FriendlyNameDisplayFormat.Value = e.Value.DisplayFormat; };
                }

                return myDisplayFormat;
            }
        }

        public IEnumerable<DisplayFormatViewModel> DisplayFormats
        {
            get
            {
                if (myDisplayFormats == null)
                {
                    myDisplayFormats = new List<DisplayFormatViewModel>();
                    // Each enum value except Caption gets an entry, in the order Enum.GetValues
                    // returns them, with its text from the overridable GetDisplayFormatCaption.
                    foreach (SchemaObjectDisplayFormat format in Enum.GetValues(typeof(SchemaObjectDisplayFormat)))
                    {
                        if (format != SchemaObjectDisplayFormat.Caption)
                            myDisplayFormats.Add(new DisplayFormatViewModel(format, GetDisplayFormatCaption(format)));
                    }
                }
                return myDisplayFormats;
            }
        }
        /// <summary>
        /// This caption, LanguageLabelCaption and CaptionsNotInstalledMessage are virtual, so a
        /// derived page can supply different resource text.
        /// </summary>
        public virtual string EnableLanguageCaptionsCaption
        {
            get
            {
                return StringResources.FriendlyNamesAdoPropertyCaption;
            }
        }

        public virtual string LanguageLabelCaption
        {
            get
            {
                return StringResources.FriendlyNamesGroupAdoPropertyCaption;
            }
        }
        /// <summary>
        /// The setter is private, so only LoadDisplayLanguages and ResetDisplayLanguageList change
        /// this value.
        /// </summary>
        public bool LoadingDisplayLanguagesErrored
        {
            get
            {
                return myLoadingDisplayLanguagesErrored;
            }
            private set
            {
                if (myLoadingDisplayLanguagesErrored != value)
                {
                    myLoadingDisplayLanguagesErrored = value;
                    OnPropertyChanged(nameof(LoadingDisplayLanguagesErrored));
                }
            }
        }

        public string LoadingDisplayLanguagesErrorMessage
        {
            get
            {
                return myLoadingDisplayLanguagesErrorMessage;
            }
            private set
            {
                if (myLoadingDisplayLanguagesErrorMessage != value)
                {
                    myLoadingDisplayLanguagesErrorMessage = value;
                    OnPropertyChanged(nameof(LoadingDisplayLanguagesErrorMessage));
                }
            }
        }
        protected virtual string CaptionsNotInstalledMessage
        {
            get
            {
                return StringResources.LanguageCaptionsNotFoundMessage;
            }
        }
        /// <summary>
        /// The settings object shared with the other pages; the constructor sets it once and
        /// rejects null.
        /// </summary>
        private SynapseWithFandSCDataSourceInfo Info { get; set; }
        #endregion

        #region Constructor

        public SynapseWithFandSCDisplayViewModel(SynapseWithFandSCDataSourceInfo info, string header, string caption)
            : base(header, caption)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            Info = info;
        }

        #endregion

        #region Operations

        /// <summary>
        /// Shows a wait cursor until the method returns, whether it succeeds or fails.
        /// </summary>
        public void LoadDisplayLanguages()
        {
            using (new WpfWaitCursor())
            {
                try
                {
                    // The data source is opened before the list is cleared, so a connection or
                    // missing-captions failure leaves the current list untouched. The data source
                    // is disposed at the end of the block.
                    using (var dataSource = (SynapseWithFandSCDataSource)JetDataSourceFactory.CreateDataSource(Info, false))
                    {
                        dataSource.Open();

                        DisplayLanguages.Clear();
                        var culturesToDisplay = new List<CultureViewModel>();
                        // Each culture reported by ResourceUtility becomes a CultureViewModel, and
                        // the list is sorted by DisplayName before it is added to the existing
                        // collection.
                        foreach (var culture in new List<CultureInfo>(ResourceUtility.GetResourceCultures()))
                        {
                            culturesToDisplay.Add( new CultureViewModel(culture));
                        }
                        DisplayLanguages.AddRange(new ObservableCollection<CultureViewModel>(
                            from o in culturesToDisplay
                            orderby o.DisplayName
                            select o));
                        // DisplayLanguage is announced again so bound views re-read the selection
                        // against the new list; its cached value is not rebuilt.
                        OnPropertyChanged(nameof(DisplayLanguage));
                        LoadingDisplayLanguagesErrored = false;
                    }
                }
                catch (Exception e)
                {
                    // The message is set before the flag, so a view reacting to
                    // LoadingDisplayLanguagesErrored already finds the text. A missing-captions
                    // failure gets its own message, and any other exception supplies its error
                    // message.
                    LoadingDisplayLanguagesErrorMessage = e is FriendlyNamesNotInstalledException
                                                              ? CaptionsNotInstalledMessage
                                                              : e.GetErrorMessage();
                    // Captions are switched off after any failure, including a failure to open the
                    // data source.
                    EnableLanguageCaptions.Value = false;
                    LoadingDisplayLanguagesErrored = true;
                }
            }
        }

        /// <summary>
        /// Undoes a load, successful or failed, by putting back the single placeholder built from
        /// the stored group name and clearing both error properties.
        /// </summary>
        public void ResetDisplayLanguageList()
        {
            DisplayLanguages.Clear();
            DisplayLanguages.Add(new CultureViewModel(new CultureInfo(Info.FriendlyGroupName)));
            OnPropertyChanged(nameof(DisplayLanguage));
            LoadingDisplayLanguagesErrored = false;
            LoadingDisplayLanguagesErrorMessage = string.Empty;
        }

        /// <summary>
        /// Caption and Name come straight from resources, and the combined formats join the two as
        /// "first (second)": CaptionName yields CaptionCaption followed by NameCaption in
        /// parentheses. Any other value falls back to the enum description from EnumUtility.
        /// </summary>
        protected virtual string GetDisplayFormatCaption(SchemaObjectDisplayFormat format)
        {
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
                    return EnumUtility.GetDescriptionFromValue(format);
            }
        }
        #endregion

    }

}
