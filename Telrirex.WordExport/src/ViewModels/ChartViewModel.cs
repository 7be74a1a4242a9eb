/*
 * Holds one chart's name, size, unique name and title, all fixed at construction, plus a selection
 * flag the page binds to. Only IsSelected can change after that, and it raises its change
 * notification only when the new value differs from the stored one.
 */
using System.Reflection;
using GartaDex;

namespace Telrirex.WordExport.ViewModels
{
    /// <summary>
    /// One chart of the workbook on the charts page; the user ticks the ones to export.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class ChartViewModel : ViewModelBase
    {
        private bool myIsSelected;

        public ChartViewModel(string name, double width, double height, string uniqueName, string title)
        {
            Name = name;
            Width = width;
            Height = height;
            UniqueName = uniqueName;
            Title = title;
        }

        public string Name { get; }

        public double Width { get; }

        public double Height { get; }

        public string UniqueName { get; }

        public string Title { get; }

        public bool IsSelected
        {
            get { return myIsSelected; }
            set
            {
                // Assigning the value it already holds raises no notification, so bound views do
                // not react to assignments that change nothing.
                if (myIsSelected != value)
                {
                    myIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
