/*
 * Edits a data source's ADO connection string through the COM Data Link dialog and merges the
 * result into Info.AdoConnectionString. Either entry point opens an edit dialog pre-filled with
 * the stored string, or a new-connection dialog when the stored string is empty. The result is
 * merged by SetConnectionString, which refuses any change to a shared attribute, and the returned
 * COM connection is then released. The dialog object is created on first use and reused for the
 * page's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ADODB;
using Interop.MSDASC;
using Telrirex.Data.Shared.Ado;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class AdoConnectionViewModel : PageViewModel
	{
		#region Constructor

		public AdoConnectionViewModel(AdoDataSourceInfo info, string header, string caption)
			: base(header, caption)
		{
			Info = info;
		}

		#endregion

		#region ShowAdtoPropertiesCommand

		private System.Windows.Input.ICommand myShowAdoPropertiesCommand;

		public System.Windows.Input.ICommand ShowAdoPropertiesCommand
		{
			get
			{
				return myShowAdoPropertiesCommand ??
				       (myShowAdoPropertiesCommand =
					       new Command(executeParameter => ShowAdoProperties(), canExecuteParameter => true));
			}
		}

		#endregion

		#region AdoDialog

		private DataLinks myDataLinkDialog;

		private DataLinks DataLinkDialog
		{
			get
			{
				// Created from the fixed CLSID on first access, then cached, so all prompts share
				// one dialog object.
				return myDataLinkDialog ??
				       (myDataLinkDialog =
					       (DataLinks)
					       Activator.CreateInstance(
						       Marshal.GetTypeFromCLSID(new Guid("2206CDB2-19C1-11D1-89E0-00C04FD7A829"))));
			}
		}

		#endregion

		#region Members

		private AdoDataSourceInfo Info { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Sets the dialog's owner handle before prompting and raises "AdoInfo" only after a merge
		/// that succeeds; a BelroTiaException from the merge reaches the caller once the connection
		/// has been released.
		/// </summary>
		public void ShowAdoPropertiesForm(IntPtr handle)
		{
			DataLinkDialog.hWnd = handle.ToInt32();

			// A null result means the user cancelled, and nothing is changed.
			var connection = !string.IsNullOrEmpty(Info.AdoConnectionString)
				                 ? PromptAdoEditDialog()
				                 : (_Connection)DataLinkDialog.PromptNew();

			if (connection != null)
			{
				try
				{
					SetConnectionString(connection.ConnectionString, connection.Provider);
					OnPropertyChanged("AdoInfo");
				}
				finally
				{
					// Runs even when the merge throws, so the COM connection is never left
					// unreleased.
					Marshal.ReleaseComObject(connection);
				}
			}
		}

		private void ShowAdoProperties()
		{
			var connection = !string.IsNullOrEmpty(Info.AdoConnectionString)
				                 ? PromptAdoEditDialog()
				                 : (_Connection)DataLinkDialog.PromptNew();
			if (connection != null)
			{
				try
				{
					// Merges the edited string into the stored one, checking each shared attribute.
					SetConnectionString(connection.ConnectionString, connection.Provider);
				}
				finally
				{
					Marshal.ReleaseComObject(connection);
				}
			}
		}

		private _Connection PromptAdoEditDialog()
		{
			// The new Connection carries the stored string into the dialog; PromptEdit needs it by
			// ref as object and returns true only when the user confirms.
			var connection =
				new Connection
				{
					ConnectionString = Info.AdoConnectionString
				} as _Connection;

			object objectAdoConn = connection;

			return DataLinkDialog.PromptEdit(ref objectAdoConn) ? connection : null;
		}

		private void SetConnectionString(string connectionString, string provider)
		{
			// On a shared-attribute conflict this clone is assigned back to Info before throwing,
			// replacing values already overwritten in earlier loop passes.
			var previousConnectionString = (AdoConnectionStringSetting) Info.AdoConnectionString.Clone();
			var connection = new AdoConnectionStringSetting(connectionString, false);

			var removed = new List<string>();

			// remove missing parameters newly found in the connection string skipping shared
			foreach (var parameter in Info.AdoConnectionString.Values)
			{
				// Stored name present in the dialog result: a shared one with a different value,
				// e.g. stored A and edited B, throws; otherwise the value is overwritten. Absent
				// and shared throws; absent and not shared is queued for removal.
				if (connection.Values.Contains(parameter.Name))
				{
					if (parameter.Value.Scope == SettingScope.Shared && (string) parameter.Value.Value !=
					    connection.Values[parameter.Name].Value)
					{
						Info.AdoConnectionString = previousConnectionString;
						throw new BelroTiaException(
							string.Format(StringResources.SharedConnectionStringAttributeCannotBeChangedMessage,
							              parameter.Name));
					}

					parameter.Value.Value = connection.Values[parameter.Name].Value;
				}
				else if (parameter.Value.Scope == SettingScope.Shared)
				{
					Info.AdoConnectionString = previousConnectionString;
					throw new BelroTiaException(
						string.Format(StringResources.SharedConnectionStringAttributeCannotBeChangedMessage, parameter.Name));
				}
				else
				{
					removed.Add(parameter.Name);
				}
			}

			if (!AdoShared.ProviderIsSql(provider))
			{
				// don't remove this for SQL as it needs to set it for each connection type
				removed.Add("Trust Server Certificate");
			}

			// Names are removed from both sets, so the add loop below cannot put them back.
			foreach (string name in removed)
			{
				Info.AdoConnectionString.Values.Remove(name);
				connection.Values.Remove(name);
			}

			// add the missed parameters
			foreach (var item in connection.Values)
			{
				if (!Info.AdoConnectionString.Values.Contains(item.Name))
				{
					Info.AdoConnectionString.Add(item.Name, item.Value, false);
				}
			}

			Info.AdoConnectionString = Info.AdoConnectionString; // Notify that the object contents are changed, not the reference
		}

		#endregion
	}
}
