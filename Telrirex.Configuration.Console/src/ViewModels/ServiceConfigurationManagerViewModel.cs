/*
 * Backs a settings page that switches verbose logging on the remote data source service, switches
 * file logging in the console, and shows or edits an activation code. Service calls go through the
 * injected factories. The activation proxy client is cached and replaced once its channel is no
 * longer Opened. Both logging toggles store the new value first and then act on it; on any
 * exception they restore the old value and rethrow without raising change notification. Activation
 * code validity is a GUID parse, and the tooltip, the save button and the IDataErrorInfo indexer
 * all share it.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.ServiceModel;
using TalbeTia.UI.ViewModels;
using Telrirex.Configuration.Console.Properties;
using Telrirex.Configuration.Console.Resources;
using Telrirex.Configuration.Console.ServiceConfigurationProviders;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using static GartaDex.Resources.StringResources;
using static GartaDex.JetLogger;
using Telrirex.PlatformIntegration;
using SD = System.Diagnostics;

namespace Telrirex.Configuration.Console.ViewModels
{
    [Obfuscation( Exclude = true )]
    internal class ServiceConfigurationManagerViewModel : PageViewModel, IDataErrorInfo
    {
        public ConfigurationConsoleServiceClientProviderConfiguration Configurator { get; } = new ConfigurationConsoleServiceClientProviderConfiguration();

        /// <summary>
        /// The factory is called on each logging change, so every call uses whatever client it
        /// returns at that moment.
        /// </summary>
        private Func<IDataSourceService> Client { get; set; }

        /// <summary>
        /// Called only from ActivationServiceProxyClient, which casts its result to the concrete
        /// client type.
        /// </summary>
        private Func<IActivationServiceProxy> ActivationProxy { get; set; }

        public string AboutTooltip { get; } = string.Format( AboutToolTipV2, "BelroTia" );

        private string myActivationCode;

        public string ActivationCode
        {
            get
            {
                return myActivationCode;
            }
            set
            {
                if( myActivationCode != value )
                {
                    myActivationCode = value;
                    OnPropertyChanged( nameof( ActivationCode ) );
                    OnPropertyChanged( nameof( IsActivationCodeSaveButtonEnabled ) );
                }
            }
        }

        /// <summary>
        /// Shows the invalid-code message when the code fails to parse, and the normal tooltip
        /// otherwise. The indexer raises a change for this property whenever ActivationCode is
        /// validated.
        /// </summary>
        public string ActivationCodeToolTip
        {
            get
            {
                var message = GetActivationCodeError( ActivationCode );

                if( string.IsNullOrEmpty( message ) )
                {
                    return ConsoleResources.ActivationCodeToolTip;
                }

                return message;
            }
        }

        public string ServiceSettingsCaption
        {
            get
            {
                return ConsoleResources.ConfigurationServiceSettingsCaption;
            }
        }

        /// <summary>
        /// Always reports enabled and ignores assignments, so the base property can't disable this
        /// page.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return true;
            }
            set { }
        }

        private bool myIsServiceLoggingCheckBoxEnabled;

        public bool IsServiceLoggingCheckBoxEnabled
        {
            get
            {
                return myIsServiceLoggingCheckBoxEnabled;
            }
            set
            {
                if( myIsServiceLoggingCheckBoxEnabled != value )
                {
                    myIsServiceLoggingCheckBoxEnabled = value;
                    OnPropertyChanged( nameof( IsServiceLoggingCheckBoxEnabled ) );
                }
            }
        }


        private bool myIsServiceUsingVerboseLogging;

        public bool IsServiceUsingVerboseLogging
        {
            set
            {
                // The field changes before the service call, so the getter already reports the new
                // value during the call. If SetLoggingLevel throws, the old value comes back and
                // the exception propagates without any PropertyChanged.
                if( myIsServiceUsingVerboseLogging != value )
                {
                    JetLogger.Instance.Log();
                    myIsServiceUsingVerboseLogging = value;

                    try
                    {
                        if( myIsServiceUsingVerboseLogging )
                        {
                            Client().SetLoggingLevel( LoggingLevel.Verbose );
                        }
                        else
                        {
                            Client().SetLoggingLevel( LoggingLevel.Normal );
                        }

                        // No need to save ServiceLogging since we don't store it in the configuration.
                    }
                    catch
                    {
                        myIsServiceUsingVerboseLogging = !value;

                        throw;
                    }

                    OnPropertyChanged( nameof( IsServiceUsingVerboseLogging ) );
                }
            }
            get
            {
                return myIsServiceUsingVerboseLogging;
            }
        }

        private bool myIsConsoleLoggingEnabled;

        public bool IsConsoleLoggingEnabled
        {
            set
            {
                // Turning this on starts JetLogger writing to a file under the user's Personal
                // folder, and turning it off closes the logger. The choice is saved to settings
                // only after that succeeds, so a failure leaves both the field and the stored
                // setting at their old values.
                if( myIsConsoleLoggingEnabled != value )
                {
                    JetLogger.Instance.Log();

                    myIsConsoleLoggingEnabled = value;
                    try
                    {
                        if( myIsConsoleLoggingEnabled )
                        {
                            var logPath = GetLogFilePath( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), "Jet Admin Console Log {0}.txt" );

                            JetLogger.Instance.Init( logPath );
                        }
                        else
                        {
                            JetLogger.Instance.Close();
                        }
                    }
                    catch
                    {
                        myIsConsoleLoggingEnabled = !value;

                        throw;
                    }

                    SaveConsoleLogging( myIsConsoleLoggingEnabled );

                    OnPropertyChanged( nameof( IsConsoleLoggingEnabled ) );
                }
            }
            get
            {
                return myIsConsoleLoggingEnabled;
            }
        }

        private bool myIsActivationCodeEditEnabled;

        public bool IsActivationCodeEditButtonEnabled
        {
            get
            {
                return myIsActivationCodeEditEnabled;
            }
            set
            {
                if( myIsActivationCodeEditEnabled != value )
                {
                    myIsActivationCodeEditEnabled = value;
                    OnPropertyChanged( nameof( IsActivationCodeEditButtonEnabled ) );
                    OnPropertyChanged( nameof( IsActivationCodeEditButtonHidden ) );
                }
            }
        }

        /// <summary>
        /// True only while the edit button is enabled and editing is in progress; both setters that
        /// affect it raise its change.
        /// </summary>
        public bool IsActivationCodeEditButtonHidden
        {
            get
            {
                return IsActivationCodeEditButtonEnabled && EditingActivationCode;
            }
        }

        /// <summary>
        /// An empty or null code counts as valid, so saving is allowed with no code. For example,
        /// "abc" fails Guid.TryParse and disables the button, while a well-formed GUID enables it.
        /// </summary>
        public bool IsActivationCodeSaveButtonEnabled
        {
            get
            {
                return GetActivationCodeError( ActivationCode ) == null;
            }
        }

        public bool IsActivationCodeCancelButtonHidden
        {
            get
            {
                return !EditingActivationCode;
            }
        }

        public bool IsActivationCodeSaveButtonHidden
        {
            get
            {
                return !EditingActivationCode;
            }
        }

        private bool myEditingActivationCode;

        public bool EditingActivationCode
        {
            set
            {
                if( myEditingActivationCode != value )
                {
                    myEditingActivationCode = value;
                    OnPropertyChanged( nameof( EditingActivationCode ) );
                    OnPropertyChanged( nameof( IsActivationCodeEditButtonHidden ) );
                    OnPropertyChanged( nameof( IsActivationCodeSaveButtonHidden ) );
                    OnPropertyChanged( nameof( IsActivationCodeCancelButtonHidden ) );
                }
            }
            get
            {
                return myEditingActivationCode;
            }
        }

        public override string RibbonTemplateName
        {
            get
            {
                return "ServiceConfigurationRibbonTemplate";
            }
        }

        /// <summary>
        /// True only while no host is stored, the port setting is 7090 and no activation code is
        /// loaded. Changing any one of these makes it false.
        /// </summary>
        public bool InitialUse
        {
            get
            {
                return string.IsNullOrEmpty( Settings.Default.ConfigurationServiceHost ) &&
                       Settings.Default.DataSourceServicePort == 7090 &&
                       string.IsNullOrEmpty( ActivationCode );
            }
        }

        private ActivationServiceProxyClient myActivationProxyClient = null;

        public ActivationServiceProxyClient ActivationServiceProxyClient
        {
            get
            {
                // Reuses the cached client while its channel is Opened, and otherwise asks the
                // factory again. The as cast yields null for any other IActivationServiceProxy
                // implementation, and the next read then calls the factory again.
                if( myActivationProxyClient == null || myActivationProxyClient.State != CommunicationState.Opened )
                {
                    myActivationProxyClient = ActivationProxy() as ActivationServiceProxyClient;
                }

                return myActivationProxyClient;
            }
        }

        public bool CanRequestConnection
        {
            get;
            set;
        }

        public ServiceConfigurationManagerViewModel( Func<IDataSourceService> client, Func<IActivationServiceProxy> activationProxy ) : base( StringResources.SettingsCaption, ConsoleResources.ServiceConfigurationManagerToolTip, StringResources.SettingsCaption, ConsoleResources.ServiceConfigurationManagerToolTip )
        {
            // Debug.Assert runs only in debug builds. activationProxy is not checked here; it is
            // first called when ActivationServiceProxyClient is read.
            SD.Debug.Assert( client != null );
            JetLogger.Instance.Log();

            Client = client;
            ActivationProxy = activationProxy;
        }

        /// <summary>
        /// Persists Settings.Default; the console logging choice is saved on its own by
        /// SaveConsoleLogging when it changes.
        /// </summary>
        public void Save()
        {
            JetLogger.Instance.Log();

            Settings.Default.Save();
        }

        public void InitializeActivationCodeControls( bool connected )
        {
            // Leaves edit mode and enables the edit button only when connected. When connected,
            // the code is fetched and formatted as text; any exception is swallowed, so
            // ActivationCode keeps its previous value. When not connected, the code is cleared,
            // which also refreshes the save button state.
            EditingActivationCode = false;
            IsActivationCodeEditButtonEnabled = connected;

            if( connected )
            {
                try
                {
                    ActivationCode = ActivationServiceProxyClient.GetActivationCode().ToString();
                }
                catch
                {
                }
            }
            else
            {
                ActivationCode = string.Empty;
            }
        }

        /// <summary>
        /// Sets the field directly, so a value read from the service is shown without sending
        /// SetLoggingLevel back to it.
        /// </summary>
        public void InitializeServiceLoggingEnabled( bool value )
        {
            myIsServiceUsingVerboseLogging = value;
            OnPropertyChanged( nameof( IsServiceUsingVerboseLogging ) );
        }

        private void SaveConsoleLogging( bool isConsoleLoggingEnabled )
        {
            JetLogger.Instance.Log();

            Settings.Default.IsConsoleLoggingEnabled = isConsoleLoggingEnabled;
            Settings.Default.Save();
        }

        /// <summary>
        /// Returns the message only for a non-empty string that Guid.TryParse rejects. Null means
        /// valid, which the save button and the indexer both rely on.
        /// </summary>
        private string GetActivationCodeError( string activationCodeString )
        {
            if( !string.IsNullOrEmpty( activationCodeString ) && !Guid.TryParse( activationCodeString, out var activationCodeResult ) )
            {
                return ConsoleResources.InvalidActivationCodeMessage;
            }

            return null;
        }

        #region IDataErrorInfo

        /// <summary>
        /// The object-level error is always empty; validation happens per property through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        public string this[ string columnName ]
        {
            get
            {
                // WPF queries this indexer when it validates ActivationCode. Raising the
                // ActivationCodeToolTip change here keeps the tooltip text in step with the
                // current error.
                if( columnName == nameof( ActivationCode ) )
                {
                    OnPropertyChanged( nameof( ActivationCodeToolTip ) );
                    return GetActivationCodeError( ActivationCode );
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion IDataErrorInfo
    }
}
