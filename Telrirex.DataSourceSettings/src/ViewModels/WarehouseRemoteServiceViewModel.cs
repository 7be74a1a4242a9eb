/*
 * Builds the settings pages for the remote warehouse source and tests its connection over HTTPS.
 * GetPages hands one Info object to the General, Authentication, Connection, Display and Advanced
 * pages. TestConnection resets the temporary certificates, tunes the service point for the
 * server's URL, delegates to the base test, and then copies the allowed certificate thumbprint
 * into the Connection page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{

    [Obfuscation(Exclude = true)]
    internal class WarehouseRemoteServiceViewModel : DataSourceViewModel
    {
        #region Properties

        public WarehouseRemoteServiceDataSourceInfo Info
        {
            get { return (WarehouseRemoteServiceDataSourceInfo)base.Info; }
        }

        #endregion

        #region Constructor

        public WarehouseRemoteServiceViewModel(WarehouseRemoteServiceDataSourceInfo info)
            : base(info)
        {
        }

        #endregion

        #region DataSourceViewModel Overrides

        protected override IEnumerable<IPageViewModel> GetPages()
        {
            var authenticationSubModel = new WarehouseRemoteServiceAuthenticationViewModel(Info,
                                                                               StringResources.AuthenticationHeader,
                                                                               StringResources.AuthenticationCaption);

            return
                new List<IPageViewModel>
                {
                    new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
                    authenticationSubModel,
                    new RemoteServiceConnectionViewModel(Info, false),
                    new AdoDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption),
                    new WarehouseRemoteServiceAdvancedViewModel(Info, StringResources.AdvancedDataSourcesSettingsHeader, StringResources.AdvancedCaption)
                };
        }

        protected override void TestConnection(Stopwatch stopWatch)
        {
            //This addresses certficate failures caused by outdated windows 7 instances.
            //See: http://stackoverflow.com/questions/4619088/windows-7-tls-ssl-fails-to-handshake-with-some-web-servers
            try
            {
                // Cleared before each test so certificates gathered in an earlier attempt don't
                // carry over into this one.
                Info.TemporaryCertificates.Clear();
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var url = new Uri(string.Format("https://{0}:{1}", Info.Server.Value, Info.Port.Value));
                // Looks up the ServicePoint for that URL so its MaxIdleTime can be set to zero,
                // which closes idle connections to this endpoint instead of reusing them.
                var sp = ServicePointManager.FindServicePoint(url);
                //http://stackoverflow.com/questions/1686138/webrequest-sometimes-reuses-an-existing-connection-but-the-server-is-actually-c -->
                sp.MaxIdleTime = 0;
                base.TestConnection(stopWatch);
                // Looked up after the base test so the thumbprint accepted during that test
                // reaches the UI; without a Connection page there is nothing to update.
                var connectionPage = Pages.FirstOrDefault(page => page is RemoteServiceConnectionViewModel) as RemoteServiceConnectionViewModel;
                if (connectionPage == null)
                    return;
                connectionPage.AllowedCertificateThumbprint.Value = Info.AllowedCertificateThumbprint;
            }
            catch (UriFormatException)
            {
                // Any UriFormatException in the try block, including one from the base test, is
                // reported as an invalid-server message built with Info.Server; other exceptions
                // pass through unchanged.
                throw new BelroTiaException(string.Format(StringResources.InvalidServerMessage,Info.Server));
            }
        }

        #endregion
    }

}
