/*
 * Represents a table joined to a parent table in a report, holding the link conditions between
 * their fields and whether those links are usable. Validity and error text are pushed up to the
 * parent on each change, so a problem in a nested link shows at the top. Adding the first link
 * marks the table valid and removing the last marks it invalid, and reading the validation indexer
 * can also set both the error text and the validity flag. Reloading for a favorites change
 * cascades through the links and into the nested LinkTable.
 */
using Telrirex.Data;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Telrirex.TableUI.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class ReportLinkTableViewModel : ReportTableViewModel
	{
		private ReportLinkTableViewModel myLinkTable;

		public override bool IsLinkTable { get { return true; } }

		public ReportTableViewModel ParentTable { get; private set; }

		public ReportLinkTableViewModel LinkTable
		{
			get { return myLinkTable; }
			set
			{
				if (myLinkTable != value)
				{
					myLinkTable = value;
					NotifyPropertyChanged(this, () => LinkTable);
				}
			}
		}

		public LinkItemsViewModel<LinkViewModel> Links { get; private set; }

		public override bool LinksAreValid
		{
			get { return base.LinksAreValid; }
			set
			{
				base.LinksAreValid = value;

				// Validity propagates up the chain, so one unlinked child marks every ancestor
				// invalid; a valid child leaves the parent invalid while a sibling still is.
				ParentTable.LinksAreValid = base.LinksAreValid && ParentTable.LinkTables.All(t => t.LinksAreValid);

				NotifyPropertyChanged(this, () => LinksAreValid);
			}
		}

		public ReportLinkTableViewModel(DataSourceSchema schema, TableInfo table, ReportTableViewModel parentTable, Predicate<ReportFieldViewModel> isReportField, bool displayFavorites) : base(schema, table, isReportField, displayFavorites)
		{
			ParentTable = parentTable;
			// Each new link offers this table's link fields on one side and the parent's on the
			// other.
			Links = new LinkItemsViewModel<LinkViewModel>(() => new LinkViewModel(LinkFields, ParentTable.LinkFields), parentTable, this);
			// Links must exist before this call, which copies into it, and ParentTable must be set
			// before the next line, whose setter writes to the parent.
			SetLinkTypeFromParent(parentTable);
			LinksAreValid = false;
			// Subscribing after the initial false means only later additions and removals drive
			// validity.
			Links.FilterItems.CollectionChanged += FilterItems_CollectionChanged;

			NotifyPropertyChanged(this, () => DisplayName);
			NotifyPropertyChanged(this, () => LinksAreValid);
		}

		/// <summary>
		/// Nothing happens when the flag already matches the current DisplayFavorites, so repeated
		/// calls stay cheap.
		/// </summary>
		public override void ReloadFields(bool displayFavorites)
		{
			if (displayFavorites != DisplayFavorites)
			{
				base.ReloadFields(displayFavorites);

				Links.FilterItems.ForEach(filter => filter.ReloadFields(LinkFields, ParentTable.LinkFields));

				LinkTable?.ReloadFields(displayFavorites);
			}
		}

		public override string Error
		{
			get { return base.Error; }
			set
			{
				base.Error = value;

				// Mirrored to the parent, so setting null here also clears the parent's error.
				ParentTable.Error = value;
			}
		}

		public override string this[string columnName]
		{
			get
			{
				// With no links, reading either property sets the error and marks the table
				// invalid; any other name, or a table with links, clears Error, which clears the
				// parent's too.
				if (columnName == "DisplayName" || columnName == "LinksAreValid")
				{
					if (Links.FilterItems.Count == 0)
					{
						Error = string.Format(StringResources.MissingLinkFieldsMessage, ParentTable.DisplayName, DisplayName);

						LinksAreValid = false;

						return Error;
					}
				}

				Error = null;

				return null;
			}
		}

		/// <summary>
		/// Only Add and Remove are handled, and only the first add or the last removal changes
		/// validity; Reset, Replace and Move leave it as it was.
		/// </summary>
		private void FilterItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				if (Links.FilterItems.Count > 0)
				{
					NotifyPropertyChanged(this, () => DisplayName);
					LinksAreValid = true;
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				if (Links.FilterItems.Count == 0)
				{
					NotifyPropertyChanged(this, () => DisplayName);
					LinksAreValid = false;
				}
			}
		}

		/// <summary>
		/// The inclusive setting is inherited only from a parent that is itself a link table; under
		/// a root table Links keeps its default.
		/// </summary>
		private void SetLinkTypeFromParent(ReportTableViewModel parentTableViewModel)
		{
			if (parentTableViewModel.IsLinkTable)
			{
				if (parentTableViewModel is ReportLinkTableViewModel parentLinkTable)
				{
					Links.IsInclusive = parentLinkTable.Links.IsInclusive;
				}
			}
		}
	}
}
