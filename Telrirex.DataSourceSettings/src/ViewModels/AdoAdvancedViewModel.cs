/*
 * Exposes the advanced ADO options of one AdoDataSourceInfo as bindable settings and two commands.
 * Each setting property builds its SettingViewModel on first read, seeds it from the matching Info
 * setting's value and scope, and copies every later edit straight back into Info, so Info is the
 * only state the page writes. Settings whose scope is Shared are flagged IsShared. The literals
 * command opens a window owned by Owner; the NOLOCK information command opens a help page. The two
 * Supports flags are only stored and exposed for the view.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using TalbeTia.UI;
using Telrirex.Data.Shared.Ado;
using Telrirex.DataSourceSettings.Views;
using GartaDex;
using TalbeTia;

namespace Telrirex.DataSourceSettings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class AdoAdvancedViewModel : PageViewModel
	{
		#region Constructor

		/// <summary>
		/// All arguments are only stored, so Info must be non-null before any setting property is
		/// read, because every getter dereferences it.
		/// </summary>
		public AdoAdvancedViewModel(AdoDataSourceInfo info, string header, string caption, bool supportsLiteralConfiguration, bool supportsNoLock, System.Windows.Window owner)
			: base(header, caption)
		{
			Info = info;
			SupportsLiteralConfiguration = supportsLiteralConfiguration;
			SupportsNoLock = supportsNoLock;
			Owner = owner;
		}

		#endregion

		#region TrimTrailingSpaces

		private SettingViewModel<bool> myTrimTailingSpaces;

		/// <summary>
		/// Reading this builds the TrimTrailingSpaces wrapper if needed; the option is enabled only
		/// when the provider supports trimming and the setting is not shared, e.g.
		/// ProviderSupportsTrim true with Scope Shared gives false.
		/// </summary>
		public bool IsTrimTrailingSpacesEnabled => Info.ProviderSupportsTrim && !TrimTrailingSpaces.IsShared;

		public SettingViewModel<bool> TrimTrailingSpaces
		{
			get
			{
				if (myTrimTailingSpaces == null)
				{
					// Value is assigned inside the initializer, before the handler below is
					// attached, so seeding never writes back to Info; later changes made directly
					// to Info are not reflected in this cached wrapper.
					myTrimTailingSpaces = new SettingViewModel<bool>
					                      {
						                      Value = Info.TrimTrailingSpaces.Value,
						                      IsShared = Info.TrimTrailingSpaces.Scope == SettingScope.Shared
					                      };

					// Every edit's new value, e.Value, is copied into Info at once, so no separate
					// save step exists on this page.
					myTrimTailingSpaces.ValueChanging += (sender, e) =>
					                                     {
						                                     Info.TrimTrailingSpaces.Value = e.Value;
					                                     };
				}

				return myTrimTailingSpaces;
			}
		}

		#endregion

		#region CaseSensitive Schema

		private SettingViewModel<bool> myCaseSensitiveSchema;

		public SettingViewModel<bool> CaseSensitiveSchema
		{
			get
			{
				if (myCaseSensitiveSchema == null)
				{
					myCaseSensitiveSchema = new SettingViewModel<bool>
					                        {
						                        Value = Info.CaseSensitiveSchema.Value,
						                        IsShared = Info.CaseSensitiveSchema.Scope == SettingScope.Shared
					                        };

					myCaseSensitiveSchema.ValueChanging += (sender, e) =>
					                                       {
						                                       Info.CaseSensitiveSchema.Value = e.Value;
					                                       };
				}

				return myCaseSensitiveSchema;
			}
		}

		#endregion

		#region Blank == Null

		private SettingViewModel<bool> myBlanksMatchNull;

		public SettingViewModel<bool> BlanksMatchNull
		{
			get
			{
				if (myBlanksMatchNull == null)
				{
					myBlanksMatchNull = new SettingViewModel<bool>
					                    {
						                    Value = Info.BlankFilterMatchesNull.Value,
						                    IsShared = Info.BlankFilterMatchesNull.Scope == SettingScope.Shared
					                    };

					myBlanksMatchNull.ValueChanging += (sender, e) =>
					                                   {
						                                   Info.BlankFilterMatchesNull.Value = e.Value;
					                                   };
				}

				return myBlanksMatchNull;
			}
		}

		#endregion

		#region Command Timeout

		private SettingViewModel<int> myCommandTimeout;

		public SettingViewModel<int> CommandTimeout
		{
			get
			{
				if (myCommandTimeout == null)
				{
					// The timeout is passed through as an int with no range check here; any limits
					// come from SettingViewModel or Info.
					myCommandTimeout = new SettingViewModel<int>
					                   {
						                   Value = Info.CommandTimeout.Value,
						                   IsShared = Info.CommandTimeout.Scope == SettingScope.Shared
					                   };

					myCommandTimeout.ValueChanging += (sender, e) =>
					                                  {
						                                  Info.CommandTimeout.Value = e.Value;
					                                  };
				}

				return myCommandTimeout;
			}
		}

		#endregion

		#region ShowBinaryFieldsInDrilldown

		private SettingViewModel<bool> myShowBinaryFieldsInDrilldown;

		public SettingViewModel<bool> ShowBinaryFieldsInDrilldown {
			get {
				if (myShowBinaryFieldsInDrilldown == null) {
					myShowBinaryFieldsInDrilldown = new SettingViewModel<bool> {
						                     Value = Info.ShowBinaryFieldsInDrilldown.Value,
						                     IsShared = Info.ShowBinaryFieldsInDrilldown.Scope == SettingScope.Shared
					                     };

					myShowBinaryFieldsInDrilldown.ValueChanging += (sender, e) => {
						Info.ShowBinaryFieldsInDrilldown.Value = e.Value;
					};
				}

				return myShowBinaryFieldsInDrilldown;
			}
		}

		#endregion

		#region NOLOCK

		private SettingViewModel<bool> myAddNoLock;

		public SettingViewModel<bool> AddNoLock
		{
			get
			{
				if (myAddNoLock == null)
				{
					// Follows the same pattern, backed by Info.UseNoLockHint.
					myAddNoLock = new SettingViewModel<bool>
					              {
						              Value = Info.UseNoLockHint.Value,
						              IsShared = Info.UseNoLockHint.Scope == SettingScope.Shared
					              };

					myAddNoLock.ValueChanging += (sender, e) =>
					                             {
						                             Info.UseNoLockHint.Value = e.Value;
					                             };
				}

				return myAddNoLock;
			}
		}

		#endregion

		#region ConfigureLiterals

		/// <summary>
		/// Both flags are fixed for the page's lifetime, as they are only set in the constructor.
		/// </summary>
		public bool SupportsLiteralConfiguration { get; }

		public bool SupportsNoLock { get; }

		private ICommand myConfigureLiteralsCommand;

		public ICommand ConfigureLiteralsCommand
		{
			get
			{
				// The command is created once and cached; its can-execute test always returns true
				// and its parameter is ignored.
				return myConfigureLiteralsCommand ??
				       (myConfigureLiteralsCommand =
					       new Command(executeParameter => OpenConfigureLiterals(), canExecuteParameter => true));
			}
		}

		/// <summary>
		/// Only BelroTiaException is shown to the user; any other exception from the
		/// literals window propagates to the caller.
		/// </summary>
		private void OpenConfigureLiterals()
		{
			try
			{
				// Info is passed to the window, so edits made there act directly on this data
				// source.
				ConfigureLiteralsWindow.ShowConfigLiterals(Info, Owner);
			}
			catch (BelroTiaException ex)
			{
				ErrorHandler.ShowError(ex);
			}
		}

		#endregion

		#region AddNoLockInformation

		private ICommand myAddNoLockInformationCommand;

		public ICommand AddNoLockInformationCommand
		{
			get
			{
				// Created once and cached; executing it hands a fixed help address to
				// Process.Start, which opens it through the shell.
				return myAddNoLockInformationCommand ??
				       (myAddNoLockInformationCommand = new Command(() =>
				                                                    {
					                                                    Process.Start("https://help.example/sqlnolock");
				                                                    }));
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Set only in the constructor; every setting wrapper reads and writes through it.
		/// </summary>
		private AdoDataSourceInfo Info { get; set; }

		private System.Windows.Window Owner { get; set; }

		#endregion
	}
}
