/*
 * Code-behind for a modal dialog where the user searches identities, moves results into a
 * selection list, can change the search domain and then confirms or closes. The constructor sets a
 * new AddUsersWindowViewModel as DataContext, and every handler works through that view model; the
 * buttons get the identity they act on from their CommandParameter. Save is enabled only once at
 * least one identity is selected. The domain picker gets the current domain plus a domain tree
 * that is looked up on the first pick and cached in a field for later picks.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using TalbeTia.UI.Windows;
using Telrirex.Configuration.Console.ViewModels;
using GartaDex;
using GartaDex.DomainManagement;

namespace Telrirex.Configuration.Console.Views
{
	/// <summary>
	///     Interaction logic for AddUsersWindow.xaml
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal partial class AddUsersWindow : JetWindow
	{
		/// <summary>
		/// Cache for GetDomainTree; it stays null until the first domain pick, and stays null after
		/// that if the lookup finds no tree, so the lookup then runs again on the next pick.
		/// </summary>
		private ActiveDirectoryDomainTree myActiveDirectoryDomainTree;

		/// <summary>
		/// This cast relies on the constructor's DataContext; if DataContext is replaced with
		/// another type, every handler here throws.
		/// </summary>
		public AddUsersWindowViewModel ViewModel => (AddUsersWindowViewModel) DataContext;

		#region Constructors

		public AddUsersWindow()
		{
			InitializeComponent();
			DataContext = new AddUsersWindowViewModel();
			SearchBox.Focus();
		}
		#endregion

		#region Command event handlers

		private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// A true DialogResult is what lets the code that called ShowDialog tell Save apart
			// from CloseCommand, which closes without setting it.
			DialogResult = true;
			Close();
		}

		private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Save stays disabled while no identity is selected.
			e.CanExecute = ViewModel.SelectedIdentities.Any();
		}

		#endregion

		#region Ui element event handlers

		private void ClearSearchResultsButton_Click(object sender, EventArgs e)
		{
			ViewModel.ClearSearchResults();
			SearchBox.Focus();
		}

		private void SelectIdentityButton_Click(object sender, EventArgs e)
		{
			IdentityViewModel identity = (IdentityViewModel) ((Button) sender).CommandParameter;
			// The placeholder item that stands for "no results" is never added to the selection,
			// but focus still goes back to the search box.
			if (!identity.IsNoResultsModel)
			{
				ViewModel.SelectResult(identity);
			}

			SearchBox.Focus();
		}

		private void RemoveIdentityButton_Click(object sender, EventArgs e)
		{
			Button button = (Button) sender;
			ViewModel.RemoveResult((IdentityViewModel) button.CommandParameter);
			SearchBox.Focus();
		}

		private void SelectDomain_Click(object sender, EventArgs e)
		{
			// The picker is opened with the current domain and the cached tree, and it is owned by
			// this window.
			SelectDomainControl selectDomainControl = new SelectDomainControl(ViewModel.SelectedDomain, GetDomainTree())
			{
				Owner = this
			};
			var dialogResult = selectDomainControl.ShowDialog();
			// ShowDialog returns a nullable bool, so only an explicit true applies the pick; a
			// cancel or a null result keeps the old domain.
			if (dialogResult == true)
			{
				ViewModel.SelectedDomain = selectDomainControl.ViewModel.SelectedDomain.Name;
			}
		}
		#endregion

		private ActiveDirectoryDomainTree GetDomainTree()
		{
			if (myActiveDirectoryDomainTree == null)
			{
				JetActiveDirectorySearcher searcher = new JetActiveDirectorySearcher();

				// Only the first tree returned is used; an empty result gives null.
				myActiveDirectoryDomainTree = searcher.GetAdDomainTrees().FirstOrDefault();
			}

			return myActiveDirectoryDomainTree;
		}
	}
}
