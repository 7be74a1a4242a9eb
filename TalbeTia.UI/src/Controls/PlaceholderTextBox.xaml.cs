using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    [TemplatePart(Name = "PART_Placeholder", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Text", Type = typeof(TextBox))]
    public partial class PlaceholderTextBox : TextBox
    {
        /// <summary>
        /// The template stacks two text boxes: the placeholder underneath, and the real text on top
        /// with a transparent background.
        /// </summary>
        public static DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string), typeof(PlaceholderTextBox));

        public static DependencyProperty PlaceholderForegroundProperty =
            DependencyProperty.Register("PlaceholderForeground", typeof(Brush), typeof(PlaceholderTextBox),
                                        new FrameworkPropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black)));

        public string PlaceholderText
        {
            get { return GetValue(PlaceholderTextProperty) as string; }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public Brush PlaceholderForeground
        {
            get { return GetValue(PlaceholderForegroundProperty) as Brush; }
            set { SetValue(PlaceholderForegroundProperty, value); }
        }

        /// <summary>
        /// Set from Environment.TickCount in milliseconds and compared with the millisecond
        /// Timestamp of the keyboard focus event.
        /// </summary>
        private int GotFocusTimestamp { get; set; }
        private Brush SilverChaliceBrush { get; }

        public PlaceholderTextBox()
        {
            InitializeComponent();
            GotFocus += PlaceholderTextBox_GotFocus;
            LostFocus += PlaceholderTextBox_LostFocus;
            // The resource must be findable during construction. The brush is kept to restore the
            // placeholder color later.
            SilverChaliceBrush = FindResource("SilverChaliceGrayBrush") as Brush;
            PlaceholderForeground = SilverChaliceBrush;
        }

        public void UpdatePlaceholderForeground()
        {
            var text = GetTemplateChild("PART_Text") as TextBox;

            if (string.IsNullOrEmpty(text?.Text))
            {
                var placeholderText = (GetTemplateChild("PART_Placeholder") as TextBox);
                if (placeholderText != null)
                {
                    placeholderText.Foreground = SilverChaliceBrush;
                }
            }
        }

        /// <summary>
        /// On focus, the placeholder is hidden with a transparent foreground, and focus moves into
        /// PART_Text.
        /// </summary>
        private void PlaceholderTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var placeholderText = GetTemplateChild("PART_Placeholder") as TextBox;
            if (placeholderText != null)
            {
                placeholderText.Foreground = new SolidColorBrush(Colors.Transparent);
            }

            var text = GetTemplateChild("PART_Text") as TextBox;
            if (text != null)
            {
                // Unsubscribed first because focusing the inner box raises GotFocus on this
                // control again; LostFocus subscribes it again.
                GotFocus -= PlaceholderTextBox_GotFocus;
                // This appears to set the logical focus as well as keyboard focus to the TextBox
                text.Focus();

                // This ensures that LostKeyboardFocus is called immediately when this user control loses focus,
                // rather than waiting for a click or keypress to cause it to lose focus so that logic affected
                // by the event happens with the correct timing.
                Keyboard.Focus(text);
                text.SelectAll();

                GotFocusTimestamp = System.Environment.TickCount;
                Keyboard.AddLostKeyboardFocusHandler(text, PlaceholderTextBox_LostKeyboardFocus);
            }
        }

        /// <summary>
        /// Restores the placeholder color only when the text is empty, then re-arms the GotFocus
        /// redirect.
        /// </summary>
        private void PlaceholderTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdatePlaceholderForeground();
            GotFocus += PlaceholderTextBox_GotFocus;
        }

        private void PlaceholderTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Workaround an apparently unfixable defect in the UI framework which sometimes prevents the keyboard focus
            // from being shifted into the TextBox control when this user control gets focus by clicking.  In those
            // cases, it appears that there is a casting InvalidCastException or NullReferenceException which happens
            // internally within the framework, but which is swallowed rather than propagated.
            //
            // This results in spurious recursive calls to several methods in UIElement: PreProcessInput(),
            // PreProcessInputEventArgs(), and ReevaluateIsKeyboardFocusWithin().  By restoring the keyboard focus
            // when this occurs, what would otherwise be an irreversible change in focus state is mitigated.
            if (e.Timestamp - GotFocusTimestamp < 30)
            {
                // A focus loss within 30 ms of gaining focus is treated as spurious, and focus is
                // given back.
                Keyboard.Focus(e.OldFocus);
            }

            // This handler runs only once; GotFocus adds it again on the next focus.
            Keyboard.RemoveLostKeyboardFocusHandler((TextBox)e.OldFocus, PlaceholderTextBox_LostKeyboardFocus);
        }
    }
}
