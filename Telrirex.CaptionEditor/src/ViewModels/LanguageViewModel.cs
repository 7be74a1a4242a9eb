/*
 * Represents one language, identified by LCID and display name, whose table captions are fetched
 * through a delegate on first access. Each loaded table's Changed event is re-raised as this
 * language's Changed, so an edit anywhere below a table surfaces here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GartaDex;

namespace Telrirex.CaptionEditor.ViewModels
{
    class LanguageViewModel : INotifyPropertyChanged
    {
        public event EventHandler<EventArgs> Changed;

        TableCaptionViewModel myCurrentTable;

        ObservableCollection<TableCaptionViewModel> myTableCaptions;

        public ObservableCollection<TableCaptionViewModel> TableCaptions
        {
            get
            {
                if (myTableCaptions == null)
                {
                    // GetTables is called only once, and the Changed handler is hooked only on the
                    // tables loaded here.
                    myTableCaptions = new ObservableCollection<TableCaptionViewModel>(GetTables());
                    myTableCaptions.ForEach(table => table.Changed += TableChanged);
                }
                return myTableCaptions;
            }
        }

        public TableCaptionViewModel CurrentTable
        {
            get
            {
                // With nothing selected yet, the first table is chosen, which forces the tables to
                // load; with no tables it stays null. No PropertyChanged is raised for this
                // default pick.
                if (myCurrentTable == null && TableCaptions.Count > 0)
                {
                    myCurrentTable = TableCaptions[0];
                }
                return myCurrentTable;
            }
            set
            {
                myCurrentTable = value;
                OnPropertyChanged("CurrentTable");
            }
        }

        public string DisplayName { get; private set; }
        public int LCID { get; private set; }

        Func<IEnumerable<TableCaptionViewModel>> GetTables { get; set; }

        public LanguageViewModel(int lcid, string displayName, Func<IEnumerable<TableCaptionViewModel>> getTables)
        {
            LCID = lcid;
            DisplayName = displayName;
            GetTables = getTables;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnChanged(EventArgs e)
        {
            var handler = Changed;
            if (handler != null) handler(this, e);
        }

        void TableChanged(object sender, EventArgs e)
        {
            OnChanged(new EventArgs());
        }
    }
}
