/*
 * Collects usage analytics and sends each event as JSON to an Event Hub, combining function calls
 * per report run and exceptions per source before sending. Each Record call starts a background
 * task that updates a shared dictionary under a lock, and keeps that task so aggregation can wait
 * for it. StartReportRun clears the function aggregates and issues a new RunId. Log(RunEvent) then
 * waits on the queued tasks in the background, emits one event per aggregate, clears RunId and
 * logs the run itself. Every send goes through Log, which swallows exceptions so analytics errors
 * stay out of the caller's path.
 */
using Telrirex.Analytics.Models;
using Telrirex.Services.Shared;
using GartaDex;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace Telrirex.Analytics
{
    abstract class AnalyticsManagerBase
    {
        #region Members
        public const int ExpressLicenseType = 255;

        public Guid RunId { get; private set; }

        /// <summary>
        /// Measured from when this manager was constructed, not from the last StartReportRun.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get
            {
                return DateTime.UtcNow - StartTime;
            }
        }

        DateTime StartTime { get; }

        /// <summary>
        /// Passed to every serialization in LogObject; its single converter writes bools as 0 or 1.
        /// </summary>
        JsonConverter[] Converters { get; }

        #region Function Members
        /// <summary>
        /// Identifies one kind of function call for aggregation: calls with the same type, name,
        /// data source type and primary table share one entry. Equality compares all four fields,
        /// and the hash adds the field hashes with a null string counting as 0, so keys that
        /// compare equal always hash alike.
        /// </summary>
        private class FunctionKey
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

                FunctionKey objAsFunctionKey = obj as FunctionKey;
                if (objAsFunctionKey == null)
                {
                    return false;
                }

                if (Type != objAsFunctionKey.Type)
                {
                    return false;
                }

                if (What != objAsFunctionKey.What)
                {
                    return false;
                }

                if (DataSourceType != objAsFunctionKey.DataSourceType)
                {
                    return false;
                }

                if (PrimaryTable != objAsFunctionKey.PrimaryTable)
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return Type.GetHashCode()
                    + (What?.GetHashCode() ?? 0)
                    + DataSourceType.GetHashCode()
                    + (PrimaryTable?.GetHashCode() ?? 0);
            }
        }

        /// <summary>
        /// Running totals for one FunctionKey: Count is how many calls were recorded,
        /// TotalResultCount sums their result counts and MaxResultCount holds the largest single
        /// one. For example, calls returning 3 and then 5 results give Count 2, TotalResultCount 8
        /// and MaxResultCount 5.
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
        /// Cleared by StartReportRun and read by AggregateFunctionResults when the run is logged.
        /// </summary>
        ConcurrentDictionary<FunctionKey, AggregatedFunctionResults> AggregatedFunctionDataByType { get; }

        List<Task> RecordFunctionTasks { get; }
        #endregion

        #region Exception Members
        /// <summary>
        /// Pairs a source id with an exception type name; two keys are equal only when both parts
        /// match.
        /// </summary>
        private class ExceptionKey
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
                var exceptionKey = obj as ExceptionKey;

                if (exceptionKey == null)
                {
                    return false;
                }

                return this.SourceId == exceptionKey.SourceId && this.ExceptionType == exceptionKey.ExceptionType;
            }

            public override int GetHashCode()
            {
                return SourceId.GetHashCode()
                    + ExceptionType.GetHashCode();
            }
        }

        /// <summary>
        /// One entry per distinct exception string within a source; Count is how many times that
        /// string was recorded.
        /// </summary>
        class AggregatedExceptionResults
        {
            public int Count { get; set; }
            public string Exception { get; set; }
            public Guid SourceId { get; set; }
            public bool IsJetException { get; set; }

            public AggregatedExceptionResults(string exception, Guid sourceId, int count, bool isJetException)
            {
                Exception = exception;
                Count = count;
                SourceId = sourceId;
                IsJetException = isJetException;
            }
        }

        /// <summary>
        /// Keyed by source id; an entry is removed once its exceptions have been sent.
        /// </summary>
        ConcurrentDictionary<Guid, List<AggregatedExceptionResults>> AggregatedExceptionDataByType { get; }

        /// <summary>
        /// Kept per source so AggregateExceptionResults waits only on the recordings for the source
        /// it reports.
        /// </summary>
        ConcurrentDictionary<Guid, List<Task>> RecordExceptionTasks { get; }
        #endregion

        /// <summary>
        /// Copied into the system information and session events.
        /// </summary>
        string Engine { get; set; }
        #endregion

        #region Methods
        #region Constructors
        protected AnalyticsManagerBase(string engine)
        {
            StartTime = DateTime.UtcNow;
            JsonConverter[] converters = { new BoolToByteConverter() };
            Converters = converters;

            AggregatedFunctionDataByType = new ConcurrentDictionary<FunctionKey, AggregatedFunctionResults>();
            RecordFunctionTasks = new List<Task>();

            AggregatedExceptionDataByType = new ConcurrentDictionary<Guid, List<AggregatedExceptionResults>>();
            RecordExceptionTasks = new ConcurrentDictionary<Guid, List<Task>>();

            Engine = engine;
        }

        /// <summary>
        /// Write-only converter: because CanRead is false, Json.NET uses it only for serialization
        /// and never calls ReadJson. Convert.ToByte turns true into 1 and false into 0.
        /// </summary>
        class BoolToByteConverter : JsonConverter
        {
            public override bool CanRead => false;

            readonly Type BoolType = typeof(bool);

            public override bool CanConvert(Type objectType)
            {
                return objectType.Equals(BoolType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                JToken boolAsByte = JToken.FromObject(Convert.ToByte(value));

                boolAsByte.WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotImplementedException("Can't read, don't implement");
            }
        }
        #endregion

        /// <summary>
        /// Call before recording a run's functions; clearing first keeps the previous run's totals
        /// and tasks out of the new run.
        /// </summary>
        public void StartReportRun()
        {
            ResetAggregatedFunctionCache();

            RunId = Guid.NewGuid();
        }

        /// <summary>
        /// Sends only when logging is enabled and a client can be obtained, and the first GetClient
        /// call may download connection details. The session id is stamped only on events
        /// implementing ISessionEvent and only when it is non-empty. The send runs on a thread-pool
        /// task, and shouldWait blocks until it finishes.
        /// </summary>
        protected void Log(EventModelBase eventModel, Guid sessionId, bool isLoggingEnabled, bool shouldWait = false)
        {
            try
            {
                if (isLoggingEnabled && EventHubClientManager.GetClient() != null)
                {
                    var sessionEvent = eventModel as ISessionEvent;
                    if (sessionEvent != null && sessionId != Guid.Empty)
                    {
                        sessionEvent.SessionId = sessionId;
                    }

                    var task = Task.Run(() => LogObject(eventModel));

                    if (shouldWait)
                    {
                        task.Wait();
                    }
                }
            }
            catch { } // don't let any logging error break the engine
        }

        /// <summary>
        /// Both aggregation calls only start background work and return at once, so their events
        /// can reach the hub after the run event. Scheduled runs block until the run event itself
        /// is sent.
        /// </summary>
        protected void Log(RunEvent run, Guid sessionId, bool isLoggingEnabled)
        {
            AggregateFunctionResults(run.Id, sessionId, isLoggingEnabled);
            AggregateExceptionResults(run.Id, "Report Run", sessionId, isLoggingEnabled);
            RunId = Guid.Empty;
            Log(run, sessionId, isLoggingEnabled, run.Scheduled);
        }

        /// <summary>
        /// Does nothing when ceipEnabled is false.
        /// </summary>
        protected void RecordFunction(byte type, string what, byte dataSource, string primaryTable, int resultCount, bool ceipEnabled)
        {
            if (ceipEnabled)
            {
                var recordFunctionTask = Task.Run(() =>
                {
                    var key = new FunctionKey(type, what, dataSource, primaryTable);

                    AggregatedFunctionResults functionResult;
                    // The lock covers the whole lookup and update, so concurrent calls for the
                    // same key neither lose increments on the shared result object nor race to add
                    // it twice.
                    lock (AggregatedFunctionDataByType)
                    if (AggregatedFunctionDataByType.TryGetValue(key, out functionResult))
                    {
                        functionResult.TotalResultCount += resultCount;
                        if (resultCount > functionResult.MaxResultCount)
                        {
                            functionResult.MaxResultCount = resultCount;
                        }
                        functionResult.Count++;
                    }
                    else
                    {
                        // First call for this key: one call, with the total and the maximum both
                        // equal to this result count.
                        AggregatedFunctionDataByType.TryAdd(key, new AggregatedFunctionResults(1, resultCount, resultCount));
                    }
                });

                // Kept so AggregateFunctionResults can wait for this update before reading the
                // totals.
                RecordFunctionTasks.Add(recordFunctionTask);
            }
        }

        /// <summary>
        /// Groups exceptions first by source id and then by exact exception string, counting
        /// repeats.
        /// </summary>
        protected void RecordException(string exception, Guid sourceId, bool ceipEnabled, bool isJetException)
        {
            if (ceipEnabled)
            {
                var recordExceptionTask = Task.Run(() =>
                {
                    new ExceptionKey(sourceId, exception);

                    List<AggregatedExceptionResults> exceptionResults;
                    lock (AggregatedExceptionDataByType)
                    if (AggregatedExceptionDataByType.TryGetValue(sourceId, out exceptionResults))
                    {
                        // Matches on the exact string; once an entry exists, the isJetException
                        // flag from its first record is kept.
                        var recordedException = exceptionResults.Find(e => e.Exception == exception);

                        if (recordedException == null)
                        {
                            exceptionResults.Add(new AggregatedExceptionResults(exception, sourceId, 1, isJetException));
                        }
                        else
                        {
                            recordedException.Count++;
                        }
                    }
                    else
                    {
                        var newExceptionsList = new List<AggregatedExceptionResults>();
                        newExceptionsList.Add(new AggregatedExceptionResults(exception, sourceId, 1, isJetException));
                        AggregatedExceptionDataByType.TryAdd(sourceId, newExceptionsList);
                    }
                });

                // Records the task under its source, creating the list on the first exception for
                // that source.
                if (RecordExceptionTasks.ContainsKey(sourceId))
                {
                    RecordExceptionTasks[sourceId].Add(recordExceptionTask);
                }
                else
                {
                    var newRecordTaskList = new List<Task>();
                    newRecordTaskList.Add(recordExceptionTask);
                    RecordExceptionTasks.TryAdd(sourceId, newRecordTaskList);
                }
            }
        }

        /// <summary>
        /// Gathers culture, assembly version, process bitness, OS version, engine, user and machine
        /// id into one event. Bitness comes from pointer size: 8 bytes gives 64, anything else
        /// gives 32. Guid.Empty is passed, so no session id is stamped.
        /// </summary>
        protected void LogSystemInformation(Guid userId, bool isLoggingEnabled, string excelVersion = null)
        {
            if (isLoggingEnabled)
            {
                var systemInfo = new SystemInfoEvent()
                {
                    Region = Thread.CurrentThread.CurrentCulture.EnglishName,
                    JetVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    Bitness = Convert.ToByte(IntPtr.Size == 8 ? 64 : 32),
                    OSVersion = Environment.OSVersion.VersionString,
                    Engine = Engine,
                    UserId = userId,
                    MachineId = GetMachineId(),
                    ExcelVersion = excelVersion
                };

                Log(systemInfo, Guid.Empty, isLoggingEnabled);
            }
        }

        /// <summary>
        /// Does nothing when no exception was recorded for the source. The task list is copied with
        /// ToArray before the background task starts, so only the recordings queued by then are
        /// awaited.
        /// </summary>
        protected void AggregateExceptionResults(Guid sourceId, string sourceName, Guid sessionId, bool isLoggingEnabled)
        {
            if (RecordExceptionTasks.ContainsKey(sourceId))
            {
                var tasks = RecordExceptionTasks[sourceId].ToArray();

                Task.Run(() =>
               {
                   Task.WaitAll(tasks);
                   // All awaited recordings have finished, so the source's list is complete when
                   // it is read here.
                   foreach (var exceptionsForSource in AggregatedExceptionDataByType[sourceId])
                   {
                       var errorEvent = new ErrorEvent(exceptionsForSource.Exception, sourceId, sourceName, exceptionsForSource.IsJetException);
                       errorEvent.Count = exceptionsForSource.Count;
                       // Each error is sent synchronously inside this background task, so the
                       // source's data is removed only after every event has been sent.
                       Log(errorEvent, sessionId, isLoggingEnabled, shouldWait: true);
                   }

                   ResetAggregatedExceptionCache(sourceId);
               });
            }
        }

        /// <summary>
        /// The session event's own Id serves as the returned session id. When logging is disabled,
        /// a fresh random Guid is returned, so callers always get a non-empty id.
        /// </summary>
        protected Guid LogSession(Guid userId, bool isLoggingEnabled)
        {
            if (isLoggingEnabled)
            {
                var sessionEvent = new SessionEvent(Engine, userId, GetMachineId());
                Log(sessionEvent, sessionEvent.Id, isLoggingEnabled, shouldWait: false);
                return sessionEvent.Id;
            }
            else
            {
                return Guid.NewGuid();
            }
        }

        /// <summary>
        /// Copies the task list first and then waits in the background, emitting one event per key,
        /// tagged with runId. The totals are not cleared here; the next StartReportRun clears them.
        /// </summary>
        private void AggregateFunctionResults(Guid runId, Guid sessionId, bool isLoggingEnabled)
        {
            var tasks = RecordFunctionTasks.ToArray();

            Task.Run(() =>
            {
                Task.WaitAll(tasks);
                foreach (var functionKey in AggregatedFunctionDataByType.Keys)
                {
                    var functionResult = AggregatedFunctionDataByType[functionKey];
                    var aggregatedFunctionEvent = new AggregatedFunctionEvent(runId, functionKey.Type, functionKey.What, functionKey.DataSourceType, functionKey.PrimaryTable, functionResult.Count, functionResult.TotalResultCount, functionResult.MaxResultCount);
                    Log(aggregatedFunctionEvent, sessionId, isLoggingEnabled);
                }
            });
        }

        private void ResetAggregatedFunctionCache()
        {
            AggregatedFunctionDataByType.Clear();
            RecordFunctionTasks.Clear();
        }

        private void ResetAggregatedExceptionCache(Guid sourceId)
        {
            List<AggregatedExceptionResults> exceptionResults;
            AggregatedExceptionDataByType.TryRemove(sourceId, out exceptionResults);

            List<Task> recordExceptionTask;
            RecordExceptionTasks.TryRemove(sourceId, out recordExceptionTask);
        }

        /// <summary>
        /// Serializes with Converters, encodes as UTF-8 and sends the bytes as one EventData; if no
        /// client is available, nothing is sent.
        /// </summary>
        private void LogObject(object objectToLog)
        {
            var jsonData = JsonConvert.SerializeObject(objectToLog, Converters);

            EventHubClientManager.GetClient()?.Send(new EventData(Encoding.UTF8.GetBytes(jsonData)));
        }

        /// <summary>
        /// Concatenates the processorID of each Win32_Processor instance from WMI, hashes the
        /// result with SHA-256 and returns it as hex. If the query fails partway or entirely, only
        /// what was gathered is hashed, so machines where it fails completely all share one id.
        /// </summary>
        private string GetMachineId()
        {
            string cpuInfo = string.Empty;

            try
            {
                ManagementClass managementClass = new ManagementClass("win32_processor");
                ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();

                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    cpuInfo += managementObject.Properties["processorID"].Value.ToString();
                }
            }
            catch { } // ignore errors as this method is just for generating a bigger haystack before hashing

            var sha256 = SHA256.Create();
            var hashValueBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(cpuInfo));
            StringBuilder hashBuilder = new StringBuilder();

            foreach (byte b in hashValueBytes)
            {
                // X2 writes two uppercase hex digits per byte, so the 32-byte hash becomes 64
                // characters.
                hashBuilder.Append(b.ToString("X2"));
            }

            return hashBuilder.ToString();
        }
        #endregion
    }
}
