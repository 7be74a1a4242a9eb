/*
 * Code-behind for a used-fields user control with one two-way bindable boolean, Expanded,
 * defaulting to false. The static change callback reapplies each new value through the CLR setter.
 * That setter calls SetValue and then raises OnPropertyChanged, taking the negated new value as
 * the old one.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Browser.Views.Nav
{
    /// <summary>
    /// Interaction logic for NavFieldUsedFieldsControl.xaml
    /// </summary>
    public partial class NavFieldUsedFieldsControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// BindsTwoWayByDefault lets a parent bind Expanded and receive the control's changes
        /// without declaring Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty ExpandedProperty = DependencyProperty.Register(
           "Expanded",
           typeof(bool),
           typeof(NavFieldUsedFieldsControl),
           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallBack));

        #endregion

        #region Default Functions and Properties

        public bool Expanded
        {
            get { return System.Convert.ToBoolean(GetValue(ExpandedProperty)); }
            set
            {
                SetValue(ExpandedProperty, value);
                // The old value is derived as !value rather than read before SetValue; for a bool
                // this gives the real previous value whenever the value changed.
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(ExpandedProperty, !value, value));
            }
        }
        #endregion

        #region Constructor and Other Methods

        public NavFieldUsedFieldsControl()
        {
            InitializeComponent();
        }

        private static void PropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = sender as NavFieldUsedFieldsControl;
            if (ctrl != null)
            {
                // Dispatches on the registered name "Expanded"; a property with any other name is
                // ignored.
                switch (e.Property.Name)
                {
                    case "Expanded":
                        ctrl.Expanded = System.Convert.ToBoolean(e.NewValue);
                        break;
                }
            }
        }
        #endregion
    }
}
