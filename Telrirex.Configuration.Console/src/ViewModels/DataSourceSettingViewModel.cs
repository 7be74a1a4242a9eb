using System;
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    /// <summary>
    /// Funnels data source setting attributes to controls.
    /// </summary>
    /// <typeparam name="T">The type of the underlyong value of the setting.</typeparam>
    [Obfuscation(Exclude = true)]
    internal class DataSourceSettingViewModel<T> : GartaDex.ViewModelBase
    {
        /// <summary>
        /// The backing field for the public Scope property.
        /// This is necessary because the SettingScope property is on the SettingValue, but the public Scope needs to be bound to a different type.
        /// </summary>
        private EnumViewModel<SettingScope> myScope;

        /// <summary>
        /// Gets or sets the setting value.
        /// </summary>
        private SettingValue<T> SettingValue { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public T Value
        {
            get { return SettingValue.Value; }
            set
            {
                SettingValue.Value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        public EnumViewModel<SettingScope> Scope
        {
            get
            {
                if (myScope == null)
                {
                    // The wrapper is made once from the current scope and kept, so the binding
                    // always holds the same instance.
                    myScope = new EnumViewModel<SettingScope>(SettingValue.Scope);
                }
                return myScope;
            }
            set
            {
                // A null value or an unchanged scope is ignored and raises no event. The setter
                // updates myScope through the getter, which creates the instance when it is
                // still missing.
                if ((value != null) && (SettingValue.Scope != value.Value))
                {
                    SettingValue.Scope = value.Value;
                    Scope.Value = value.Value;
                    OnPropertyChanged("Scope");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceSettingViewModel{T}"/> class.
        /// </summary>
        /// <param name="settingValue">The setting value.</param>
        public DataSourceSettingViewModel(SettingValue<T> settingValue)
        {
            SettingValue = settingValue;
        }
    }
}
