using System;
using System.Reflection;
using GartaDex;
using GartaDex.Resources;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// One enum value as a choice in a list, shown by its translated caption. Two wrappers of the
    /// same value are equal, so a list item matches the selected wrapper.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class EnumViewModel<T> : ViewModelBase
        where T : struct, Enum
    {
        private readonly bool myUseAlternativeKey;

        /// <param name="useAlternativeKey">Show the caption under the alternative resource key.</param>
        public EnumViewModel(T value, bool useAlternativeKey = false)
        {
            Value = value;
            myUseAlternativeKey = useAlternativeKey;
        }

        private T myValue;

        public T Value
        {
            get => myValue;
            set
            {
                myValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string DisplayName => Value.GetTranslatedValue(myUseAlternativeKey);

        public override string ToString() => DisplayName;

        public override bool Equals(object obj) => obj is EnumViewModel<T> other && Value.Equals(other.Value);

        public override int GetHashCode() => Value.GetHashCode();
    }
}
