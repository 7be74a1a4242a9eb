using System;
using System.Collections.Generic;
using System.Reflection;

using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using PririNor.Web.Areas.DataSources.Controllers;
using PririNor.Web.Areas.DataSources.Models;
using GartaDex;
using static GartaDex.Extensions;
using GartaDex.Resources;
using EnumExtensions = GartaDex.Resources.EnumExtensions;

namespace PririNor.Web.Areas.DataSources.Models.Nav
{
    /// <summary>
    /// A <see cref="NavDataSourceViewModel"/> is a wrapper around the properties of a <see cref="NavDataSourceInfoBase"/> to support model binding and validation.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class NavDataSourceViewModel : DataSourceViewModel
    {
        /// <summary>
        /// Filled on first read of DrilldownTypeItems and reused afterwards for this instance.
        /// </summary>
        private List<DropdownItemViewModel> myDrilldownTypes;

        /// <summary>
        /// An optional NAV domain to be appended to the user name when logging in.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Format to use when dropping NAV code or database objects.
        /// </summary>
        public NavSchemaObjectDropFormat DropFormat { get; set; }

        /// <summary>
        /// Language Code ID to use when logging in.
        /// </summary>
        public int LCID { get; set; }

        /// <summary>
        /// Gets or sets the path to the NAV client directory used for drilldown on table records.
        /// </summary>
        public string ClientPath { get; set; }

        /// <summary>
        /// Type of action to perform on drilldown.
        /// </summary>
        public NavDrilldownType DrilldownType { get; set; }

        /// <summary>
        /// Name of the server hosting NAV via RTC for drilldown.
        /// </summary>
        public string DrilldownServer { get; set; }

        /// <summary>
        /// Name of the RTC NAV 7.0 instance
        /// </summary>
        public string RoleTailoredClientInstance { get; set; }

        /// <summary>
        /// IP port used for the RTC NAV 7.0 drilldown.
        /// </summary>
        public int RoleTailoredClientDrilldownPort { get; set; }

        /// <summary>
        /// IP port used for the WebClient NAV 8.0 drilldown.
        /// </summary>
        public int WebClientDrilldownPort { get; set; }

        /// <summary>
        /// Name of the web client NAV 8.0 instance
        /// </summary>
        public string WebClientDrilldownInstance { get; set; }

        /// <summary>
        /// Regional format used when navigating to NAV 8.0 webclient pages.
        /// </summary>
        public string WebClientDrilldownRegionFormat { get; set; }

        /// <summary>
        /// Indicates if the drilldown web service communicates over SSL/HTTPS.
        /// </summary>
        public bool DrilldownUsesSsl { get; set; }

        /// <summary>
        /// Name of the computer hosting the NAV web services to be accessed.
        /// </summary>
        public string WebServiceServer { get; set; }

        /// <summary>
        /// IP port used for accessing NAV web services.
        /// </summary>
        public int WebServicePort { get; set; }

        /// <summary>
        /// Optional service instance name.
        /// </summary>
        public string WebServiceInstance { get; set; }

        /// <summary>
        /// Timeout to use, in seconds, when accessing NAV web services.
        /// </summary>
        public int WebServiceTimeout { get; set; }

        /// <summary>
        /// Indicates if the NAV web services communicate over SSL/HTTPS.
        /// </summary>
        public bool WebServiceUsesSsl { get; set; }

        /// <summary>
        /// Options are built from Type on first access and then cached. A later change to Type does
        /// not rebuild the list.
        /// </summary>
        public virtual IEnumerable<DropdownItemViewModel> DrilldownTypeItems
        {
            get
            {
                if (myDrilldownTypes == null)
                {
                    // For Business Central the product name is put before the translated label, so
                    // "X" becomes "Dynamics 365 Business Central X". Other types get the plain
                    // label.
                    string webClientDrilldownTranslation = Type == DataSourceType.NavDynamics365BusinessCentral ? string.Format("{0} {1}", "Dynamics 365 Business Central", NavDrilldownType.WebClient.GetTranslatedValue()) : NavDrilldownType.WebClient.GetTranslatedValue();
                    string webBasedServiceDrilldownTranslation = Type == DataSourceType.NavDynamics365BusinessCentral ? string.Format("{0} {1}", "Dynamics 365 Business Central", NavDrilldownType.RoleTailoredClient.GetTranslatedValue()) : NavDrilldownType.RoleTailoredClient.GetTranslatedValue();

                    myDrilldownTypes = new List<DropdownItemViewModel>();
                    // The no-drilldown option is always first, whatever the Type.
                    myDrilldownTypes.Add(new DropdownItemViewModel(((int)NavDrilldownType.Grid).ToString("D"), NavDrilldownType.Grid.GetTranslatedValue()));
                    // Finance and Operations sources get only two options: no drilldown and
                    // web-based services. Web client drilldown is left out.
                    if (Type != DataSourceType.NavDynamics365FinanceOperations)
                    {
                        myDrilldownTypes.Add(new DropdownItemViewModel(((int)NavDrilldownType.WebClient).ToString("D"), webClientDrilldownTranslation));
                    }

                    // As in AuthenticationTypes, item values are the enum's integer as a decimal
                    // string, so the posted choice binds back to DrilldownType.
                    myDrilldownTypes.Add(new DropdownItemViewModel(((int)NavDrilldownType.RoleTailoredClient).ToString("D"), webBasedServiceDrilldownTranslation));
                }

                return myDrilldownTypes;
            }
        }

        /// <summary>
        /// Identifier for the user to connect to NAV with.
        /// </summary>
        public string NavUserId { get; set; }

        /// <summary>
        /// Gets a value indicating the data source info already has a NAV password and none needs
        /// to be updated.
        /// </summary>
        public bool NavPasswordIsSet { get; set; }

        /// <summary>
        /// Password to connect to NAV web services with.
        /// </summary>
        public string NavPassword { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavDataSourceViewModel"/> class.
        /// </summary>
        public NavDataSourceViewModel() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavDataSourceViewModel"/> class.
        /// </summary>
        /// <param name="dataSourceInfo">A <see cref="NavDataSourceInfoBase"/> object to wrap.</param>
        /// <param name="users">A collection of <see cref="IdentityViewModel"/> objects.</param>
        internal NavDataSourceViewModel(NavDataSourceInfoBase dataSourceInfo, IEnumerable<Accounts.Models.IdentityViewModel> users) : base(dataSourceInfo, users)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            // DefaultDomain must be set before LoadRtcDataSourceInfo, which passes it to
            // UpdateDomainSetting.
            DefaultDomain = PririNor.Web.Helpers.SessionWrapper.Domain;

            // Drilldown fields and the domain are loaded only for RTC-based infos. For other infos
            // they keep their default values.
            NavRtcDataSourceInfo rtcDataSourceInfo = dataSourceInfo as NavRtcDataSourceInfo;
            if (rtcDataSourceInfo != null)
            {
                LoadRtcDataSourceInfo(rtcDataSourceInfo);
            }

            UserId = dataSourceInfo.UserId.Value;
            // Only whether a password exists is exposed; Password itself stays unset, so the
            // stored value is never sent to the view.
            PasswordIsSet = !string.IsNullOrEmpty(dataSourceInfo.Password.Value);

            DropFormat = dataSourceInfo.DropFormat.Value;
            LCID = dataSourceInfo.LCID.Value;
            ClientPath = dataSourceInfo.ClientPath.Value;

            WebServiceServer = dataSourceInfo.WebServiceServer.Value;
            WebServicePort = dataSourceInfo.WebServicePort.Value;
            WebServiceTimeout = dataSourceInfo.WebServiceTimeout.Value;
            WebServiceUsesSsl = dataSourceInfo.WebServiceUsesSsl.Value;
            WebServiceInstance = dataSourceInfo.WebServiceInstance.Value;
        }

        /// <summary>
        /// Updates the specified <see cref="DataSourceInfo"/> data source with the contents of this view model.
        /// </summary>
        /// <param name="dataSourceInfo">The data source to update.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="dataSourceInfo"/> parameter is <c>null</c>.</exception>
        internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            // Non-RTC infos are accepted and left unchanged here, unlike the other update methods,
            // which throw for a wrong type.
            NavRtcDataSourceInfo navDataSourceInfo = dataSourceInfo as NavRtcDataSourceInfo;

            if (navDataSourceInfo != null)
            {
                navDataSourceInfo.UserId.Value = UserId;
                // Only null or empty keeps the stored password. Whitespace-only input is saved as
                // the new password, unlike the remote-service model, which ignores whitespace.
                if (!string.IsNullOrEmpty(Password))
                {
                    navDataSourceInfo.Password.Value = Password;
                }
            }
        }

