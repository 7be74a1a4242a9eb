/*
 * View models for the columns of a report table, each tied to one data source field of a
 * ReportTableViewModel. The base type takes its default header from the field's display name,
 * treats two instances as equal when they share a table and field, and reports a header that
 * clashes with another entry in Columns as a validation error. The link variant builds its default
 * header from the field and table names. The flow and link-sum variants each hold a filter list
 * whose new entries draw their fields from the owning table, and they compare by Id, so two
 * columns on the same field stay distinct.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Nav;
using System.Reflection;
using GartaDex;
using GartaDex.Resources;
using TalbeTia.UI.ViewModels;
using FieldInfo = Telrirex.Data.FieldInfo;

namespace Telrirex.TableUI.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class ReportFieldViewModel : ViewModelBase, ICloneable, IColumnViewModel, IDataErrorInfo, ISchemaObjectViewModel
	{
		string myHeader;
		bool myIsDropLineVisible;

		public string FieldId
		{
			get { return DataSourceField.ToString(); }
		}

		public virtual Guid Id { get; protected set; }

		public ReportTableViewModel Table { get; protected set; }

		public FieldInfo DataSourceField { get; set; }

		/// <summary>
		/// A given id must be a GUID string, since new Guid throws on any other format; ResetHeader
		/// runs last because derived overrides may read Table and DataSourceField.
		/// </summary>
		public ReportFieldViewModel(ReportTableViewModel table, FieldInfo field, string id = null)
		{
			Table = table;
			DataSourceField = field;

			Id = id == null ? Guid.NewGuid() : new Guid(id);

			ResetHeader();
		}

		public virtual void ReloadFields(bool displayFavorites)
		{

		}

		public virtual string Header
		{
			get { return myHeader; }
			set
			{
				if (myHeader != value)
				{
					var oldVal = myHeader;

					myHeader = value;

					// The old and new values are passed so listeners see both sides of the change.
					NotifyPropertyChanged(this, nameof(Header), oldVal, value);
				}
			}
		}

		public string DisplayName
		{
			get { return DataSourceField.DisplayName; }
		}

		public bool HasFormula { get { return false; } }

		public bool IsDropSeparatorVisible
		{
			get { return myIsDropLineVisible; }
			set
			{
				if(myIsDropLineVisible != value)
				{
					myIsDropLineVisible = value;
					NotifyPropertyChanged(this, () => IsDropSeparatorVisible);
				}
			}
		}

		public ObservableCollection<IColumnViewModel> Columns { get; set; }

		public string Error { get; set; }

		/// <summary>
		/// Only Header is validated; any other column name yields no error.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				if (columnName == nameof(Header) && !IsHeaderUnique(this))
					return string.Format(StringResources.TableBuilderUniqueHeadersMessage, Header, Environment.NewLine);

				return null;
			}
		}

		public virtual void ResetHeader()
		{
			Header = DisplayName;
		}

		/// <summary>
		/// When Columns is null the whole expression is null, so the header counts as unique; the
		/// column itself is excluded through Equals, so for the base type another column on the
		/// same table and field is excluded too.
		/// </summary>
		bool IsHeaderUnique(IColumnViewModel column)
		{
			return Columns?.FirstOrDefault(f => f.Header.Trim().IsEquivalentTo(column.Header.Trim()) && !f.Equals(column)) == null;
		}

		/// <summary>
		/// The clone gets a fresh Id, but base equality ignores Id, so the clone still equals the
		/// original.
		/// </summary>
		public virtual object Clone()
		{
			return new ReportFieldViewModel(Table, DataSourceField)
			{
				Header = Header,
				Id = Guid.NewGuid()
			};
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			var other = (ReportFieldViewModel)obj;

			return Table.Equals(other.Table) && FieldId == other.FieldId;
		}

		public override int GetHashCode()
		{
			// Combines the same two values Equals compares, keeping equal instances in the same
			// hash bucket.
			return 0 ^ Table.GetHashCode() ^ FieldId.GetHashCode();
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}


	[Obfuscation(Exclude = true)]
	internal class ReportFlowFieldViewModel : ReportFieldViewModel, IFilterableViewModel
	{
		public FilterItemsViewModel<FilterViewModel> Filters { get; protected set; }

		bool DisplayFavorites { get; set; }

		public ReportFlowFieldViewModel(ReportTableViewModel table, FieldInfo field, bool displayFavorites, string id = null) : base(table, field, id)
		{
			DisplayFavorites = displayFavorites;

			// The factory runs for each new filter, so every filter gets the table's flow-filter
			// fields as they are at that moment.
			Filters = new FilterItemsViewModel<FilterViewModel>(() => new FilterViewModel(GetAvailableFlowFilterFields()));
		}

		/// <summary>
		/// Only when this column's own field is a NavFieldInfo are the table's fields narrowed to
		/// those of class FlowFilter; otherwise filters get an empty list.
		/// </summary>
		IEnumerable<ReportFieldViewModel> GetAvailableFlowFilterFields()
		{
			if(DataSourceField is NavFieldInfo)
				return Table.AllFields.Where(field => ((NavFieldInfo)field.DataSourceField).Class == NavFieldClass.FlowFilter);

			return new List<ReportFieldViewModel>();
		}

		/// <summary>
		/// Existing filters are pointed at a freshly computed field list rather than rebuilt, so
		/// their settings survive.
		/// </summary>
		public override void ReloadFields(bool displayFavorites)
		{
			DisplayFavorites = displayFavorites;

			Filters.FilterItems.ForEach(filter => filter.ReloadFilterFields(GetAvailableFlowFilterFields()));

			NotifyPropertyChanged(this, () => Filters);
		}

		public override object Clone()
		{
			// DisplayFavorites is carried over, and each filter item is cloned so the copy's
			// filters change independently of the original's.
			var clone = new ReportFlowFieldViewModel(Table, DataSourceField, DisplayFavorites)
			{
				Header = Header,
				Id = Guid.NewGuid()
			};

			foreach (var item in Filters.FilterItems)
			{
				var cloneItem = item.Clone() as FilterViewModel;

				clone.Filters.FilterItems.Add(cloneItem);
			}

			return clone;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			var other = (ReportFlowFieldViewModel)obj;

			// Identity is the Id alone, so a clone, which gets a new Id, never equals its source.
			return Id == other.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			return Header;
		}
	}


	[Obfuscation(Exclude = true)]
	internal class ReportLinkFieldViewModel : ReportFieldViewModel
	{
		public ReportLinkFieldViewModel(ReportTableViewModel table, FieldInfo field, string id = null) : base(table, field, id) { }

		public override object Clone()
		{
			return new ReportLinkFieldViewModel(Table, DataSourceField)
			{
				Header = Header,
				Id = Guid.NewGuid()
			};
		}

		public override void ResetHeader()
		{
			Header = string.Format(StringResources.LinkFieldDefaultHeader, DisplayName, Table.DisplayName);
		}
	}


	[Obfuscation(Exclude = true)]
	internal class ReportLinkSumFieldViewModel : ReportLinkFieldViewModel, IFilterableViewModel
	{
		public FilterItemsViewModel<FilterViewModel> Filters { get; protected set; }

		public ReportLinkSumFieldViewModel(ReportTableViewModel table, FieldInfo field, string id = null) : base(table, field, id)
		{
			// By this point the base constructor has already applied the link header through
			// ResetHeader; this line replaces it with the link-sum form.
			Header = string.Format(StringResources.LinkSumDefaultHeader, DisplayName, Table.DisplayName);

			Filters = new FilterItemsViewModel<FilterViewModel>(() => new FilterViewModel(Table.AllFields));
		}

		public override void ReloadFields(bool displayFavorites)
		{
			Filters.FilterItems.ForEach(filter => filter.ReloadFilterFields(Table.AllFields));

			NotifyPropertyChanged(this, () => Filters);
		}

		public override object Clone()
		{
			var clone = new ReportLinkSumFieldViewModel(Table, DataSourceField)
			{
				Header = Header,
				Id = Guid.NewGuid()
			};

			foreach (var item in Filters.FilterItems)
			{
				var cloneItem = item.Clone() as FilterViewModel;

				clone.Filters.FilterItems.Add(cloneItem);
			}

			return clone;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			var other = (ReportLinkSumFieldViewModel)obj;

			return Id == other.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			return Header;
		}
	}

}
