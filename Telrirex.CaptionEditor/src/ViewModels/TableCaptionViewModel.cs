/*
 * Represents one table with an editable caption and its fields, which are fetched by table name
 * through a delegate on first access. Caption edits, and the Changed event of any loaded field,
 * are raised as this table's Changed. Switching CurrentField first prunes invalid value captions
 * from the field being left, so broken mappings do not survive a move to another field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GartaDex;

namespace Telrirex.CaptionEditor.ViewModels
{
    class TableCaptionViewModel : INotifyPropertyChanged
    {
        public event EventHandler<EventArgs> Changed;

        FieldCaptionViewModel myCurrentField;
        string myName;
        string myCaption;
        ObservableCollection<FieldCaptionViewModel> myFields;

        public ObservableCollection<FieldCaptionViewModel> FieldCaptions
        {
            get
            {
                if (myFields == null)
                {
                    // GetFields is called only once, with the table name, and the Changed handler
                    // is hooked only on the fields loaded here.
                    myFields = new ObservableCollection<FieldCaptionViewModel>(GetFields(Name));
                    foreach (FieldCaptionViewModel @field in myFields)
                    {
                        @field.Changed += Field_Changed;
                    }
                }
                return myFields;
            }            
        }

        public bool FieldCaptionsLoaded
        {
            get { return myFields != null; }
        }

        public FieldCaptionViewModel CurrentField
        {
            get { return myCurrentField; }
            set
            {
                if (myCurrentField != value)
                {
                    // The outgoing field is pruned before the switch; on the first selection there
                    // is no outgoing field, so nothing is pruned.
                    myCurrentField?.RemoveInvalidValueCaptions();
                    myCurrentField = value;
                    OnPropertyChanged("CurrentField");
                }                
            }
        }

        public string Name
        {
            get { return myName; }
            private set
            {
                if (myName != value)
                {
                    myName = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Caption
        {
            get { return myCaption; }
            set
            {
                if (myCaption != value)
                {
                    myCaption = value;
                    OnPropertyChanged("Caption");
                    OnChanged(new EventArgs());
                }
            }
        }

        public bool HasChanged
        {
            // Compares only the table caption; field edits raise Changed but are not counted here.
            get { return OriginalCaption != Caption; }
        }

        Func<string, IEnumerable<FieldCaptionViewModel>> GetFields { get; set; }

        string OriginalCaption { get; set; }

        public TableCaptionViewModel(string name, string caption, Func<string, IEnumerable<FieldCaptionViewModel>> getFields)
        {
            Name = name;
            // Set before any handler can attach, so no Changed is raised. OriginalCaption takes
            // the same value, so HasChanged starts false.
            Caption = caption;
            GetFields = getFields;
            OriginalCaption = caption;
        }

        public void ResetChangeTracking()
        {
            // Makes the current caption the baseline for HasChanged, for use after saving.
            OriginalCaption = Caption;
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


        void Field_Changed(object sender, EventArgs e)
        {
            OnChanged(new EventArgs());
        }
    }
}
