/*
 * Wraps a data-source table as a view model that builds its field lists lazily and tracks whether
 * its child link tables are valid. AllFields is the root list: NormalFields filters AllFields,
 * LinkFields filters NormalFields, and SpecialFields derives sum or flow fields from AllFields, so
 * reading one empty list can rebuild the lists it depends on. ReloadFields clears the cached lists
 * when the favourites mode changes, then passes the change to link tables and filter rows, which
 * rebuild from fresh lists on their next read. Link tables push their validity and error text into
 * this class, and it recomputes its own validity whenever LinkTables changes. Identity rests on a
 * Guid created in the constructor.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using Telrirex.Data;
using Telrirex.Data.Nav;
using System.Reflection;
using FieldInfo = Telrirex.Data.FieldInfo;

namespace Telrirex.TableUI.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class ReportTableViewModel : ViewModelBase, IFilterableViewModel, IDataErrorInfo
	{
		/// <summary>
		/// These backing fields stay null until first read; ReloadFields resets the four field
		/// lists to null, while the link table list is created once and kept.
		/// </summary>
		private ObservableCollection<ReportFieldViewModel> myAllFields;
		private ObservableCollection<ReportFieldViewModel> myNormalFields;
		private ObservableCollection<ReportFieldViewModel> mySpecialFields;
		private ObservableCollection<ReportFieldViewModel> myLinkFields;
		private ObservableCollection<ReportLinkTableViewModel> myLinkTables;

		public virtual string DisplayName { get { return DataSourceTable.Caption; } }

		public virtual string TableId { get { return DataSourceTable.ToString(); } }

		public virtual bool IsLinkTable { get { return false; } }

		/// <summary>
		/// Fields are built lazily; setting a collection to null makes the next read rebuild it
		/// from current settings.
		/// </summary>
		public ObservableCollection<ReportFieldViewModel> AllFields
		{
			get
			{
				if (myAllFields == null)
				{
					myAllFields = new ObservableCollection<ReportFieldViewModel>(GetAllFields());
				}
				
				return myAllFields;
			}
			// The setter raises a change notification, so nulling the list makes bindings read it
			// again, and that read rebuilds it.
			private set
			{
				myAllFields = value;

				NotifyPropertyChanged(this, () => AllFields);
			}
		}

		public ObservableCollection<ReportFieldViewModel> NormalFields
		{
			get
			{
				// Built from AllFields, so it holds the same field view model instances rather
				// than new ones; for Nav tables only Normal and FlowFilter class fields remain.
				return myNormalFields ?? (myNormalFields = new ObservableCollection<ReportFieldViewModel>(GetNormalFields()));
			}
			private set
			{
				myNormalFields = value;

				NotifyPropertyChanged(this, () => NormalFields);
			}
		}

		public ObservableCollection<ReportFieldViewModel> SpecialFields
		{
			get
			{
				// Link tables offer numeric sum fields; other tables offer flow fields in this
				// slot.
				return mySpecialFields ?? (mySpecialFields = IsLinkTable ? new ObservableCollection<ReportFieldViewModel>(GetSumFields()) : new ObservableCollection<ReportFieldViewModel>(GetFlowFields()));
			}
			private set
			{
				mySpecialFields = value;

				NotifyPropertyChanged(this, () => SpecialFields);
			}
		}

		public ObservableCollection<ReportFieldViewModel> LinkFields
		{
			get
			{
				return myLinkFields ?? (myLinkFields = new ObservableCollection<ReportFieldViewModel>(GetLinkFields()));
			}
			private set
			{
				myLinkFields = value;

				NotifyPropertyChanged(this, () => LinkFields);
			}
		}

		public ObservableCollection<ReportLinkTableViewModel> LinkTables
		{
			get
			{
				return myLinkTables ?? (myLinkTables = new ObservableCollection<ReportLinkTableViewModel>());
			}
		}

		public Predicate<ReportFieldViewModel> IsReportField { get; private set; }

		public FilterItemsViewModel<FilterViewModel> Filters { get; private set; }

		public TableInfo DataSourceTable { get; set; }

		public DataSourceSchema DataSourceSchema { get; set; }

		public virtual Guid Id { get; protected set; }

		/// <summary>
		/// Starts true, so a table without link tables counts as valid.
		/// </summary>
		bool myLinksAreValid = true;
		public virtual bool LinksAreValid
		{
			get { return myLinksAreValid; }
			set
			{
				myLinksAreValid = value;

				// Setting false keeps any existing error text; only true clears it.
				if(value == true)
				{
					Error = null;
				}

				NotifyPropertyChanged(this, () => LinksAreValid);
			}
		}

		protected bool DisplayFavorites { get; set; }

		public ReportTableViewModel(DataSourceSchema schema, TableInfo table, Predicate<ReportFieldViewModel> isReportField, bool displayFavorites)
		{
			Id = Guid.NewGuid();
			DataSourceTable = table;
			DataSourceSchema = schema;
			DisplayFavorites = displayFavorites;
			IsReportField = isReportField;
			// The lambda reads AllFields each time a filter row is created, so new rows see
			// whichever list is current at that moment.
			Filters = new FilterItemsViewModel<FilterViewModel>(() => new FilterViewModel(AllFields));
			LinkTables.CollectionChanged += LinkTables_CollectionChanged;
		}

		public virtual string Error { get; set; }

		public virtual string this[string columnName]
		{
			get
			{
				// Only this column reports Error; link tables set it here through their own Error
				// setter.
				if (columnName == "LinksAreValid")
					return Error;

				return null;
			}
		}

		void LinkTables_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// A table returns to valid when every remaining link table is valid, including when
			// the last one is removed.
			if (LinkTables.All(t => t.LinksAreValid))
				LinksAreValid = true;
		}

		public virtual void ReloadFields(bool displayFavorites)
		{
			// Calling again with the same mode does nothing, and that also applies to each link
			// table's own check.
			if (displayFavorites != DisplayFavorites)
			{
				DisplayFavorites = displayFavorites;

				//Reload fields in all the collections
				AllFields = null;
				// The lists are nulled before link tables reload, because their link rows read
				// ParentTable.LinkFields, which then rebuilds from the new NormalFields.
				NormalFields = null;
				SpecialFields = null;
				LinkFields = null;

				//Reload the link fields since they depend on our normal fields
				LinkTables.ForEach(t => t.ReloadFields(displayFavorites));

				//Reload filter fields
				Filters.FilterItems.ForEach(filter => filter.ReloadFilterFields(AllFields));
			}
		}

		IEnumerable<ReportFieldViewModel> GetAllFields()
		{
			var notBinary = new List<FieldInfo>();
			notBinary.AddRange(DataSourceTable.Fields);

			// Favourites filtering applies only when the table has at least one favourite;
			// otherwise all fields show.
			var shouldDisplayFavorites = DisplayFavorites && DataSourceTable.HasFavoritedField;

			// Binary fields are always excluded; results are sorted by display name.
			return notBinary.Where(field => !DataSourceSchema.FieldIsBinary(field) && (!shouldDisplayFavorites || field.IsFavorite)).Select(field => CreateReportField(field)).OrderBy(field => field.DisplayName);
		}

		IEnumerable<ReportFieldViewModel> GetNormalFields()
		{
			// For example, a Nav field of class FlowField is in AllFields but not in NormalFields,
			// so it can never become a link field.
			if (DataSourceTable is NavTableInfo)
				return AllFields.Where(field => ((NavFieldInfo)field.DataSourceField).Class == NavFieldClass.Normal || ((NavFieldInfo)field.DataSourceField).Class == NavFieldClass.FlowFilter);

			return AllFields.Select(field => field);
		}

		IEnumerable<ReportFieldViewModel> GetLinkFields()
		{
			if (DataSourceTable is NavTableInfo)
				return NormalFields.Where(field => ((NavFieldInfo)field.DataSourceField).Class == NavFieldClass.Normal && ((NavFieldInfo)field.DataSourceField).Type != NavFieldType.BLOB && ((NavFieldInfo)field.DataSourceField).Type != NavFieldType.OtherNotIncluded);

			// For non-Nav tables date fields cannot be link fields.
			return NormalFields.Where(field => !DataSourceSchema.FieldIsDate(field.DataSourceField));
		}

		IEnumerable<ReportFieldViewModel> GetSumFields()
		{
			// Each numeric field gets a new sum field view model with its own Id, so sum fields
			// are separate objects from the AllFields entries and compare by Id.
			return AllFields.Where(field => DataSourceSchema.FieldIsNumeric(field.DataSourceField)).Select(field => new ReportLinkSumFieldViewModel(this, field.DataSourceField));
		}

		IEnumerable<ReportFieldViewModel> GetFlowFields()
		{
			if(DataSourceTable is NavTableInfo)
				return AllFields.Where(field => ((NavFieldInfo)field.DataSourceField).Class == NavFieldClass.FlowField).Select(field => new ReportFlowFieldViewModel(this, field.DataSourceField, DisplayFavorites));

			return new List<ReportFieldViewModel> { }; 
		}

		ReportFieldViewModel CreateReportField(FieldInfo field)
		{
			// Link tables create link fields, whose default header also names the table.
			if (!IsLinkTable)
				return new ReportFieldViewModel(this, field);

			return new ReportLinkFieldViewModel(this, field);
		}

		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Two view models over the same TableInfo stay different tables because each has its own
		/// Id, and the type check keeps a link table from ever equalling a plain table.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			var other = (ReportTableViewModel)obj;

			return Id == other.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}

}
