/*
 * Lists the scheduler's tasks, each wrapped in a TaskViewModel, and lets the user create, edit,
 * delete or run the selected one. New and Edit open a ScheduledTaskEditorWindow owned by this
 * window and reload the list only when that dialog returns true. Delete and Run act on the current
 * selection, then reload the list.
 */
using System;
using System.Linq;
using System.Windows;
using GartaDex;
using TalbeTia;
using TalbeTia.UI;
using Telrirex.Scheduler.ViewModels;

namespace Telrirex.Scheduler
{
    /// <summary>
    /// The scheduler's main window: the scheduled AutoPilot tasks, and the wizard to create or edit one.
    /// </summary>
    internal partial class ScheduledTaskWindow : Window
    {
        public ScheduledTaskWindow()
        {
            InitializeComponent();
            // The list is filled once the window has loaded, not in the constructor.
            Loaded += (sender, e) => LoadTasks();
        }

        private TaskViewModel SelectedTask => TasksListView.SelectedItem as TaskViewModel;

        private void LoadTasks()
        {
            try
            {
                TasksListView.ItemsSource = new JetTaskScheduler().GetTasks().Select(t => new TaskViewModel(t)).ToList();
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(ex);
            }
        }

        private void ShowEditor(ScheduledTaskEditorViewModel editor)
        {
            // The editor is disposed when the dialog closes, whether or not a task was created.
            using (editor)
            {
                // True only when OK's CreateTask succeeded; cancelling leaves the list as it was.
                if (new ScheduledTaskEditorWindow(editor) { Owner = this }.ShowDialog() == true)
                {
                    LoadTasks();
                }
            }
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            ShowEditor(new ScheduledTaskEditorViewModel(Program.GetActiveWorkbookName(), this));
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTask != null)
            {
                ShowEditor(new ScheduledTaskEditorViewModel(this, SelectedTask.TaskInfo));
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTask != null)
            {
                try
                {
                    new JetTaskScheduler().Remove(SelectedTask.TaskInfo);
                }
                catch (Exception ex)
                {
                    ErrorHandler.ShowError(ex);
                }
                // The list is reloaded even when removal failed, so it shows what the scheduler
                // still holds.
                LoadTasks();
            }
        }

        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTask != null)
            {
                new JetTaskScheduler().Run(SelectedTask.Name);
                LoadTasks();
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            LoadTasks();
        }
    }
}
