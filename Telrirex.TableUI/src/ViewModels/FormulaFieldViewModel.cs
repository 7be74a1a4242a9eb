namespace Telrirex.TableUI.ViewModels
{
    using System.Reflection;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Shared;
    using Shared.Resources;

    /// <summary>
    /// Encapsulates formula fields.
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class FormulaFieldViewModel : ViewModelBase, IColumnViewModel, IDataErrorInfo
    {
        private string myHeader;
        private bool myIsDropLineVisible;
        private string myFormula;
        private bool myIsIntellisenseOpen;

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        /// <value>The formula.</value>
        public string Formula
        {
            get
            {
                return myFormula;
            }
            set
            {
                if (value != myFormula)
                {
                    myFormula = value;
                    this.NotifyPropertyChanged(this, () => Formula);
                    this.NotifyPropertyChanged(this, () => DisplayName);
                    this.NotifyPropertyChanged(this, () => HasFormula);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is intellisense open.
        /// </summary>
        /// <value><c>true</c> if this instance is intellisense open; otherwise, <c>false</c>.</value>
        public bool IsIntellisenseOpen
        {
            get
            {
                return myIsIntellisenseOpen;
            }
            set
            {
                if (myIsIntellisenseOpen != value)
                {
                    // Opening is blocked when no other columns exist, but the change is still
                    // announced so the binding falls back to false.
                    if (!value || ColumnHeaders.Any())
                    {
                        // Only permit the intellisense to open if there are columns with which to reference.
                        myIsIntellisenseOpen = value;
                    }
                    this.NotifyPropertyChanged(this, () => IsIntellisenseOpen);
                    this.NotifyPropertyChanged(this, () => ColumnHeaders);
                }
            }
        }

        /// <summary>
        /// Gets the headers of all columns except this one.
        /// </summary>
        /// <value>The column headers.</value>
        public IEnumerable<string> ColumnHeaders
        {
            get
            {
                // This assumes Columns is set; with a null collection, enumeration throws.
                return from column in Columns where !ReferenceEquals(column, this) select column.Header;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormulaFieldViewModel"/> class.
        /// </summary>
        public FormulaFieldViewModel()
        {
            ResetHeader();
        }

        /// <summary>
        /// Determines whether [is header unique] [the specified column].
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>
        /// 	<c>true</c> if [is header unique] [the specified column]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsHeaderUnique(IColumnViewModel column)
        {
            // Headers count as duplicates after trimming and comparing with IsEquivalentTo. A null
            // Columns collection is treated as unique.
            return Columns == null || Columns.FirstOrDefault(f => f.Header.Trim().IsEquivalentTo(column.Header.Trim()) && !f.Equals(column)) == null;
        }

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>The header.</value>
        public string Header
        {
            get
            {
                return myHeader;
            }
            set
            {
                if (value != myHeader)
                {
                    string oldValue = myHeader;
                    myHeader = value;
                    // The old and new values are passed with the notification so that listeners
                    // can react to the rename.
                    NotifyPropertyChanged(this, "Header", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(Formula))
                {
                    // Formulas of 15 or more characters are cut to their first 15, so a
                    // 20-character formula shows as 15 characters plus "...".
                    if (Formula.Length >= 15)
                    {
                        return $"{Formula.Substring(0, 15)}...";
                    }
                    return $"{Formula}...";
                }
                return StringResources.TableBuilderNewFormulaCaption;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a formula.
        /// </summary>
        /// <value><c>true</c> if this instance has formula; otherwise, <c>false</c>.</value>
        public bool HasFormula
        {
            get
            {
                return !string.IsNullOrEmpty(Formula);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is drop line visible].
        /// </summary>
        /// <value><c>true</c> if [is drop line visible]; otherwise, <c>false</c>.</value>
        public bool IsDropSeparatorVisible
        {
            get
            {
                return myIsDropLineVisible;
            }
            set
            {
                if (myIsDropLineVisible != value)
                {
                    myIsDropLineVisible = value;
                    this.NotifyPropertyChanged(this, () => IsDropSeparatorVisible);
                }
            }
        }

        /// <summary>
        /// Resets to default header
        /// </summary>
        public void ResetHeader()
        {
            Header = StringResources.TableBuilderFormulaHeaderCaption;
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <value></value>
        /// <returns>An error message indicating what is wrong with this object. The default is an empty string ("").</returns>
        public string Error
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <returns>The error message for the property. The default is an empty string ("").</returns>
        /// <param name="columnName">The name of the property whose error message to get. </param>
        public string this[string columnName]
        {
            get 
            {
                // These validation keys must match the bound property names exactly.
                if (columnName == "HasFormula" && !HasFormula)
                {
                    return StringResources.TableBuilderNoFormulaMessage;
                }
                if (columnName == "Header" && !IsHeaderUnique(this))
                {
                    return string.Format(StringResources.TableBuilderUniqueHeadersMessage, Header, System.Environment.NewLine);
                }
                return null; 
            }
        }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>The columns.</value>
        public ObservableCollection<IColumnViewModel> Columns
        {
            get;
            set;
        }
    }
}
