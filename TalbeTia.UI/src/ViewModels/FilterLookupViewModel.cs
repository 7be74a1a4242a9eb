using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GartaDex;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// The values a filter can be picked from (one row each, the first column being the value) and
    /// the filter text built from the picked rows.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class FilterLookupViewModel : ViewModelBase
    {
        private string myValue;
        private readonly List<string> myKeys = new List<string>();

        public string Value
        {
            get => myValue;
            set
            {
                if (myValue != value)
                {
                    myValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public StringCollection Headers { get; }

        /// <summary>
        /// The rows as shown: their columns joined with tabs.
        /// </summary>
        public List<string> Rows { get; } = new List<string>();

        /// <summary>
        /// Set when the rows are in the order of their values, so that adjacent rows make a range.
        /// </summary>
        public bool IsSorted { get; }

        public FilterLookupViewModel(string value, object[,] values, StringCollection headers, bool isSorted)
        {
            myValue = value;
            Headers = headers ?? new StringCollection();
            IsSorted = isSorted;

            if (values != null)
            {
                for (int row = values.GetLowerBound(0); row <= values.GetUpperBound(0); row++)
                {
                    var columns = Enumerable.Range(values.GetLowerBound(1), values.GetLength(1)).Select(column => ValueToString(values[row, column])).ToList();
                    myKeys.Add(columns.FirstOrDefault() ?? string.Empty);
                    Rows.Add(string.Join("\t", columns));
                }
            }
        }

        /// <summary>
        /// Sets Value from the picked rows: "first..last" for adjacent rows of sorted values, else the
        /// values joined with "|"; an empty value is written ''.
        /// </summary>
        public void SelectRows(IEnumerable<int> rowIndexes)
        {
            var indexes = rowIndexes.OrderBy(index => index).ToList();
            if (indexes.Count == 0)
                return;

            bool contiguous = IsSorted && indexes.Count > 1 && indexes.Last() - indexes.First() == indexes.Count - 1;
            Value = contiguous
                ? Quote(myKeys[indexes.First()]) + ".." + Quote(myKeys[indexes.Last()])
                : string.Join("|", indexes.Select(index => Quote(myKeys[index])));
        }

        private static string Quote(string value) => string.IsNullOrEmpty(value) ? "''" : value;

        /// <summary>
        /// Dates as filter dates, anything else as invariant text.
        /// </summary>
        public static string ValueToString(object value)
        {
            return value is DateTime date ? date.DateToString() : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