        /// <summary>
        /// Updates the specified <see cref="DataSourceInfo"/> data source with the contents of this view model.
        /// </summary>
        /// <param name="dataSourceInfo">The data source to update.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="dataSourceInfo"/> parameter is <c>null</c>.</exception>
        internal override void UpdateDisplayInfo(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            // Any NAV info type is accepted. Other DataSourceInfo types raise ArgumentException.
            NavDataSourceInfoBase navDataSourceInfo = dataSourceInfo as NavDataSourceInfoBase;
            if (navDataSourceInfo == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavDataSourceInfoBase), dataSourceInfo.GetType()));
            }

            // Shared display settings are written by the base class first, then the NAV-specific
            // drop format and LCID.
            base.UpdateDisplayInfo(navDataSourceInfo);

            navDataSourceInfo.DropFormat.Value = DropFormat;
            navDataSourceInfo.LCID.Value = LCID;
        }

        /// <summary>
        /// Updates the specified <see cref="DataSourceInfo"/> data source with the contents of this view model.
        /// </summary>
        /// <param name="dataSourceInfo">The data source to update.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="dataSourceInfo"/> parameter is <c>null</c>.</exception>
        internal override void UpdateDrilldownInfo(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            // Drilldown settings exist only on RTC infos, so any other type raises
            // ArgumentException.
            NavRtcDataSourceInfo navDataSourceInfo = dataSourceInfo as NavRtcDataSourceInfo;
            if (navDataSourceInfo == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavRtcDataSourceInfo), dataSourceInfo.GetType()));
            }

            // Every drilldown field is written on each save, including ones the chosen
            // DrilldownType does not use.
            navDataSourceInfo.ClientPath.Value = ClientPath;
            navDataSourceInfo.DrilldownType.Value = DrilldownType;
            navDataSourceInfo.DrilldownServer.Value = DrilldownServer;
            navDataSourceInfo.RoleTailoredClientInstance.Value = RoleTailoredClientInstance;
            navDataSourceInfo.RoleTailoredClientDrilldownPort.Value = RoleTailoredClientDrilldownPort;
            navDataSourceInfo.WebClientDrilldownInstance.Value = WebClientDrilldownInstance;
            navDataSourceInfo.WebClientDrilldownPort.Value = WebClientDrilldownPort;
            navDataSourceInfo.WebClientDrilldownRegionFormat.Value = WebClientDrilldownRegionFormat;
            navDataSourceInfo.DrilldownUsesSsl.Value = DrilldownUsesSsl;
        }

        /// <summary>
        /// Updates the specified <see cref="DataSourceInfo"/> data source with the contents of this view model.
        /// </summary>
        /// <param name="dataSourceInfo">The data source to update.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="dataSourceInfo"/> parameter is <c>null</c>.</exception>
        internal override void UpdateWebServiceInfo(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            NavDataSourceInfoBase navDataSourceInfo = dataSourceInfo as NavDataSourceInfoBase;
            if (navDataSourceInfo == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavDataSourceInfoBase), dataSourceInfo.GetType()));
            }

            navDataSourceInfo.WebServiceInstance.Value = WebServiceInstance;
            navDataSourceInfo.WebServiceServer.Value = WebServiceServer;
            navDataSourceInfo.WebServicePort.Value = WebServicePort;
            navDataSourceInfo.WebServiceUsesSsl.Value = WebServiceUsesSsl;

            // Instances of NavWebServiceDataSourceViewModel do not write WebServiceTimeout here,
            // so the stored timeout is kept. All other NAV models overwrite it.
            if (!(this is NavWebServiceDataSourceViewModel))
            {
                navDataSourceInfo.WebServiceTimeout.Value = WebServiceTimeout;
            }
        }

        /// <summary>
        /// Gets the caption used to define a property on the web form.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="info">A <see cref="DataSourceInfo"/>.</param>
        /// <returns>A formatted string used as the display caption of the property.</returns>
        internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
        {
            // RTC captions are looked up first, so for RTC infos names such as ClientPath get the
            // RTC caption rather than the general one below.
            NavRtcDataSourceInfo rtcInfo = info as NavRtcDataSourceInfo;
            string caption = string.Empty;
            if (rtcInfo != null)
            {
                caption = GetRtcPropertyCaption(propertyName, rtcInfo);
            }

            // An empty caption means the RTC lookup found no match, or the info is not RTC. The
            // name then falls through to the general NAV captions.
            if (!string.IsNullOrEmpty(caption))
            {
                return caption;
            }

            if (propertyName.IsEquivalentTo("Domain"))
            {
                return StringResources.DomainPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("LCID"))
            {
                return StringResources.LanguagePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DropFormat"))
            {
                return StringResources.DropFormatPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WindowsAuthentication"))
            {
                return StringResources.WindowsAuthenticationPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebServiceServer"))
            {
                return StringResources.WebServiceServerPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebServicePort"))
            {
                return StringResources.WebServicePortPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebServiceTimeout"))
            {
                return StringResources.WebServiceTimeoutPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("KeyAlgorithm"))
            {
                return StringResources.KeySearchAlgorithmPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("ClientPath"))
            {
                return StringResources.NavClientDirectoryPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebServiceInstance"))
            {
                return StringResources.WebServiceInstancePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebServiceUsesSsl"))
            {
                return StringResources.WebServiceUsesSslPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("UserId"))
            {
                return StringResources.UserIdPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("Password"))
            {
                return StringResources.PasswordPropertyCaption;
            }

            // Names matched by neither list get their captions from DataSourceViewModel.
            return base.GetPropertyCaption(propertyName, info);
        }

        private void LoadRtcDataSourceInfo(NavRtcDataSourceInfo rtcDataSourceInfo)
        {
            // Domain and user id are reconciled against the session's default domain before the
            // drilldown fields are copied.
            UpdateDomainSetting(rtcDataSourceInfo.Domain, rtcDataSourceInfo.UserId, DefaultDomain);

            DrilldownType = rtcDataSourceInfo.DrilldownType.Value;
            DrilldownServer = rtcDataSourceInfo.DrilldownServer.Value;
            RoleTailoredClientInstance = rtcDataSourceInfo.RoleTailoredClientInstance.Value;
            RoleTailoredClientDrilldownPort = rtcDataSourceInfo.RoleTailoredClientDrilldownPort.Value;
            WebClientDrilldownInstance = rtcDataSourceInfo.WebClientDrilldownInstance.Value;
            WebClientDrilldownPort = rtcDataSourceInfo.WebClientDrilldownPort.Value;
            WebClientDrilldownRegionFormat = rtcDataSourceInfo.WebClientDrilldownRegionFormat.Value;
            DrilldownUsesSsl = rtcDataSourceInfo.DrilldownUsesSsl.Value;
        }

        /// <summary>
        /// Returns string.Empty when the name is not an RTC field. Callers treat that as "no
        /// caption here".
        /// </summary>
        private string GetRtcPropertyCaption(string propertyName, NavRtcDataSourceInfo info)
        {
            if (propertyName.IsEquivalentTo("AuthenticationType"))
            {
                return StringResources.AuthenticationTypePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DrilldownServer"))
            {
                // The caption follows the drilldown type stored in the info, not the one currently
                // chosen in the view model. A change on the form shows the new caption only after
                // it is saved.
                if (info.DrilldownType.Value == NavDrilldownType.WebClient)
                {
                    return StringResources.RTCDrilldownServerPropertyCaption;
                }
                else
                {
                    return StringResources.DrilldownServerPropertyCaption;
                }
            }

            if (propertyName.IsEquivalentTo("DrilldownType"))
            {
                return StringResources.DrilldownTypePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("RoleTailoredClientDrilldownPort"))
            {
                return StringResources.RTCDrilldownPortPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("RoleTailoredClientInstance"))
            {
                return StringResources.RTCInstancePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebClientDrilldownPort"))
            {
                return StringResources.WebClientDrilldownPortPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebClientDrilldownInstance"))
            {
                return StringResources.WebClientDrilldownInstancePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DrilldownUsesSsl"))
            {
                return StringResources.DrilldownUsesSslPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("ClientPath"))
            {
                return StringResources.RTCDrilldownClientFolderPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("WebClientDrilldownRegionFormat"))
            {
                return StringResources.WebClientDrilldownRegionFormatPropertyCaption;
            }

            return string.Empty;
        }
    }
}
