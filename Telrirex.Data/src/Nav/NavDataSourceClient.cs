/*
 * Runs the data source in a separate TelrirexFrontServer process and forwards each call to it over
 * a duplex named-pipe WCF channel, with this object as the callback target. The server reports
 * failures through the SetError callback into one LastError field that all calls share. Each
 * forwarding method clears LastError, makes its call, then rethrows whatever arrived. Query calls
 * run on a worker task while the calling thread handles calc-field requests that the
 * EvaluateCalcField callback queues, so CalcFieldDelegate always runs on the caller's thread.
 * Schemas are built once per company and filled lazily: their request handlers fetch tables,
 * fields, keys and details from the server and then unsubscribe, so each one runs only once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared;
using GartaDex;
using EventArgs = System.EventArgs;
using IListQuery = Telrirex.Data.Shared.IListQuery;
using IQuery = Telrirex.Data.Shared.IQuery;
using QueryInfo = Telrirex.Data.Shared.QueryInfo;

namespace Telrirex.Data.Nav
{
    [CallbackBehavior(IncludeExceptionDetailInFaults=true,ConcurrencyMode=ConcurrencyMode.Multiple,UseSynchronizationContext=false,MaxItemsInObjectGraph=int.MaxValue)]
    class NavDataSourceClient : INavDataSource, ITelrirexDataSource, IDisposable, INavDataSourceCallback
    {
        /// <summary>
        /// A calc-field request passed from a WCF callback thread to the thread inside Execute;
        /// Result holds either the value or the exception, and Complete is set once Result is
        /// final.
        /// </summary>
        class CalcFieldItem
        {
            public CalcFieldItem(string calcField, RecordKey key)
            {
                CalcField = calcField;
                RecordKey = key;
            }

            public string CalcField { get; }
            public RecordKey RecordKey { get; }
            public bool Complete { get; set; }
            public object Result { get; set; }
        }

        public event EventHandler<QueryProgressReportedEventArgs> QueryProgressReported;
        public event EventHandler<LoadCentralizedTableDetailsEventArgs> CentralizedTableDetailsRequested;
        public event EventHandler<DrilldownFormRequestedEventArgs> CentralizedDrilldownFormRequested;

        /// <summary>
        /// Schemas keyed by company name, created on first use through CompanySchemas and kept
        /// after Close.
        /// </summary>
        private Dictionary<string, DataSourceSchema> myCompanySchemas;
        private NotifyDelegate myNotifyDelegate;
        /// <summary>
        /// Filled by EvaluateCalcField and emptied only inside Execute's polling loop.
        /// </summary>
        private ConcurrentQueue<CalcFieldItem> CalcFieldsToEvaluate { get; } = new ConcurrentQueue<CalcFieldItem>();

        /// <summary>
        /// The server process and channel are ready once this returns, but the client starts
        /// Closed, so callers must Open it before use (the Schema getter opens it for its own
        /// call).
        /// </summary>
        public NavDataSourceClient(NavCFrontDataSourceInfo info, bool enableLogging, string logFilePath = null)
        {
            Info = info;
            CreateDataSourceService(enableLogging, logFilePath);
            State = DataSourceState.Closed;
        }

        [HandleProcessCorruptedStateExceptions]
        private void CreateDataSourceService(bool enableLogging, string logFilePath)
        {
            // The one id serves as the name of the wait event, the first start argument, and the
            // pipe path, so client and server find each other through it.
            var id = Guid.NewGuid().ToString();

            // The arguments are space-separated: id, whether the server type is Sql, the logging
            // flag, and the log path, which a null path turns into an empty string.
            var startArguments = string.Format("{0} {1} {2} {3}", id, (((NavCFrontDataSourceInfo)Info).ServerType == NavServerType.Sql), enableLogging, logFilePath);

            var assemblyDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var startInfo = new ProcessStartInfo(Path.Combine(assemblyDirectoryPath, "TelrirexFrontServer.exe"))
            {
                Arguments = startArguments,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // The named event is created before the process starts so the server can open it by
            // name; with AutoReset, each Set releases one waiter.
            WaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, id);
            Process.Start(startInfo);
            // The result of WaitOne is not checked, so the channel below is created after the
            // signal or after the 30 seconds, whichever comes first.
            WaitHandle.WaitOne(30000); // Wait up to 30 seconds for the TelrirexFrontServer to open the named event above

            var dsServiceEndpoint = "NavDataSourceService";
            var address = new EndpointAddress($"net.pipe://localhost/{id}/{dsServiceEndpoint}");

            // Infinite timeouts mean a long query is never cut off by WCF; the quotas below are
            // raised to their maximums so large result sets and deep object graphs pass through.
            var binding = new NetNamedPipeBinding
            {
                SendTimeout = TimeSpan.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = long.MaxValue;

            try
            {
                // Duplex factory: the InstanceContext wraps this object, so the server's callbacks
                // arrive at the INavDataSourceCallback members below.
                var channelFactory = new DuplexChannelFactory<INavDataSourceService>(typeof(NavDataSourceClient), binding);
                var instanceContext = new InstanceContext(this);

                // The channel is created through BeginInvoke on a pool thread, and EndInvoke
                // blocks until that finishes and rethrows any exception it raised.
                Action action = delegate
                {
                    DataSource = channelFactory.CreateChannel(instanceContext, address);
                };

                var callback = new AsyncCallback(asyncResult => { });
                var result = action.BeginInvoke(callback, null);
                action.EndInvoke(result);

                LastError = null;
                // Initialize passes the connection info and edition; any error the server reports
                // arrives through SetError and is thrown just below.
                DataSource.Initialize((NavCFrontDataSourceInfo)Info, ProductManager.Instance.EditionType);

                if (LastError != null)
                {
                    throw LastError;
                }
            }
            catch (Exception)
            {
                // On any failure the named event is signalled, as Dispose also does, and the
                // exception is rethrown unchanged.
                WaitHandle.Set();
                throw;
            }
        }

        #region ITelrirexDataSource Members

        DataSourceInfo ITelrirexDataSource.Info
        {
            get { return Info; }
        }

        public NavDataSourceInfoBase Info { get; set; }

        public DataSourceSchema Schema
        {
            // Opens the client and the default company when needed, then returns the cached schema
            // for the current company or creates one. On a closed client the sequence is Open,
            // OpenCompany, build, then Close, which clears CurrentCompany again.
            get
            {
                // Captured before Open so the finally block closes only a client that was closed
                // on entry.
                var state = State;
                try
                {
                    Open();
                    if (string.IsNullOrEmpty(CurrentCompany))
                    {
                        OpenCompany();
                    }
                    if (!CompanySchemas.ContainsKey(CurrentCompany))
                    {
                        // The schema's handlers run on first access to each part, so creating it
                        // makes no server call.
                        var schema = new NavDataSourceSchema();
                        schema.TablesRequested += HandleTablesRequested;
                        schema.DimensionsRequested += HandleDimensionsRequested;
                        schema.GlobalDimensionsRequested += HandleGlobalDimensionsRequested;
                        schema.HasBusinessUnitsRequested += HandleHasBusinessUnitsRequested;
                        schema.FavoritesChanged += HandleFavoritesRequested;
                        CompanySchemas[CurrentCompany] = schema;
                    }
                    return CompanySchemas[CurrentCompany];
                }
                finally
                {
                    if (state == DataSourceState.Closed)
                    {
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Safe as long as Schema only ever stores NavDataSourceSchema instances, which is all the
        /// getter creates.
        /// </summary>
        public NavDataSourceSchema NavSchema { get { return (NavDataSourceSchema)Schema; } }

        public DataSourceState State { get; private set; }

        public string CurrentCompany { get; private set; }
        #endregion

        private Dictionary<string, DataSourceSchema> CompanySchemas
        {
            get { return myCompanySchemas ?? (myCompanySchemas = new Dictionary<string, DataSourceSchema>()); }
        }

        private INavDataSourceService DataSource { get; set; }
        private EventWaitHandle WaitHandle { get; set; }
        private Exception LastError { get; set; }

        public CalcFieldDelegate CalcFieldDelegate { get; set; }

        private NotifyDelegate NotifyDelegate
        {
            get { return myNotifyDelegate; }
            set
            {
                // Notify is switched on at the service when a delegate is set and off when the
                // one set before is cleared.
                if (value != null || myNotifyDelegate != null)
                {
                    DataSource.UseNotifyCallback = value != null;
                }
                myNotifyDelegate = value;
            }
        }

        /// <summary>
        /// Runs the call on a pool thread while this thread polls the queue without waiting,
        /// answering each calc-field request the server makes during the call. The exception from a
        /// failed delegate becomes the item's Result so the callback can send it back. Complete is
        /// set in finally so the waiting callback always stops. GetResult then rethrows a task
        /// failure as the original exception rather than an AggregateException.
        /// </summary>
        private T2 Execute<T1, T2>(Func<T1, T2> action, T1 parameter)
        {
            var result = default(T2);
            var task = Task.Run(() => { result = action(parameter); });

            while (!task.IsCompleted)
            {
                if (CalcFieldsToEvaluate.Count > 0)
                {
                    CalcFieldItem item;

                    // TryDequeue can still fail after the count check, so an empty dequeue just
                    // moves on to the next pass.
                    if (CalcFieldsToEvaluate.TryDequeue(out item))
                    {
                        try
                        {
                            if (CalcFieldDelegate == null)
                            {
                                throw new InvalidOperationException("The CalcFieldDelegate property must be set in order to use CalcFields.");
                            }

                            item.Result = CalcFieldDelegate(item.CalcField, item.RecordKey);
                        }
                        catch (Exception ex)
                        {
                            item.Result = ex;
                        }
                        finally
                        {
                            item.Complete = true;
                        }
                    }

                }
            }

            task.GetAwaiter().GetResult();
            return result;
        }

        #region INavDataSource Members

        #region INegotiationDataSource Members

        public object ExecuteQuery(IQuery query)
        {
            LastError = null;
            // Every query must be an IListQuery; its NotifyDelegate, possibly null, switches
            // record streaming on at the service for this call.
            NotifyDelegate = ((IListQuery)query).NotifyDelegate;
            try
            {
                var result = Execute(DataSource.ExecuteQuery, query);
                if (LastError != null)
                {
                    throw LastError;
                }

                // Only table-field or table-key queries with the default result type are reshaped:
                // the jagged rows become a rectangular array.
                if ((query.QueryType == QueryTypes.TableFieldsOrTableKeys && query.ResultType == ResultTypes.Default))
                {
                    var rectangularArray = ((object[][])result).ToRectangularArray();
                    // Fields are filled from the server's QueryFields only when the caller passed
                    // none, sorted by name if OrderFields is set; a caller's own list is kept.
                    if (((IListQuery)query).Fields.Count == 0)
                    {
                        var fields = DataSource.QueryFields;
                        if (fields != null)
                        {
                            ((IListQuery)query).Fields.AddRange(((IListQuery)query).OrderFields ? fields.OrderBy(field => field) : fields);
                        }
                    }
                    // An empty result still carries the column count, so 3 fields and no rows give
                    // an object[0, 3].
                    if (rectangularArray.GetLength(0) == 0)
                    {
                        rectangularArray = new object[0, ((IListQuery)query).Fields.Count];
                    }
                    result = rectangularArray;
                }
                return result;
            }
            finally
            {
                // Clearing the delegate here switches notify off at the service, even when the
                // query throws.
                NotifyDelegate = null;
            }
        }

        public object[] ExecuteQueries(IQuery[] queries)
        {
            LastError = null;
            if (queries.Length != 0)
            {
                // The notify delegate comes from the first query only; an empty array leaves
                // notify off.
                NotifyDelegate = ((IListQuery)queries[0]).NotifyDelegate;
            }
            try
            {
                var result = Execute(DataSource.ExecuteQueries, queries);
                return LastError == null ? result : throw LastError;
            }
            finally
            {
                NotifyDelegate = null;
            }
        }

        #endregion

        public string[] GetCompanies()
        {
            LastError = null;
            // The cast is needed because the channel is typed as INavDataSourceService; the
            // overload below with a filter works the same way.
            var companies = ((ITelrirexDataSource)DataSource).GetCompanies();
            if (LastError != null)
            {
                throw LastError;
            }
            return companies;
        }

        public string[] GetCompanies(string companyFilter)
        {
            LastError = null;
            var companies = ((ITelrirexDataSource)DataSource).GetCompanies(companyFilter);
            if (LastError != null)
            {
                throw LastError;
            }
            return companies;
        }

        public void Open()
        {
            // Does nothing on an already open client. Info is pushed to the service before each
            // Open so it connects with the current settings, and State turns Open only if no error
            // was reported.
            if (State == DataSourceState.Closed)
            {
                LastError = null;
                DataSource.Info = Info;
                DataSource.Open();
                if (LastError != null)
                {
                    throw LastError;
                }
                State = DataSourceState.Open;
            }
        }

        public void Close()
        {
            // State and CurrentCompany are reset before the error check, so the client counts as
            // closed even when the server reports a failure.
            if (State == DataSourceState.Open)
            {
                LastError = null;
                DataSource.Close();
                State = DataSourceState.Closed;
                CurrentCompany = string.Empty;
                if (LastError != null)
                {
                    throw LastError;
                }
            }
        }

        public void OpenCompany()
        {
            // Delegates to the overload, which treats an empty name the same way.
            OpenCompany((string)Info.DefaultCompany);
        }

        public void OpenCompany(string company)
        {
            // Null or empty means the default company. If the name equals CurrentCompany no call
            // is made: with "A" current, OpenCompany("A") does nothing. CurrentCompany changes
            // only after a call with no error.
            if (string.IsNullOrEmpty(company))
            {
                company = (string)Info.DefaultCompany;
            }
            if (company != CurrentCompany)
            {
                LastError = null;
                ((ITelrirexDataSource)DataSource).OpenCompany(company);
                if (LastError != null)
                {
                    throw LastError;
                }
                CurrentCompany = company;
            }
        }

        public void CancelQuery()
        {
            LastError = null;
            DataSource.CancelQuery();
            if (LastError != null)
            {
                throw LastError;
            }
        }

        public void PrefetchQuery(IQuery query, string company)
        {
            LastError = null;
            DataSource.PrefetchQuery(query, company);
            if (LastError != null)
            {
                throw LastError;
            }
        }

        public void OpenLocalDataSource()
        {
            LastError = null;
            DataSource.OpenLocalDataSource();
            if (LastError != null)
            {
                throw LastError;
            }
        }

        public void CloseLocalDataSource()
        {
            LastError = null;
            DataSource.CloseLocalDataSource();
            if (LastError != null)
            {
                throw LastError;
            }
        }

        public void ClearQueryFilterCache()
        {
            LastError = null;
            DataSource.ClearQueryFilterCache();
            if (LastError != null)
            {
                throw LastError;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        [MethodImpl(MethodImplOptions.NoOptimization)]
        object INavDataSourceCallback.EvaluateCalcField(string calcField, RecordKey record, out ExceptionInfo exception)
        {
            exception = null;

            var item = new CalcFieldItem(calcField, record);
            CalcFieldsToEvaluate.Enqueue(item);
            while (!item.Complete)
            {
            }

            // A failure is handed back as serialized ExceptionInfo with a null result, not thrown
            // across the channel.
            if (item.Result is Exception)
            {
                exception = ((Exception)item.Result).Serialize();
                return null;
            }
            return item.Result;
        }

        [HandleProcessCorruptedStateExceptions]
        void INavDataSourceCallback.SetError(ExceptionInfo exception)
        {
            // The deserialized exception waits in LastError until the forwarding method that made
            // the call checks it and throws it.
            LastError = exception.Deserialize();
        }

        [HandleProcessCorruptedStateExceptions]
        void INavDataSourceCallback.ReportProgress(QueryProgressReportedEventArgs e, out ExceptionInfo exception)
        {
            exception = null;
            try
            {
                // Handler exceptions are serialized back to the service instead of escaping the
                // callback.
                OnQueryProgressReported(e);
            }
            catch (Exception ex)
            {
                exception = ex.Serialize();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        void INavDataSourceCallback.NotifyRecordsFound(FieldCollection fields, object[][] records, out ExceptionInfo exception)
        {
            exception = null;
            try
            {
                // Each batch of found records goes to the delegate set for the current
                // ExecuteQuery or ExecuteQueries call; if none is set, an
                // InvalidOperationException is sent back.
                if (NotifyDelegate != null)
                {
                    NotifyDelegate(fields, records);
                }
                else
                {
                    exception = new InvalidOperationException("Notify was called but no NotifyDelegate has been set on the client.").Serialize();
                }
            }
            catch(Exception ex)
            {
                exception = ex.Serialize();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        XElement INavDataSourceCallback.GetCentralizedTableDetails(int tableId, out ExceptionInfo exception)
        {
            try
            {
                exception = null;
                var eventArgs = new LoadCentralizedTableDetailsEventArgs(tableId);
                // With no subscriber the event does nothing, so TableDetailsRoot stays null and
                // null is returned.
                OnCentralizedTableDetailsRequested(eventArgs);
                return eventArgs.TableDetailsRoot;
            }
            catch (Exception ex)
            {
                exception = ex.Serialize();
                return null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        int? INavDataSourceCallback.GetCentralizedDrilldownForm(int tableId, out ExceptionInfo exception)
        {
            try
            {
                exception = null;
                var eventArgs = new DrilldownFormRequestedEventArgs(tableId);
                OnCentralizedDrilldownFormRequested(eventArgs);
                // Returns whatever FormId the handlers left on the args; failures are sent back
                // serialized with a null result.
                return eventArgs.FormId;
            }
            catch (Exception ex)
            {
                exception = ex.Serialize();
                return null;
            }
        }

        #endregion

        #region IDisposable Members
        public bool Disposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose on an open channel tells the service to dispose; Disposed and
        /// the named-event Set happen in finally, so they occur even when the service reports an
        /// error.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                try
                {
                    // The service is only told to dispose from Dispose and while the channel is
                    // open; a faulted or closed channel is skipped.
                    if (disposing && (DataSource as ICommunicationObject)?.State == CommunicationState.Opened)
                    {
                        LastError = null;
                        DataSource.Dispose();
                        State = DataSourceState.Closed;
                        CurrentCompany = string.Empty;
                        if (LastError != null)
                        {
                            throw LastError;
                        }
                    }
                }
                finally
                {
                    Disposed = true;
                    WaitHandle.Set();
                }
            }
        }

        ~NavDataSourceClient()
        {
            // The finalizer skips the service call and only marks the client disposed.
            Dispose(false);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Fetches every table once, wires lazy field, key, primary-key and detail handlers and the
        /// favorite flag on each, then detaches itself from the current company's schema so later
        /// access uses the stored list.
        /// </summary>
        private void HandleTablesRequested(object sender, ItemsRequestedEventArgs<List<TableInfo>> e)
        {
            LastError = null;
            var tables = DataSource.GetTables();
            if (LastError != null)
            {
                throw LastError;
            }
            // Each returned table must be a NavTableInfo, since the foreach casts each item.
            foreach (NavTableInfo item in tables)
            {
                item.FieldsRequested += HandleFieldsRequested;
                item.KeysRequested += HandleKeysRequested;
                item.PrimaryKeyRequested += HandlePrimaryKeyRequested;
                item.TableDetailsRequested += HandleTableDetailsRequested;
                item.IsFavorite = this.IsFavorite(item);
                e.Items.Add(item);
            }
            // Unlike the other handlers, this one detaches through the Schema property rather than
            // the sender.
            Schema.TablesRequested -= HandleTablesRequested;
        }

        private void HandleDimensionsRequested(object sender, ItemsRequestedEventArgs<List<NavFieldInfo>> e)
        {
            LastError = null;
            var dimensions = DataSource.GetDimensions();
            if (LastError != null)
            {
                throw LastError;
            }
            dimensions.ForEach(dimension => e.Items.Add(dimension));
            // Detaching from the sender makes the load one-shot for that schema; a sender of
            // another type stays subscribed.
            var schema = sender as NavDataSourceSchema;
            if (schema != null)
            {
                schema.DimensionsRequested -= HandleDimensionsRequested;
            }
        }

        private void HandleGlobalDimensionsRequested(object sender, ItemsRequestedEventArgs<Dictionary<string, NavGlobalDimension>> e)
        {
            LastError = null;
            var globalDimensions = DataSource.GetGlobalDimensions();
            if (LastError != null)
            {
                throw LastError;
            }
            globalDimensions.ForEach(globalDimension => e.Items.Add(globalDimension.Key, globalDimension.Value));
            var schema = sender as NavDataSourceSchema;
            if (schema != null)
            {
                schema.GlobalDimensionsRequested -= HandleGlobalDimensionsRequested;
            }
        }

        private void HandleHasBusinessUnitsRequested(object sender, GartaDex.EventArgs<bool> e)
        {
            LastError = null;
            // The count from this well-known query, cast to int, gives true only when it is
            // greater than zero. The call goes straight to the channel rather than through
            // Execute, so the calc-field queue is not emptied while it runs.
            var view = new QueryInfo(QueryTypes.WellKnownQuery, "220");
            e.Data = (int)DataSource.ExecuteQuery(view) > 0;
            if (LastError != null)
            {
                throw LastError;
            }
            var schema = sender as NavDataSourceSchema;
            if (schema != null)
            {
                schema.HasBusinessUnitsRequested -= HandleHasBusinessUnitsRequested;
            }
        }

        private void HandleFieldsRequested(object sender, ItemsRequestedEventArgs<List<FieldInfo>> e)
        {
            LastError = null;
            // The sender must be a NavTableInfo; its Number selects the table on the server, and
            // the favorite flag is set on each field before it is added.
            var table = ((NavTableInfo)sender);
            var fields = DataSource.GetFields(table.Number);
            if (LastError != null)
            {
                throw LastError;
            }
            fields.ToList().ForEach(field =>
            {
                field.IsFavorite = this.IsFavorite(table, field);
                e.Items.Add(field);
            });
            table.FieldsRequested -= HandleFieldsRequested;
        }

        private void HandleKeysRequested(object sender, ItemsRequestedEventArgs<List<NavKey>> e)
        {
            LastError = null;
            var table = (NavTableInfo)sender;
            var keys = DataSource.GetKeys(table.Number);
            if (LastError != null)
            {
                throw LastError;
            }
            keys.ToList().ForEach(key =>
                {
                    e.Items.Add(key);
                });
            // Detaches after the first load so the keys are fetched once per table.
            table.KeysRequested -= HandleKeysRequested;
        }

        private void HandlePrimaryKeyRequested(object sender, ItemsRequestedEventArgs<FieldCollection> e)
        {
            LastError = null;
            var table = ((NavTableInfo)sender);
            var primaryKey = DataSource.GetPrimaryKey(table.Number);
            if (LastError != null)
            {
                throw LastError;
            }
            e.Items.AddRange(primaryKey);
            // As with keys, the primary key is fetched once per table.
            table.PrimaryKeyRequested -= HandlePrimaryKeyRequested;
        }

        private void HandleTableDetailsRequested(object sender, LoadTableDetailsEventArgs e)
        {
            LastError = null;
            var table = ((NavTableInfo)sender);
            var tableDetails = DataSource.GetTableDetails(table.Number);
            if (LastError != null)
            {
                throw LastError;
            }

            // Load the primary key for the related fields
            tableDetails.TableRelations.LoadTableRelatedField += LoadTableRelatedField;
            tableDetails.TableRelations.HandleRelatedFieldLoad();

            foreach (var fieldDetail in tableDetails.Fields)
            {
                fieldDetail.TableRelations.LoadTableRelatedField += LoadTableRelatedField;
                fieldDetail.TableRelations.HandleRelatedFieldLoad();
            }

            e.FieldDetails = tableDetails.Fields;
            e.TableRelations = tableDetails.TableRelations;

            // Detached last, after the details have been stored on the args.
            table.TableDetailsRequested -= HandleTableDetailsRequested;
        }

        private void LoadTableRelatedField(object sender, LoadTableRelatedFieldEventArgs e)
        {
            // Takes only the first field of the related table's primary key. Going through
            // NavSchema can open and close the client and trigger the lazy table and primary-key
            // loads above.
            e.RelatedField = ((NavTableInfo)NavSchema.Tables[e.RelatedTable]).PrimaryKey.Fields[0].Name;
        }

        private void HandleFavoritesRequested(object sender, FavoritesChangedEventArgs e)
        {
            // A null parent means a table-level favorite change; otherwise the child is a field of
            // the parent table. FavoritesChanged on Info is set even when neither case matches.
            if (e.Parent == null)
            {
                var table = e.Child as TableInfo;
                if (table != null)
                {
                    this.UpdateTableIsFavorite(table);
                }
            }
            else
            {
                var table = e.Parent as TableInfo;
                if (table != null)
                {
                    var field = e.Child as FieldInfo;
                    if (field != null)
                    {
                        this.UpdateFieldIsFavorite(table, field);
                    }
                }
            }
            Info.FavoritesChanged = true;
        }
        #endregion

        #region Event raising

        protected virtual void OnQueryProgressReported(QueryProgressReportedEventArgs e)
        {
            // The null-conditional invoke means that with no subscribers, raising any of these
            // events does nothing.
            QueryProgressReported?.Invoke(this, e);
        }

        protected virtual void OnCentralizedTableDetailsRequested(LoadCentralizedTableDetailsEventArgs e)
        {
            CentralizedTableDetailsRequested?.Invoke(this, e);
        }

        protected virtual void OnCentralizedDrilldownFormRequested(DrilldownFormRequestedEventArgs e)
        {
            CentralizedDrilldownFormRequested?.Invoke(this, e);
        }

        #endregion
    }
}
