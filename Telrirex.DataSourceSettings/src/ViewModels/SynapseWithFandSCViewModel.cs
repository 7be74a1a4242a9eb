/*
 * Assembles the settings pages for this data source type and tests its connection. GetPages gives
 * the General, Connection, Display and Advanced pages one shared Info object, so an edit on any
 * page lands on the same settings; TestConnection opens a data source built from those settings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.SynapseWithFandSC;
using Telrirex.Data.Shared.SynapseWithFandSC;
using Telrirex.Framework;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class SynapseWithFandSCViewModel : DataSourceViewModel
    {
        #region Properties

        /// <summary>
        /// Casts the base class's Info to the type this constructor accepts.
        /// </summary>
        public SynapseWithFandSCDataSourceInfo Info
        {
            get { return (SynapseWithFandSCDataSourceInfo)base.Info; }
        }

        #endregion

        #region Constructor

        public SynapseWithFandSCViewModel(SynapseWithFandSCDataSourceInfo info)
            : base(info)
        {
        }

        #endregion

        #region DataSourceViewModel Overrides

        protected override IEnumerable<IPageViewModel> GetPages()
        {
            return
                new List<IPageViewModel>
                {
                    new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
                    new SynapseWithFandSCConnectionViewModel(Info, StringResources.ConnectionHeader, StringResources.ConnectionCaption),
                    new SynapseWithFandSCDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption),
                    new SynapseWithFandSCAdvancedViewModel(Info, StringResources.AdvancedDataSourcesSettingsHeader, StringResources.AdvancedCaption, true, false)
                };
        }

        protected override void TestConnection(Stopwatch stopWatch)
        {
            // The |= adds TLS 1.2 to the process-wide ServicePointManager protocols without
            // dropping any that are already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            // The stopwatch stops only after both the open and the company check succeed, so the
            // measured time covers both. If either one throws, the exception leaves without
            // stopping the stopwatch, and the using block still disposes the data source.
            using (var dataSource = JetDataSourceFactory.CreateDataSource(Info, false))
            {
                DataSourceManager.Instance.OpenDataSource(dataSource);
                dataSource.OpenCompany(); // Verify that company actually exists
                stopWatch.Stop();
            }
        }


        #endregion
    }

}
