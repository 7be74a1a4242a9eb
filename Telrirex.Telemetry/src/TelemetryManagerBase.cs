/*
 * Collects telemetry events and sends each one as UTF-8 JSON through the shared Event Hubs client
 * on a background task. Function usage and exceptions are not sent one by one: RecordFunction and
 * RecordException fold them into in-memory tallies on worker tasks. The Log overload for a run
 * event waits for those tasks, then emits one aggregated event per distinct function and per
 * distinct exception text. StartReportRun must come before a run's RecordFunction calls, because
 * it clears the function tallies and issues a new RunId.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Telemetry;
using Telrirex.Telemetry.Models;
using Newtonsoft.Json;
using GartaDex;
using System.Threading.Tasks;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Telrirex.Telemetry
{
    /// <summary>
    /// Base Telemetry Manager to organize essential Telemetry components
    /// </summary>
    abstract class TelemetryManagerBase
    {
        public const int ExpressLicenseType = 255;
        private DateTime StartTime { get; } = DateTime.UtcNow;
        /// <summary>
        /// Holds Guid.Empty between runs, because the run Log overload clears it after flushing.
        /// </summary>
        public Guid RunId { get; private set; } //used to tie function usage to a run
        private string Engine { get; set; }

        /// <summary>
        /// These converters apply to every serialized event, so booleans leave as 0 or 1.
        /// </summary>
        private JsonConverter[] Converters
        {
            get;
        } = new JsonConverter[] {
            new BoolToByteConverter()
        };

        //cache of telemetry for each distinct function
        private ConcurrentDictionary<FunctionKey, AggregatedFunctionResults> AggregatedFunctionDataByType { get; } = new ConcurrentDictionary<FunctionKey, AggregatedFunctionResults>();

        /// <summary>
        /// Holds the task handles from RecordFunction. The flush snapshots this list so it can wait
        /// for every pending tally update.
        /// </summary>
        private List<Task> RecordFunctionTasks { get; } = new List<Task>();

        /// <summary>
        /// Maps each source id to a list with one entry per distinct exception text and its running
        /// count.
        /// </summary>
        private ConcurrentDictionary<Guid, List<AggregatedExceptionResults>> AggregatedExceptionDataByType { get; } = new ConcurrentDictionary<Guid, List<AggregatedExceptionResults>>();

        /// <summary>
        /// Holds the pending RecordException tasks per source id. AggregateExceptionResults waits
        /// on these before it reads the tallies.
        /// </summary>
        private ConcurrentDictionary<Guid, List<Task>> RecordExceptionTasks { get; } = new ConcurrentDictionary<Guid, List<Task>>();

        protected TelemetryManagerBase(string engine)
        {
            Engine = engine;
        }

        /// <summary>
        /// Time since this manager was constructed, measured in UTC so that time-zone changes do
        /// not skew it.
        /// </summary>
        public TimeSpan ElapsedTime => DateTime.UtcNow - StartTime;

        /// <summary>
        /// Clears the previous run's tallies first so their counts do not carry into the new run,
        /// then issues a fresh run id.
        /// </summary>
        public void StartReportRun()
        {
            ResetAggregatedFunctionCache();
            RunId = Guid.NewGuid();
        }

        protected void Log(EventModelBase eventModel, Guid sessionId, bool isLoggingEnabled, bool shouldWait = false)
        {
            try
            {
                // GetClient may try to create the client at this point. If it returns null, the
                // event is dropped without any error.
                if (isLoggingEnabled && EventHubClientManager.GetClient() != null)
                {
                    // The session id is stamped only on events that carry one. An empty id leaves
                    // the event's own value unchanged.
                    if (eventModel is ISessionEvent sessionEvent && sessionId != Guid.Empty)
                    {
                        sessionEvent.SessionId = sessionId;
                    }

                    // LogObject runs on the thread pool, so without shouldWait the caller returns
                    // before the send completes.
                    var task = Task.Run(() => LogObject(eventModel));
                    if (shouldWait)
                    {
                        // A serialization fault surfaces here wrapped in an AggregateException,
                        // and the catch below logs it.
                        task.Wait();
                    }
                }
            }
            catch (Exception e)
            {
                TelrirexLogger.Instance.Log(e);
            }

        }

        protected void Log(RunEvent run, Guid sessionId, bool isLoggingEnabled)
        {
            // Flush order: the function and exception tallies for this run are queued first, both
            // keyed by run.Id. RunId is then cleared, and only after that is the run event itself
            // sent; a scheduled run blocks until that send finishes.
            AggregateFunctionResults(run.Id, sessionId, isLoggingEnabled);
            AggregateExceptionResults(run.Id, "Report Run", sessionId, isLoggingEnabled);
            RunId = Guid.Empty;
            Log(run, sessionId, isLoggingEnabled, run.Scheduled);
        }

        /// <summary>
        /// Does nothing unless ceipEnabled is set. The tally update runs on a worker task so the
        /// caller is not blocked.
        /// </summary>
        protected void RecordFunction(byte type, string what, byte dataSource, string primaryTable, int resultCount, bool ceipEnabled)
        {
            if (ceipEnabled)
            {
                var task = Task.Run(() =>
                {
                    // Calls with the same type, name, data source and table share one tally. For
                    // example, results of 5 and then 12 give Count 2, TotalResultCount 17 and
                    // MaxResultCount 12.
                    var key = new FunctionKey(type, what, dataSource, primaryTable);
                    // The read-modify-write on an existing entry runs under a lock, so two tasks for
                    // the same key cannot race.
                    lock (AggregatedFunctionDataByType)
                    {
                    if (AggregatedFunctionDataByType.TryGetValue(key, out var aggregatedFunctionDataByType))
                    {
                        //aggregate data
                        aggregatedFunctionDataByType.TotalResultCount += resultCount;
                        if (resultCount > aggregatedFunctionDataByType.MaxResultCount)
                        {
                            aggregatedFunctionDataByType.MaxResultCount = resultCount;
                        }
                        ++aggregatedFunctionDataByType.Count;
                    }
                    else
                    {
                        // The lock ensures no other task added the key first, so TryAdd succeeds.
                        AggregatedFunctionDataByType.TryAdd(key, new AggregatedFunctionResults(1, resultCount, resultCount));
                    }
                    }
                });

                // Kept so that AggregateFunctionResults can wait for this update before it reads
                // the tallies.
                RecordFunctionTasks.Add(task);
            }
        }

        protected void RecordException(string exception, Guid sourceId, bool ceipEnabled, bool isTelrirexException)
        {
            if (ceipEnabled)
            {
                var task = Task.Run(() =>
                {
                    var key = new ExceptionKey(sourceId, exception);
                    lock (AggregatedExceptionDataByType)
                    {
                    // Exceptions are grouped first by source id, then by exception text within
                    // that source's list.
                    if (AggregatedExceptionDataByType.TryGetValue(sourceId, out var aggregatedExceptionDataByType))
                    {
                        // Matches on the exception string only; the first IsTelrirexException
                        // value seen for that string is kept.
                        var matchedException = aggregatedExceptionDataByType.Find(a => a.Exception == exception);
                        if (matchedException == null)
                        {
                            // The first occurrence of this text for the source starts at count 1.
                            aggregatedExceptionDataByType.Add(new AggregatedExceptionResults(exception, sourceId, 1, isTelrirexException));
                            // This return leaves only the lambda, which skips the increment below.
                            return;
                        }

                        matchedException.Count++;

                    }
                    else
                    {
                        var newException = new List<AggregatedExceptionResults> { new AggregatedExceptionResults(exception, sourceId, 1, isTelrirexException) };
                        // This runs under the lock, so no other task can have added this source id
                        // in between.
                        AggregatedExceptionDataByType.TryAdd(sourceId, newException);
                    }
                    }
                });
                // A source's task list is created on first use and appended to after that.
                if (RecordExceptionTasks.ContainsKey(sourceId))
                {
                    RecordExceptionTasks[sourceId].Add(task);
                }
                else
                {
                    var tasks = new List<Task>() { task };
                    RecordExceptionTasks.TryAdd(sourceId, tasks);
                }

            }
        }

        protected void LogSystemInformation(bool isLoggingEnabled, string excelVersion = null)
        {
            // Gathers region, assembly version, process bitness, OS version, engine and hashed
            // machine id into one event. Bitness is 64 when IntPtr is 8 bytes, otherwise 32.
            if (isLoggingEnabled)
            {
                //System Info
                SystemInfoEvent systemInfo = new SystemInfoEvent
                {
                    Region = Thread.CurrentThread.CurrentCulture.EnglishName,
                    JetVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    Bitness = IntPtr.Size == 8 ? (byte)64 : (byte)32,
                    OSVersion = Environment.OSVersion.VersionString,
                    Engine = Engine,
                    MachineId = GetMachineId(),
                    ExcelVersion = excelVersion
                };
                // Passing Guid.Empty means no session id is stamped on this event.
                Log(systemInfo, Guid.Empty, isLoggingEnabled);
            }

        }
        protected void AggregateExceptionResults(Guid sourceId, string sourceName, Guid sessionId, bool isLoggingEnabled)
        {
            Task[] tasks;
            // If nothing was recorded for this source, no task list exists and nothing is flushed.
            if (RecordExceptionTasks.ContainsKey(sourceId))
            {
                // Takes a snapshot of the pending tasks, so later RecordException calls for this
                // source are not waited for.
                tasks = RecordExceptionTasks[sourceId].ToArray();
                // The flush runs in the background, so this method returns before any error event
                // is sent.
                var task = Task.Run(() =>
                {
                    Task.WaitAll(tasks);
                    foreach (var exceptionResult in AggregatedExceptionDataByType[sourceId])
                    {
                        //log the exception event
                        ErrorEvent errorEvent = new ErrorEvent(exceptionResult.Exception, sourceId, sourceName, exceptionResult.IsTelrirexException) { Count = exceptionResult.Count };

                        // Each send finishes before the next event is built, which keeps the error
                        // events sequential on this worker.
                        Log(errorEvent, sessionId, isLoggingEnabled, true);
                    }
                    // Removes both the tallies and the task list for this source, so a later
                    // exception for it starts a fresh count.
                    ResetAggregatedExceptionCache(sourceId);
                });
            }

        }

        protected Guid LogSession(bool isLoggingEnabled)
        {
            if (isLoggingEnabled)
            {
                var sessionEvent = new SessionEvent(Engine, GetMachineId());
                // The session event's own Id doubles as the session id, so the event is stamped
                // with itself.
                Log(sessionEvent, sessionEvent.Id, isLoggingEnabled);
                return sessionEvent.Id;
            }
            // With logging off, a fresh Guid still gives callers a session id to pass around.
            return Guid.NewGuid();
        }

        void AggregateFunctionResults(Guid runId, Guid sessionId, bool isLoggingEnabled)
        {
            // The snapshot is taken before waiting, so only updates recorded up to this point are
            // counted.
            var tasks = RecordFunctionTasks.ToArray();

            Task.Run(() =>
            {
                Task.WaitAll(tasks);
                // Sends one AggregatedFunctionEvent per distinct key. The tallies stay in place
                // until StartReportRun clears them.
                foreach (var key in AggregatedFunctionDataByType.Keys)
                {
                    var aggregatedData = AggregatedFunctionDataByType[key];
                    var aggregatedFunctionEvent = new AggregatedFunctionEvent(runId, key.Type, key.What, key.DataSourceType, key.PrimaryTable, aggregatedData.Count, aggregatedData.TotalResultCount, aggregatedData.MaxResultCount);
                    Log(aggregatedFunctionEvent, sessionId, isLoggingEnabled, false);
                }
            });
        }

        void ResetAggregatedFunctionCache()
        {
            AggregatedFunctionDataByType.Clear();
            RecordFunctionTasks.Clear();
        }

        void ResetAggregatedExceptionCache(Guid sourceId)
        {
            // TryRemove tolerates a missing key, so resetting a source that has no entries does
            // nothing.
            AggregatedExceptionDataByType.TryRemove(sourceId, out _);
            RecordExceptionTasks.TryRemove(sourceId, out _);
        }

        /// <summary>
        /// The returned task completes when the send finishes; an exception from serialization
        /// before the try faults it.
        /// </summary>
        async Task LogObject(object objectToLog)
        {
            var jsonData = JsonConvert.SerializeObject(objectToLog, Converters);
            try
            {
                // Each event goes out as its own EventData in a batch of one item.
                var bytes = Encoding.UTF8.GetBytes(jsonData);
                await EventHubClientManager.GetClient()?.SendAsync(new[] { new Azure.Messaging.EventHubs.EventData(bytes) });
            }
            catch (Exception e)
            {
                TelrirexLogger.Instance.Log(e);
            }
        }

        string GetMachineId()
        {
            string fingerprint = string.Empty;
            try
            {
                // Reads processor IDs through WMI and concatenates the ID of every processor
                // instance in enumeration order. A failure part way through keeps whatever was
                // gathered.
                var searcher = new System.Management.ManagementClass("win32_processor");
                foreach (var o in searcher.GetInstances())
                {
                    fingerprint = fingerprint + o.Properties["processorID"].Value.ToString();
                }
            }
            catch
            {
                // no-op
            }
            // SHA-256 gives 32 bytes, so the result is always 64 uppercase hex characters; for
            // example, byte 10 becomes "0A".
            var sha256 = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(fingerprint);
            var hash = sha256.ComputeHash(bytes);
            var sb = new StringBuilder();
            foreach (var t in hash)
            {
                sb.Append(t.ToString("X2"));
            }

            return sb.ToString();
        }



        /// <summary>
        /// The identity of one function for aggregation. All four fields must match for two calls
        /// to share a tally.
        /// </summary>
        class FunctionKey
        {
            public byte Type { get; private set; }

            public string What { get; private set; }

            public byte DataSourceType { get; private set; }

            public string PrimaryTable { get; private set; }



            public FunctionKey(byte type, string what, byte dataSourceType, string primaryTable)
            {
                Type = type;
                What = what;
                DataSourceType = dataSourceType;
                PrimaryTable = primaryTable;

            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is FunctionKey functionKey))
                {
                    return false;
                }

                if (Type != functionKey.Type)
                {
                    return false;
                }

                if (What != functionKey.What)
                {
                    return false;
                }

                return DataSourceType == functionKey.DataSourceType && PrimaryTable == functionKey.PrimaryTable;
            }

            public override int GetHashCode()
            {
                // Summing the field hashes is enough because Equals decides the actual matches.
                // Keys are expected to have non-null What and PrimaryTable, since GetHashCode is
                // called on them directly.
                return Type.GetHashCode() + What.GetHashCode() + DataSourceType.GetHashCode() + PrimaryTable.GetHashCode();
            }

        }

        /// <summary>
        /// Pairs a source id with an exception text; equality requires both to match.
        /// </summary>
        class ExceptionKey
        {
            public string ExceptionType { get; private set; }
            public Guid SourceId { get; private set; }

            public ExceptionKey(Guid sourceId, string exceptionType)
            {
                SourceId = sourceId;
                ExceptionType = exceptionType;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is ExceptionKey key))
                {
                    return false;
                }

                return SourceId == key.SourceId && ExceptionType == key.ExceptionType;
            }

            public override int GetHashCode()
            {
                return SourceId.GetHashCode() + ExceptionType.GetHashCode();
            }

        }
        /// <summary>
        /// A mutable tally for one function key. RecordFunction changes it only while holding the
        /// dictionary lock.
        /// </summary>
        class AggregatedFunctionResults
        {
            public int Count { get; set; }
            public int TotalResultCount { get; set; }
            public int MaxResultCount { get; set; }

            public AggregatedFunctionResults(int totalCount, int totalResultCount, int maximumResult)
            {
                Count = totalCount;
                TotalResultCount = totalResultCount;
                MaxResultCount = maximumResult;
            }
        }

        /// <summary>
        /// The tally for one exception text under a source. RecordException increments Count in
        /// place.
        /// </summary>
        class AggregatedExceptionResults
        {
            public int Count { get; set; }
            public string Exception { get; set; }
            public Guid SourceId { get; set; }
            public bool IsTelrirexException { get; set; }

            public AggregatedExceptionResults(string exception, Guid sourceId, int count, bool isTelrirexException)
            {
                Exception = exception;
                Count = count;
                SourceId = sourceId;
                IsTelrirexException = isTelrirexException;
            }
        }

        /// <summary>
        /// A write-only converter that serializes booleans as the numbers 0 and 1. Reading is not
        /// supported, since CanRead is false.
        /// </summary>
        class BoolToByteConverter : JsonConverter
        {
            Type BoolType { get; } = typeof(bool);

            public override bool CanRead => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType.Equals(BoolType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Convert.ToByte maps true to 1 and false to 0.
                JToken.FromObject(Convert.ToByte(value)).WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotImplementedException("Can't read, don't implement");
            }
        }
    }
}
