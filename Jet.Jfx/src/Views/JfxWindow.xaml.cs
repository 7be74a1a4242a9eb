namespace Telrirex.Jfx.Views
{
    using System.Reflection;
    using System.Windows;
    using TalbeTia.UI.Windows;
    using Telrirex.Functions;
    using Telrirex.Jfx.ViewModels;

    /// <summary>
    /// The function wizard window. OK writes the function into its cell (when it has one) and
    /// leaves SavedOk set; the caller reads Formula.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal partial class JfxWindow : TelrirexWindow
    {
        private readonly int myFunctionStartIndex;
        private readonly int myFunctionEndIndex;

        public bool SavedOk { get; private set; }

        /// <summary>
        /// Set when the window only builds a lookup formula for its caller.
        /// </summary>
        public bool IsLookupOnly { get; }

        private JfxViewModel ViewModel => this.DataContext as JfxViewModel;

        public string Formula => this.ViewModel?.Formula;

        public JetFunctionNames FunctionName => this.ViewModel?.Function?.Name ?? JetFunctionNames.NL;

        public JfxWindow(int functionStartIndex, int functionEndIndex, bool isLookupOnly = false)
        {
            this.myFunctionStartIndex = functionStartIndex;
            this.myFunctionEndIndex = functionEndIndex;
            this.IsLookupOnly = isLookupOnly;
            this.InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.SavedOk = true;
            if (!this.IsLookupOnly)
            {
                this.ViewModel?.Apply(this.myFunctionStartIndex, this.myFunctionEndIndex);
            }
            this.Close();
            // A Closing handler that refused the formula keeps the window open, unsaved.
            if (this.IsVisible)
            {
                this.SavedOk = false;
            }
        }
    }
}
