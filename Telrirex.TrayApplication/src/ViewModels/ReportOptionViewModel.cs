/*
 * Wraps one report option model so the UI can edit its current value as text. The constructor
 * copies the title, the tooltip and whether a lookup cell exists, and turns the model's current
 * value into the string Value, formatting DateTime values with DateTimeToString. HasValueChanged
 * compares that string back against the model, and the lookup command passes the request on to
 * LookupRequested subscribers.
 */
using PririNor.Models;
using GartaDex;
using System;
using System.Reflection;

namespace Telrirex.TrayApplication.ViewModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class ReportOptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Invoked with this view model as both sender and argument; the handler decides how the
        /// lookup is done.
        /// </summary>
        public EventHandler<ReportOptionViewModel> LookupRequested;

        private string myValue;
        private Command myLookupCommand;

        public string Title { get; private set; }

        public bool HasLookup { get; private set; }

        /// <summary>
        /// Whether the Current value of the underlying <see cref="ReportOptionModel"/> is different from <see cref="Value"/>
        /// which is presumably changed by UI element changes.
        /// </summary>
        public bool HasValueChanged
        {
            get
            {
                // Dates are compared through the same DateTimeToString formatting the constructor
                // used, so an unedited date reads as unchanged.
                if (Model.CurrentValue is DateTime dateTime)
                {
                    return Value != dateTime.DateTimeToString();
                }
                else
                {
                    // Convert.ToString turns a null model value into an empty string, which
                    // matches the empty Value the constructor sets for null.
                    return Convert.ToString(Value) != Convert.ToString(Model.CurrentValue);
                }
            }
        }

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

        public string Tooltip { get; private set; }

        public Guid Id
        {
            get { return Model.Id; }
        }

        public ReportOptionModel Model { get; }

        public Command LookupCommand
        {
            // Built once on first access; its can-execute check reads HasLookup, which only the
            // constructor sets.
            get { return myLookupCommand ?? (myLookupCommand = new Command(Lookup, o => HasLookup)); }
        }

        public ReportOptionViewModel(ReportOptionModel model)
        {
            Model = model;
            Title = model.Title;
            Tooltip = model.Tooltip ?? string.Empty;
            HasLookup = model.LookupCell != null;
            Value = model.CurrentValue is DateTime dateTime
                    ? dateTime.DateTimeToString()
                    : model.CurrentValue?.ToString() ?? string.Empty;
        }

        private void Lookup()
        {
            LookupRequested?.Invoke(this, this);
        }
    }
}
