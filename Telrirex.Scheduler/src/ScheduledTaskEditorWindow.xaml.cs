using System.Windows;
using Telrirex.Scheduler.ViewModels;

namespace Telrirex.Scheduler
{
    /// <summary>
    /// The wizard's pages as tabs; OK creates the task and closes the window when that succeeds.
    /// </summary>
    internal partial class ScheduledTaskEditorWindow : Window
    {
        private readonly ScheduledTaskEditorViewModel myEditor;

        public ScheduledTaskEditorWindow(ScheduledTaskEditorViewModel editor)
        {
            InitializeComponent();
            DataContext = myEditor = editor;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (myEditor.CreateTask())
            {
                DialogResult = true;
            }
        }
    }
}
