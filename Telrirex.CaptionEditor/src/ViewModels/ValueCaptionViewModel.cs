/*
 * Holds one value-to-caption mapping as two strings plus an Invalid flag, and raises
 * PropertyChanged only when a property actually changes. FieldCaptionViewModel uses the flag to
 * mark entries that must be removed if their value or caption is duplicated; when such an entry is
 * kept instead, the flag is cleared.
 */
using System.ComponentModel;

namespace Telrirex.CaptionEditor.ViewModels
{
    class ValueCaptionViewModel : INotifyPropertyChanged
    {
        string myCaption;
        string myValue;
        bool myInvalid;
        
        public string Value
        {
            get { return myValue; }
            set
            {
                if (myValue != value)
                {
                    myValue = value;
                    OnPropertyChanged("Value");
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
                }
            }
        }

        public bool Invalid
        {
            get { return myInvalid; }
            set
            {
                if (myInvalid != value)
                {
                    myInvalid = value;
                    OnPropertyChanged("Invalid");
                }
            }
        }


        /// <summary>
        /// A new blank mapping with an empty value and caption and the flag cleared; no handler can
        /// be attached yet, so these assignments notify no one.
        /// </summary>
        public ValueCaptionViewModel()
        {
            Value = string.Empty;
            Caption = string.Empty;
            Invalid = false;
        }

        public ValueCaptionViewModel(string value, string caption)
        {
            Value = value;
            Caption = caption;
            Invalid = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
