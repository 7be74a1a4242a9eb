/*
 * Keeps one DrilldownDataSourceView per data source name in a cache that is filled on demand. A
 * view is loaded on first request, either from the settings service or from the local XML file at
 * DrilldownViewsPath, depending on UseCentralizedSettings. SaveDrilldownViews writes every cached
 * view to the store the same flag selects. Reset empties the cache, so the next request reloads
 * from the store and unsaved changes are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using TalbeTia;
using Telrirex.Data.Shared;
using Telrirex.Framework;
using Telrirex.Services.Client;

using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Drilldown
{
    /// <summary>
    /// Represents a singleton class that manages drilldown view collections.
    /// </summary>
    internal class DrilldownViewManager
    {
        #region Private Static Field(s)

        private static DrilldownViewManager myInstance;

        #endregion

        #region Private Fields

        /// <summary>
        /// Keyed by data source name using CurrentCultureIgnoreCase, so "Sales" and "SALES" share
        /// one entry.
        /// </summary>
        private Dictionary<string, DrilldownDataSourceView> myDrilldownViews;

        #endregion

        #region Public Static Properties

        public static DrilldownViewManager Instance
        {
            get
            {
                return myInstance ?? (myInstance = new DrilldownViewManager());
            }
        }
        #endregion

        #region Private Instance Properties

        private Dictionary<string, DrilldownDataSourceView> DrilldownViews
        {
            get
            {
                return myDrilldownViews ?? (myDrilldownViews = new Dictionary<string, DrilldownDataSourceView>(StringComparer.CurrentCultureIgnoreCase));
            }
        }
        #endregion

        #region Constructors

        private DrilldownViewManager()
        {
        }
        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Gets the DrilldownDataSourceView instance for the specified data source.
        /// </summary>
        /// <param name="dataSource">The DataSourceInfo.</param>
        /// <returns>A DrilldownDataSourceView instance for the specified data source.</returns>
        public DrilldownDataSourceView GetDrilldownView(DataSourceInfo dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            // Loads only on first request. Later calls return the cached view until Reset is
            // called.
            if (!this.DrilldownViews.ContainsKey(dataSource.Name))
            {
                if (JetSettings.Instance.UseCentralizedSettings)
                {
                    this.DrilldownViews.Add(dataSource.Name, this.LoadCentralizedDrilldownViews(dataSource));
                }
                else
                {
                    this.DrilldownViews.Add(dataSource.Name, this.LoadLocalDrilldownViews(dataSource));
                }
            }

            return this.DrilldownViews[dataSource.Name];
        }

        /// <summary>
        /// Saves the drilldown view.
        /// </summary>
        public void SaveDrilldownViews()
        {
            if (JetSettings.Instance.UseCentralizedSettings)
            {
                this.SaveCentralizedDrilldownViews();
            }
            else
            {
                this.SaveLocalDrilldownViews();
            }
        }

        /// <summary>
        /// Resets the instance.
        /// </summary>
        public void Reset()
        {
            this.DrilldownViews.Clear();
        }

        #endregion

        #region Private Instance Methods

        private DrilldownDataSourceView LoadCentralizedDrilldownViews(DataSourceInfo dataSource)
        {
            string drilldownViewsXml = null;

            using (var client = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
            {
                // A data source without an Id leaves the XML null, which falls through to an empty
                // view.
                if (dataSource.Id != null)
                {
                    drilldownViewsXml = client.ReadUserDrilldownViews((int)dataSource.Id);
                }
            }

            // An empty view named after the data source is returned when there is no stored XML.
            if (string.IsNullOrEmpty(drilldownViewsXml))
            {
                return new DrilldownDataSourceView(dataSource.Name);
            }

            // Only errors from DrilldownDataSourceView.Load are wrapped in BelroTiaException. The
            // reader is closed whether or not Load succeeds.
            var xmlReader = XDocument.Parse(drilldownViewsXml).CreateReader();
            try
            {
                return DrilldownDataSourceView.Load(xmlReader);
            }
            catch (Exception ex)
            {
                throw new BelroTiaException(StringResources.InvalidDrilldownViewMessage, ex);
            }
            finally
            {
                xmlReader.Close();
            }
        }

        private DrilldownDataSourceView LoadLocalDrilldownViews(DataSourceInfo dataSource)
        {
            if (!File.Exists(dataSource.DrilldownViewsPath))
            {
                return new DrilldownDataSourceView(dataSource.Name);
            }

            var reader = new XmlTextReader(dataSource.DrilldownViewsPath);
            // With no resolver, external references in the file are not fetched while reading.
            reader.XmlResolver = null;

            try
            {
                return DrilldownDataSourceView.Load(reader);
            }
            catch (Exception ex)
            {
                throw new BelroTiaException(StringResources.InvalidDrilldownViewMessage, ex);
            }
            finally
            {
                reader.Close();
            }
        }

        private void SaveCentralizedDrilldownViews()
        {
            using (var client = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
            {
                foreach (var pair in this.DrilldownViews)
                {
                    // Each cache key is looked up in the data source settings. Sources without an
                    // Id are skipped.
                    var dataSource = JetDataSourceSettings.DataSources[pair.Key];

                    if (dataSource.Id != null)
                    {
                        using (var stream = new MemoryStream())
                        {
                            // The view is written as UTF-8 into memory and flushed. The stream is
                            // then rewound so the StreamReader reads the whole document from the
                            // start as the string sent to the service.
                            var xmlWriter = new XmlTextWriter(stream, Encoding.UTF8);
                            pair.Value.Write(xmlWriter);
                            xmlWriter.Flush();

                            stream.Position = 0;
                            var streamReader = new StreamReader(stream);

                            client.UpdateUserDrilldownViews((int)dataSource.Id, streamReader.ReadToEnd());
                        }
                    }
                }
            }
        }
                
        private void SaveLocalDrilldownViews()
        {
            foreach (var pair in this.DrilldownViews)
            {
                // Overwrites the file at DrilldownViewsPath for each cached view. The writer is
                // closed in finally even if Write throws.
                var xmlWriter = new XmlTextWriter(JetDataSourceSettings.DataSources[pair.Key].DrilldownViewsPath, Encoding.UTF8);
                try
                {
                    pair.Value.Write(xmlWriter);
                }
                finally
                {
                    xmlWriter.Close();
                }
            }
        }
        #endregion
    }
}
