/*
 * Holds one field of a table, with its editable caption. The field's value-to-caption mappings and
 * sample values are loaded on demand, each fetched through a delegate passed to the constructor
 * together with the table and field names. Raising Changed happens on edits to the caption, on
 * property changes of any value caption item, and when items are added or removed; the owning
 * table forwards it upward. HasChanged compares only the caption against a baseline that
 * ResetChangeTracking moves forward. Value captions are checked and pruned by one shared rule: the
 * value must pass PositiveIntegerValidator, the caption must pass ValueCaptionValidator, and an
 * entry flagged Invalid must not share its value or caption with another entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Telrirex.CaptionEditor.Views;
using TalbeTia.UI.Validators;
using GartaDex;

namespace Telrirex.CaptionEditor.ViewModels
{
    class FieldCaptionViewModel : INotifyPropertyChanged
    {
        public event EventHandler<EventArgs> Changed;

        string myCaption;
        string myName;

        ObservantCollection<ValueCaptionViewModel> myValueCaptions;
        ValueCaptionViewModel myCurrentValueCaption;
        ObservableCollection<string> mySampleValues;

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

        public ObservantCollection<ValueCaptionViewModel> ValueCaptions
        {
            get
            {
                if (myValueCaptions == null)
                {
                    // Invalid entries are pruned before the handlers are attached, so entries
                    // dropped while loading raise no Changed and do not count as an edit.
                    myValueCaptions = new ObservantCollection<ValueCaptionViewModel>(GetValues(TableName, Name));
                    RemoveInvalidValueCaptions();
                    myValueCaptions.ItemPropertyChanged += ValueCaptions_ItemPropertyChanged;
                    myValueCaptions.CollectionChanged += ValueCaptions_CollectionChanged;
                }
                return myValueCaptions;
            }
        }

        public bool ValueCaptionsLoaded
        {
            get { return myValueCaptions != null; }
        }

        public ObservableCollection<string> SampleValues
        {
            get
            {
                if (mySampleValues == null)
                {
                    // Fetched only once; later reads return the same collection.
                    mySampleValues = new ObservableCollection<string>(GetSampleValues(TableName, Name));
                }
                return mySampleValues;
            }
        }

        public ValueCaptionViewModel CurrentValueCaption
        {
            get { return myCurrentValueCaption; }
            set
            {
                if (myCurrentValueCaption != value)
                {
                    myCurrentValueCaption = value;
                    OnPropertyChanged("CurrentValueCaption");
                }
            }
        }

        public bool HasChanged
        {
            // Only the field caption is compared; edits to value captions do not affect this.
            get { return OriginalCaption != Caption; }
        }

        public bool IsNumeric { get; private set; }

        Func<string, string, IEnumerable<ValueCaptionViewModel>> GetValues { get; set; }
        Func<string, string, IEnumerable<string>> GetSampleValues { get; set; }
        string TableName { get; set; }

        string OriginalCaption { get; set; }

        public FieldCaptionViewModel(string tableName, string name, string caption, bool isNumeric, Func<string, string, IEnumerable<ValueCaptionViewModel>> getValues, Func<string, string, IEnumerable<string>> getSampleValues)
        {
            TableName = tableName;
            Name = name;
            // Caption is set before any Changed handler can be attached, so this raises no
            // Changed. OriginalCaption then takes the same value, so HasChanged starts false.
            Caption = caption;
            GetValues = getValues;
            GetSampleValues = getSampleValues;
            OriginalCaption = caption;
            IsNumeric = isNumeric;
        }

        public void ResetChangeTracking()
        {
            // Call after a successful save so that the current caption becomes the baseline for
            // HasChanged.
            OriginalCaption = Caption;
        }

        public bool HasInvalidValueCaptions()
        {
            // Reads myValueCaptions directly, so ValueCaptions must have been read first. Unlike
            // RemoveInvalidValueCaptions, this returns true at the first entry that breaks the
            // rule and leaves the collection untouched.
            PositiveIntegerValidator integerValidator = new PositiveIntegerValidator();
            ValueCaptionValidator captionValidator = new ValueCaptionValidator();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;

            foreach (ValueCaptionViewModel valueCaption in myValueCaptions)
            {
                // Other entries with the same value or the same caption; these count only against
                // an entry whose Invalid flag is set. Example: (1, A, flagged) next to (1, B)
                // fails, while the unflagged (1, B) passes.
                IEnumerable<ValueCaptionViewModel> nonUniqueValues = myValueCaptions.Where(value => value != valueCaption
                                                                                                    && (value.Value == valueCaption.Value
                                                                                                        || value.Caption == valueCaption.Caption));

                if (!integerValidator.Validate(valueCaption.Value, culture).IsValid
                    || !captionValidator.Validate(valueCaption.Caption, culture).IsValid
                    || (valueCaption.Invalid && nonUniqueValues.Any()))
                {
                    return true;
                }
            }

            return false;
        }

        public void RemoveInvalidValueCaptions()
        {
            PositiveIntegerValidator integerValidator = new PositiveIntegerValidator();
            ValueCaptionValidator captionValidator = new ValueCaptionValidator();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;

            // Removes each entry that breaks the rule and clears Invalid on each kept one. After
            // RemoveAt, i is stepped back so the entry that moves into slot i is checked.
            for (int i = 0; i < myValueCaptions.Count; i++)
            {
                ValueCaptionViewModel valueCaption = myValueCaptions[i];
                // Where is evaluated lazily against the collection as it stands, so earlier
                // removals count. Example: with two flagged entries that both have value 5, the
                // first is removed; the second then has no duplicate left, so it is kept and
                // unflagged.
                IEnumerable<ValueCaptionViewModel> nonUniqueValues = myValueCaptions.Where(value => value != valueCaption 
                                                                                                    && (value.Value == valueCaption.Value
                                                                                                        || value.Caption == valueCaption.Caption));

                if (!integerValidator.Validate(valueCaption.Value, culture).IsValid
                    || !captionValidator.Validate(valueCaption.Caption, culture).IsValid
                    || (valueCaption.Invalid && nonUniqueValues.Any()))
                {
                    // Once the handlers are attached, removing raises CollectionChanged and
                    // therefore Changed.
                    myValueCaptions.RemoveAt(i);
                    i--;
                }
                else
                {
                    valueCaption.Invalid = false;
                }
            }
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


        /// <summary>
        /// Any reported property change on a value caption, including its Invalid flag, counts as
        /// an edit of this field.
        /// </summary>
        void ValueCaptions_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs<ValueCaptionViewModel> e)
        {
            OnChanged(new EventArgs());
        }

        void ValueCaptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnChanged(new EventArgs());
        }
    }
}
