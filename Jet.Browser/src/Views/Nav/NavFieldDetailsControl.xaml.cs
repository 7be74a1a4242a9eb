/*
 * Code-behind for a field details view with three bindable booleans. They record whether the calc
 * formula, used fields and table relations sections are expanded, and each defaults to false and
 * binds two-way. One shared static callback dispatches on the property name and reapplies the new
 * value through the matching CLR setter. The info button opens a tooltip resource on click and
 * closes it when the pointer leaves the button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telrirex.Browser.Views.Nav
{
    /// <summary>
    /// Interaction logic for NavFieldDetailsControl.xaml
    /// </summary>
    public partial class NavFieldDetailsControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// All three properties share the same metadata shape and the single
        /// PropertyChangedCallBack below, which tells them apart by name.
        /// </summary>
        public static readonly DependencyProperty CalcFormulaExpandedProperty = DependencyProperty.Register(
           "CalcFormulaExpanded",
           typeof(bool),
           typeof(NavFieldDetailsControl),
           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));


        public static readonly DependencyProperty UsedFieldsExpandedProperty = DependencyProperty.Register(
           "UsedFieldsExpanded",
           typeof(bool),
           typeof(NavFieldDetailsControl),
           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

        public static readonly DependencyProperty TableRelationsExpandedProperty = DependencyProperty.Register(
           "TableRelationsExpanded",
           typeof(bool),
           typeof(NavFieldDetailsControl),
           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

        #endregion

        #region Default Functions and Properties

        public bool CalcFormulaExpanded
        {
            get { return System.Convert.ToBoolean(GetValue(CalcFormulaExpandedProperty)); }
            set
            {
                SetValue(CalcFormulaExpandedProperty, value);
                // As in the other two setters, the old value passed is the negation of the new
                // one, which holds only for a bool.
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(CalcFormulaExpandedProperty, !value, value));
            }
        }

        public bool UsedFieldsExpanded
        {
            get { return System.Convert.ToBoolean(GetValue(UsedFieldsExpandedProperty)); }
            set
            {
                SetValue(UsedFieldsExpandedProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(UsedFieldsExpandedProperty, !value, value));
            }
        }

        public bool TableRelationsExpanded
        {
            get { return System.Convert.ToBoolean(GetValue(TableRelationsExpandedProperty)); }
            set
            {
                SetValue(TableRelationsExpandedProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(TableRelationsExpandedProperty, !value, value));
            }
        }

        #endregion

        #region Constructor and Other Methods

        public NavFieldDetailsControl()
        {
            InitializeComponent();
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            // The tooltip is looked up by key each time; FindResource throws if no resource with
            // that key is found, and the as cast yields null if the resource is not a ToolTip.
            ToolTip toolTip = this.FindResource("NoDetailsToolTip") as ToolTip;
            if (toolTip != null)
            {
                toolTip.IsOpen = true;
            }
        }

        private void InfoButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Uses the same resource key as the click handler; leaving without a prior click just
            // sets IsOpen to false on a tooltip that is already closed.
            ToolTip toolTip = this.FindResource("NoDetailsToolTip") as ToolTip;
            if (toolTip != null)
            {
                toolTip.IsOpen = false;
            }
        }

        private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = sender as NavFieldDetailsControl;
            if (ctrl != null)
            {
                // Each case string must equal the name registered above, so renaming a property
                // means changing both places or its changes stop being reapplied.
                switch (e.Property.Name)
                {
                    case "CalcFormulaExpanded":
                        ctrl.CalcFormulaExpanded = System.Convert.ToBoolean(e.NewValue);
                        break;

                    case "UsedFieldsExpanded":
                        ctrl.UsedFieldsExpanded = System.Convert.ToBoolean(e.NewValue);
                        break;

                    case "TableRelationsExpanded":
                        ctrl.TableRelationsExpanded = System.Convert.ToBoolean(e.NewValue);
                        break;
                }
            }
        }
        #endregion

    }
}
