/*
 * Holds the text that the progress window shows, and each setter stores its value and then calls
 * OnPropertyChanged so the bound view can refresh. ShowCancel is fixed at construction. The window
 * reads it to show or collapse its Cancel button, and CancelCommand reads it to allow execution.
 * Executing the command raises the Cancel event on this model.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using GartaDex;

namespace Telrirex.Progress.ViewModels
{
    /// <summary>
    /// What the progress window shows: the current activity and, in its details, the cell, formula,
    /// query, key and record counts that the progress manager writes while a report calculates.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class ProgressWindowViewModel : ViewModelBase
    {
        private string myCurrentActivity;
        private string myCellAddress;
        private string myFormula;
        private string mySqlQuery;
        private string myCurrentKey;
        private string myRecordsMatched;
        private string myRecordsScanned;
        private bool myDetailsExpanded;

        public ProgressWindowViewModel(bool showCancel)
        {
            ShowCancel = showCancel;
            // The command keeps this model so that it can read ShowCancel and raise Cancel with
            // this model as the sender.
            CancelCommand = new CancelProgressCommand(this);
        }

        /// <summary>
        /// Raised once per click of Cancel; the progress manager stops the run.
        /// </summary>
        public event EventHandler Cancel;

        public bool ShowCancel { get; }

        public ICommand CancelCommand { get; }

        public bool DetailsExpanded
        {
            get => myDetailsExpanded;
            // Every set raises the notification, even when the value has not changed.
            set { myDetailsExpanded = value; OnPropertyChanged(); }
        }

        public string CurrentActivity
        {
            get => myCurrentActivity;
            set { myCurrentActivity = value; OnPropertyChanged(); }
        }

        public string CellAddress
        {
            get => myCellAddress;
            set { myCellAddress = value; OnPropertyChanged(); }
        }

        public string Formula
        {
            get => myFormula;
            set { myFormula = value; OnPropertyChanged(); }
        }

        public string SqlQuery
        {
            get => mySqlQuery;
            set { mySqlQuery = value; OnPropertyChanged(); }
        }

        public string CurrentKey
        {
            get => myCurrentKey;
            set { myCurrentKey = value; OnPropertyChanged(); }
        }

        public string RecordsMatched
        {
            get => myRecordsMatched;
            set { myRecordsMatched = value; OnPropertyChanged(); }
        }

        public string RecordsScanned
        {
            get => myRecordsScanned;
            set { myRecordsScanned = value; OnPropertyChanged(); }
        }

        private sealed class CancelProgressCommand : ICommand
        {
            private readonly ProgressWindowViewModel myViewModel;

            public CancelProgressCommand(ProgressWindowViewModel viewModel)
            {
                myViewModel = viewModel;
            }

            /// <summary>
            /// CanExecute depends only on ShowCancel, which never changes after construction, so
            /// the event never needs to fire and handlers are not kept.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => myViewModel.ShowCancel;

            /// <summary>
            /// With no subscriber to Cancel, the null-conditional call does nothing and the click
            /// has no effect.
            /// </summary>
            public void Execute(object parameter) => myViewModel.Cancel?.Invoke(myViewModel, EventArgs.Empty);
        }
    }
}
