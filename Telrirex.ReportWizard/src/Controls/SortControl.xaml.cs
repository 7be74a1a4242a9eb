/*
 * Code-behind for one sort row view that exposes three dependency properties a parent view can
 * bind: the directions to choose from, the chosen direction and whether sorting is enabled. The
 * properties only store values; the row's behaviour comes from whatever is bound to them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using TalbeTia.UI.Controls;
using Telrirex.ReportWizard.ViewModels;

namespace Telrirex.ReportWizard.Controls
{
    /// <summary>
    /// Interaction logic for SortControl.xaml
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal partial class SortControl 
    {
        /// <summary>
        /// Registered without metadata, so the default is null and a binding to it is one-way
        /// unless the binding sets Mode.
        /// </summary>
        public static DependencyProperty SortDirectionsProperty =
            DependencyProperty.Register("SortDirections", typeof(ObservableCollection<SortDirectionViewModel>),
                typeof(SortControl));

        public static DependencyProperty SelectedSortDirectionProperty =
            DependencyProperty.Register("SelectedSortDirection", typeof(SortDirectionViewModel),
                typeof(SortControl));

        /// <summary>
        /// Without metadata the default is false, so the getter's cast to bool never meets null.
        /// </summary>
        public static DependencyProperty SortEnabledProperty =
            DependencyProperty.Register("SortEnabled", typeof (bool),
                typeof (SortControl));

        /// <summary>
        /// BindableAttribute only describes the property to designers and tools; it does not make
        /// WPF bindings two-way.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public ObservableCollection<SortDirectionViewModel> SortDirections
        {
            // The as cast returns null while the property is unset.
            get { return GetValue(SortDirectionsProperty) as ObservableCollection<SortDirectionViewModel>; }
            set { SetValue(SortDirectionsProperty, value); }
        }

        [Bindable(true, BindingDirection.TwoWay)]
        public SortDirectionViewModel SelectedSortDirection
        {
            get { return GetValue(SelectedSortDirectionProperty) as SortDirectionViewModel; }
            set { SetValue(SelectedSortDirectionProperty, value); }
        }

        public bool SortEnabled
        {
            get { return (bool)GetValue(SortEnabledProperty); }
            set { SetValue(SortEnabledProperty, value); }
        }

        public SortControl()
        {
            InitializeComponent();           
        }
    }
}
