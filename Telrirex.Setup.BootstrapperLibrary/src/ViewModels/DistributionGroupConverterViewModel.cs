/*
 * Turns group models into view models for a setup page that lists distribution groups and their
 * members. SetDistributionGroups replaces the whole list with new group and user view models built
 * from the models' IDs and names, and DisplayDistributionGroups gives the view a filtered copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
	[Obfuscation(Exclude = true)]
	class DistributionGroupUserViewModel : ViewModelBase
	{
		public long UserId { get; set; }
		public string UserName { get; set; }

		public DistributionGroupUserViewModel(long id, string userName)
		{
			UserId = id;
			UserName = userName;
		}
	}

	[Obfuscation(Exclude = true)]
	class DistributionGroupViewModel : ViewModelBase
	{
		private List<DistributionGroupUserViewModel> myUsers;

		public long GroupId { get; set; }
		public string Name { get; }
		public List<DistributionGroupUserViewModel> Users
		{
			get
			{
				// The list is created on first access, so Users is never null, even before the
				// constructor fills it.
				if (myUsers == null)
					myUsers = new List<DistributionGroupUserViewModel>();
				return myUsers;
			}
		}

		public DistributionGroupViewModel(long id, string name, IEnumerable<DistributionGroupUserViewModel> users)
		{
			GroupId = id;
			Name = name;
			// The users sequence is enumerated here; when called from SetDistributionGroups, this
			// is where the per-user projection actually runs.
			Users.AddRange(users);
		}
	}

	[Obfuscation(Exclude = true)]
	class DistributionGroupConverterViewModel : ConfigurationPageViewModelBase
	{
		private const string DistributionGroupConversionLinkRef = "https://go.vendor.example/distribution-group-support";
		private List<DistributionGroupViewModel> myDistributionGroups;

		public List<DistributionGroupViewModel> DistributionGroups
		{
			get
			{
				if (myDistributionGroups == null)
					myDistributionGroups = new List<DistributionGroupViewModel>();
				return myDistributionGroups;
			}
		}
		public List<DistributionGroupViewModel> DisplayDistributionGroups
		{
			// Builds a new list on each read, leaving out any group whose name IsEquivalentTo the
			// fixed name; the stored list is untouched.
			get { return DistributionGroups.Where(d => !d.Name.IsEquivalentTo("jet∞")).ToList(); }
		}
		public override int PageOrder => 40;

		public DistributionGroupConverterViewModel(string header, string text, Variables<string> engineVariables) : base(header, text, BootstrapperResources.DistributionGroupConversionLinkMessage, DistributionGroupConversionLinkRef, engineVariables)
		{
			IsRequiredFieldsTagVisible = false;
		}

		public void SetDistributionGroups(IEnumerable<GroupModel> distributionGroups)
		{
			// Clearing first makes a second call replace the groups rather than append, and the
			// same list instance is kept.
			DistributionGroups.Clear();
			DistributionGroups.AddRange(distributionGroups.Select(g => new DistributionGroupViewModel(g.GroupId, g.Name, g.Users.Select(u => new DistributionGroupUserViewModel(u.UserId, u.Name)))));
		}
		public override bool IsNextEnabled => true;
	}
}
