/*
 * Acts as the container for the licensing window. It holds the page currently shown and the state
 * of the footer buttons: close text, an optional extra button with its own command, and a back
 * button. The constructor runs under a wait cursor, requires a configurator and decides once
 * whether reactivation is offered. It then opens on an ActivateViewModel page with only a cancel
 * caption and no extra or back button. Each setter raises change notification only when the value
 * actually changes. OtherText also raises OtherVisible, because that property is derived from it.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using TalbeTia;
using Telrirex.Licensing.Shared;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class LicensingViewModel : ViewModelBase
    {
        private PageViewModel myCurrentPage;
        private string myCloseText;
        private string myOtherText;
        private ICommand myOtherCommand;
        private bool myBackVisible;
        private ICommand myBackCommand;

        /// <summary>
        /// getTokenCopy is called exactly once, after the configurator check, and may return null.
        /// </summary>
        public LicensingViewModel(Func<ActivationToken> getTokenCopy, IServiceClientProviderConfigurator configurator)
        {
            // The wait cursor covers the token fetch, the registry read and the first page's
            // construction.
            using (new WpfWaitCursor())
            {
                this.Configurator = configurator ?? throw new ArgumentNullException(nameof(configurator));
                var activationTokenCopy = getTokenCopy();
                // Because && binds tighter than ||, this is true when either side holds. The first
                // side needs a non-null token with a non-empty code whose reason is not
                // NoActivationCode. The second needs the registry to hold a non-empty code. For
                // example, a null token plus a registry code is true, while a token whose reason
                // is NoActivationCode and no registry code is false.
                this.ReactivateVisible = activationTokenCopy != null && activationTokenCopy.Code != Guid.Empty &&
                                         activationTokenCopy.UnlicensedReason != UnlicensedReason.NoActivationCode
                                         || (EnvironmentUtility.TryGetRegistryActivationCode(out Guid code) && code != Guid.Empty);
                
                this.CurrentPage = new ActivateViewModel(this.ReactivateVisible, this.Configurator);
                this.CloseText = StringResources.CancelWpfCaption;
                // An empty OtherText makes OtherVisible false, which hides the extra button.
                this.OtherText = string.Empty;
                this.OtherCommand = null;
                this.BackVisible = false;
                this.BackCommand = null;
            }
        }

        public PageViewModel CurrentPage
        {
            get { return myCurrentPage; }
            set
            {
                if (myCurrentPage != value)
                {
                    myCurrentPage = value;
                    this.OnPropertyChanged("CurrentPage");
                }
            }
        }

        public string CloseText
        {
            get { return myCloseText; }
            set
            {
                if (myCloseText != value)
                {
                    myCloseText = value;
                    this.OnPropertyChanged("CloseText");
                }
            }
        }

        public string OtherText
        {
            get { return myOtherText; }
            set
            {
                if (myOtherText != value)
                {
                    myOtherText = value;
                    this.OnPropertyChanged("OtherText");
                    // OtherVisible is computed from OtherText, so its change must be raised here
                    // or bound views keep a stale value.
                    this.OnPropertyChanged("OtherVisible");
                }
            }
        }

        public ICommand OtherCommand
        {
            get { return myOtherCommand; }
            set
            {
                if (myOtherCommand != value)
                {
                    myOtherCommand = value;
                    this.OnPropertyChanged("OtherCommand");
                }
            }
        }

        public bool OtherVisible
        {
            // Both null and empty text hide the button.
            get { return !string.IsNullOrEmpty(this.OtherText); }
        }

        public bool BackVisible
        {
            get { return myBackVisible; }
            set
            {
                if (myBackVisible != value)
                {
                    myBackVisible = value;
                    this.OnPropertyChanged("BackVisible");
                }
            }
        }

        public ICommand BackCommand
        {
            get { return myBackCommand; }
            set
            {
                if (myBackCommand != value)
                {
                    myBackCommand = value;
                    this.OnPropertyChanged("BackCommand");
                }
            }
        }

        /// <summary>
        /// Set only in the constructor and never raised, so views read it once.
        /// </summary>
        public bool ReactivateVisible { get; private set; }
        public IServiceClientProviderConfigurator Configurator { get; }
    }
}
