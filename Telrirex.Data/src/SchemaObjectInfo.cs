/*
 * Base for named schema objects. It holds a required name, a caption that falls back to the name,
 * and a DisplayFormat that controls how the object is shown. Equality and hashing use the name
 * with a case-insensitive current-culture comparison, while CompareTo orders names
 * case-sensitively. Changing IsFavorite raises PropertyChanged and then FavoritesChanged, and a
 * container such as TableInfo can relay the second event upward. The parameterless constructor
 * leaves Name and Caption null and DisplayFormat at its default value.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Data
{
    [Obfuscation(Exclude = true)]
    [DataContract]
    internal abstract class SchemaObjectInfo : IComparable<SchemaObjectInfo>, INotifyPropertyChanged, IExtensibleDataObject, ISchemaObject
    {
        #region Methods

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so objects of two different subclasses are
            // never equal even when their names match.
            return obj != null && this.GetType() == obj.GetType() && Equals((SchemaObjectInfo)obj);
        }

        public virtual bool Equals(SchemaObjectInfo other)
        {
            return Equals(other, false);
        }

        public bool Equals(SchemaObjectInfo other, bool caseSensitive)
        {
            // string.Equals without a comparison argument is ordinal, so this branch is both
            // case-sensitive and culture-insensitive.
            if (caseSensitive)
                return Name.Equals(other.Name);
            return Name.Equals(other.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive rule as Equals, so "Orders" and "ORDERS" produce the
            // same hash.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name);
        }

        public override string ToString()
        {
            // Caption and CaptionName show the caption; Name, NameCaption and any other value show
            // the name.
            if (DisplayFormat != SchemaObjectDisplayFormat.Caption && DisplayFormat != SchemaObjectDisplayFormat.CaptionName)
                return Name;
            return Caption;
        }

        public int CompareTo(SchemaObjectInfo other)
        {
            // Case-sensitive, so two names that differ only in case compare as unequal here even
            // though Equals treats them as equal.
            return String.Compare(Name, other.Name, StringComparison.CurrentCulture);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion

        public event EventHandler<FavoritesChangedEventArgs> FavoritesChanged;
        protected void OnFavoritesChanged(FavoritesChangedEventArgs e)
        {
            if (FavoritesChanged != null)
                FavoritesChanged(this, e);
        }

        #endregion

        #region Properties

        [Obfuscation(Exclude = true)]
        [DataMember]
        public string Name { get; private set; }

        [Obfuscation(Exclude = true)]
        [DataMember]
        public string Caption { get; protected set; }

        [Obfuscation(Exclude = true)]
        public virtual string DisplayName
        {
            get
            {
                // With Name "CUST" and Caption "Customer", CaptionName gives "Customer (CUST)" and
                // NameCaption gives "CUST (Customer)". When name and caption are identical, both
                // formats collapse to the bare name.
                switch (this.DisplayFormat)
                {
                    case SchemaObjectDisplayFormat.Name:
                        return Name;

                    case SchemaObjectDisplayFormat.CaptionName:
                        if (Name == Caption)
                            return Name;
                        return string.Format("{0} ({1})", Caption, Name);

                    case SchemaObjectDisplayFormat.NameCaption:
                        if (Name == Caption)
                            return Name;
                        return string.Format("{0} ({1})", Name, Caption);

                    // Covers SchemaObjectDisplayFormat.Caption and any other value.
                    default:
                        return Caption;
                }
            }
        }

        [DataMember]
        public SchemaObjectDisplayFormat DisplayFormat { get; set; }

        [DataMember]
        private bool myIsFavorite;
        public virtual bool IsFavorite
        {
            get { return myIsFavorite; }
            set
            {
                // Setting the current value again raises no events.
                if (value != myIsFavorite)
                {
                    myIsFavorite = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsFavorite"));
                    // Parent is left null here; a containing table fills itself in when it relays
                    // the event.
                    OnFavoritesChanged(new FavoritesChangedEventArgs(null, this));
                }
            }
        }

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        #region Constructors

        public SchemaObjectInfo() { }

        public SchemaObjectInfo(string name)
            : this(name, name) { }

        public SchemaObjectInfo(string name, string caption)
        {
            // An empty name is rejected with the same ArgumentNullException as a null one.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            Name = name;
            // A null or empty caption falls back to the name, so Caption is never empty for
            // constructed objects.
            Caption = string.IsNullOrEmpty(caption) ? name : caption;
            DisplayFormat = SchemaObjectDisplayFormat.Caption;
        }

        #endregion
    }
}
