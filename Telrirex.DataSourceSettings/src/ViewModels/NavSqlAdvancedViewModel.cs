/*
 * Presents a NAV SQL data source's command timeout, multitenant command timeout and NOLOCK hint as
 * setting wrappers for an advanced settings page. Each wrapper is built on first read: its value
 * and shared flag are copied from the info object, and a ValueChanging handler writes every edit
 * back into that object. The wrappers are cached in fields, so the view always binds to the same
 * instance. A separate command opens the NOLOCK help page.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class NavSqlAdvancedViewModel : PageViewModel
	{
		#region Constructor

		/// <summary>
		/// Advanced page for NAV SQL sources; header and caption are fixed instead of passed in.
		/// </summary>
		public NavSqlAdvancedViewModel(NavSqlDataSourceInfo info)
			: base(StringResources.AdvancedDataSourcesSettingsHeader, StringResources.AdvancedCaption)
		{
			// Every wrapper getter dereferences Info on first read, so a null info fails there
			// rather than here.
			Info = info;
		}

		#endregion

		#region Command Timeout

		/// <summary>
		/// Null until CommandTimeout is first read, then reused for the life of this view model.
		/// </summary>
		private SettingViewModel<int> myCommandTimeout;

		public SettingViewModel<int> CommandTimeout
		{
			get
			{
				if (myCommandTimeout == null)
				{
					// Value and IsShared are copied only once; later changes made to Info by other
					// code do not reach this wrapper.
					myCommandTimeout = new SettingViewModel<int>
					                   {
						                   Value = Info.CommandTimeout.Value,
						                   IsShared = Info.CommandTimeout.Scope == SettingScope.Shared
					                   };

					// Edits go straight into Info.CommandTimeout with no range check in this
					// class.
					myCommandTimeout.ValueChanging += (sender, e) =>
					                                  {
						                                  Info.CommandTimeout.Value = e.Value;
					                                  };
				}

				return myCommandTimeout;
			}
		}

		#endregion

		#region Multi-Tenant Command Timeout

		/// <summary>
		/// A separate timeout applies to multitenant sources; both timeouts are exposed, and the
		/// view can use IsMultitenant to choose which one to show.
		/// </summary>
		private SettingViewModel<int> myMultitenantCommandTimeout;

		public SettingViewModel<int> MultitenantCommandTimeout
		{
			get
			{
				if (myMultitenantCommandTimeout == null)
				{
					// Reads MultitenantAppCommandTimeout, which is a separate setting from
					// CommandTimeout, so editing one leaves the other unchanged.
					myMultitenantCommandTimeout = new SettingViewModel<int>
					                              {
						                              Value = Info.MultitenantAppCommandTimeout.Value,
						                              IsShared = Info.MultitenantAppCommandTimeout.Scope == SettingScope.Shared
					                              };

					myMultitenantCommandTimeout.ValueChanging += (sender, e) =>
					                                             {
						                                             Info.MultitenantAppCommandTimeout.Value = e.Value;
					                                             };
				}

				return myMultitenantCommandTimeout;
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
					// Built like the timeouts; this page has no support flag, so the wrapper is
					// offered for every NAV SQL source.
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

		#region AddNoLockInformation

		private ICommand myAddNoLockInformationCommand;

		public ICommand AddNoLockInformationCommand
		{
			get
			{
				// Built on first read from a parameterless action and cached, so repeated bindings
				// share one command.
				return myAddNoLockInformationCommand ??
				       (myAddNoLockInformationCommand = new Command(() =>
				                                                    {
					                                                    // Opens the NOLOCK help page in the default browser.
					                                                    Process.Start("https://help.example/sqlnolock");
				                                                    }));
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Set only by the constructor, so every wrapper writes into the same info object.
		/// </summary>
		private NavSqlDataSourceInfo Info { get; }

		/// <summary>
		/// True for both multitenant SQL and multitenant ADO source types.
		/// </summary>
		public bool IsMultitenant => Info.Type == DataSourceType.NavisionSqlMultitenant || Info.Type == DataSourceType.BusinessCentralSqlMultitenant;

		#endregion
	}
}
