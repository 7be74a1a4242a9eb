namespace Telrirex.DataSourceSettings.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using Telrirex.AI;
    using Telrirex.Data;
    using Telrirex.Data.Nav;
    using Telrirex.Data.Shared.Nav;
    using Telrirex.Framework;
    using GartaDex;
    using GartaDex.Resources;

    /// <summary>
    /// Syncs a web service data source with Lineos: gets (or creates) the AI collection of the
    /// source, sends the schema of its tables to it and waits for the service to take it in. Only
    /// a finished sync stores the collection id and the time on the data source settings.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class LineosConfigurationWindowViewModel : ViewModelBase
    {
        private readonly NavWebServiceDataSourceInfo myDataSourceInfo;
        private CancellationTokenSource myCancellation;
        private string myStatus;
        private bool myIsConfiguring;

        public LineosConfigurationWindowViewModel(NavWebServiceDataSourceInfo dataSourceInfo)
        {
            myDataSourceInfo = dataSourceInfo ?? throw new ArgumentNullException(nameof(dataSourceInfo));
        }

        public string DataSourceName => myDataSourceInfo.Name;

        public string Status
        {
            get => myStatus;
            private set
            {
                if (myStatus != value)
                {
                    myStatus = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public bool IsConfiguring
        {
            get => myIsConfiguring;
            private set
            {
                if (myIsConfiguring != value)
                {
                    myIsConfiguring = value;
                    OnPropertyChanged("IsConfiguring");
                }
            }
        }

        /// <summary>
        /// While the sync runs the data source settings say so (the ribbon and the data source
        /// windows look at it). A failure is logged and shown in Status; it leaves the settings as
        /// they were.
        /// </summary>
        public async Task OpenConfigureAuthorAssistAsync()
        {
            if (IsConfiguring)
            {
                return;
            }

            myCancellation = new CancellationTokenSource();
            var token = myCancellation.Token;
            IsConfiguring = true;
            Status = StringResources.LineosSyncingMessage;
            JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist = true;
            JetDataSourceSettings.DataSources.ConfigureAIAuthorAssistMessage = Status;
            try
            {
                string collectionId = await Task.Run(() => Sync(token));
                token.ThrowIfCancellationRequested();

                myDataSourceInfo.AICollectionId = collectionId;
                myDataSourceInfo.AICollectionLastConfigured = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
                JetDataSourceSettings.DataSources.Save();
                Status = StringResources.LineosSyncCompletedMessage;
            }
            catch (OperationCanceledException)
            {
                Status = StringResources.OperationCancelledMessage;
            }
            catch (Exception e)
            {
                JetLogger.Instance.Log(e);
                Status = string.Format(StringResources.LineosSyncFailedMessage, e.GetErrorMessage(false));
            }
            finally
            {
                IsConfiguring = false;
                JetDataSourceSettings.DataSources.IsConfigureAIAuthorAssist = false;
                JetDataSourceSettings.DataSources.ConfigureAIAuthorAssistMessage = string.Empty;
            }
        }

        /// <summary>
        /// Stops the sync at its next step; nothing of it is saved.
        /// </summary>
        public void CancelConfigureAuthorAssist()
        {
            myCancellation?.Cancel();
        }

        /// <summary>
        /// Returns the id of the collection that now holds the schema.
        /// </summary>
        private string Sync(CancellationToken token)
        {
            // The stored collection is reused while the service still has it.
            string collectionId = myDataSourceInfo.AICollectionId?.Value;
            if (string.IsNullOrEmpty(collectionId) || !AiAssistManager.IsCollectionExists(collectionId))
            {
                collectionId = AiAssistManager.CreateCollection(myDataSourceInfo.Name);
                if (string.IsNullOrEmpty(collectionId))
                {
                    throw new BelroTiaException("The AI service created no collection for '" + myDataSourceInfo.Name + "'.");
                }
            }

            token.ThrowIfCancellationRequested();
            var objects = ReadSchema(token);

            token.ThrowIfCancellationRequested();
            string jobId = AiAssistManager.IngestCollection(collectionId, objects);
            AiAssistManager.WaitForJobCompletion(collectionId, jobId);
            return collectionId;
        }

        /// <summary>
        /// One JSON object a table: its name, caption and fields.
        /// </summary>
        private Dictionary<string, string> ReadSchema(CancellationToken token)
        {
            var objects = new Dictionary<string, string>();
            using (var dataSource = TelrirexDataSourceFactory.CreateDataSource(myDataSourceInfo))
            {
                DataSourceManager.Instance.OpenDataSource(dataSource);
                dataSource.OpenCompany();
                foreach (var table in dataSource.Schema.Tables.ToList())
                {
                    token.ThrowIfCancellationRequested();
                    if (table is NavTableInfo navTable)
                    {
                        navTable.IsConfigureAIAuthorAssist = true;
                    }

                    var fields = new JArray(table.Fields.Select(f => new JObject { ["name"] = f.Name, ["caption"] = f.Caption }));
                    objects[table.Name] = new JObject { ["name"] = table.Name, ["caption"] = table.Caption, ["fields"] = fields }.ToString(Newtonsoft.Json.Formatting.None);
                }
            }

            return objects;
        }
    }
}
