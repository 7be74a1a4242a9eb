/*
 * Exposes a per-session WCF service that lists, opens, saves, shares, closes and deletes dashboard
 * records, and queries cube data sources for cubes, members, level values and visual refreshes.
 * Most public operations follow one shape: open a trace scope, open a fresh JetServiceEntities
 * context, build an AuthorizationManager from the caller's claims, then resolve the dashboard or
 * decrypted data-source settings through GetDashboardForCurrentUser or
 * GetDecryptedDataSourceSettings, which fault when the item is missing or inaccessible.
 * Data-source queries run after that context is disposed, on a source created by
 * JetDataSourceFactory. Locks live in LockingUserId: opening takes a free lock, closing releases
 * it only for its holder, and saving or deleting is refused while another user holds it. Dashboard
 * versions are checked against the client version using a fixed list of breaking versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared;
using Jet.Encryption;
using Telrirex.Services.RefreshManagement;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using BelviDor.Database.Entities;
using System.IO;

namespace Telrirex.Services
{
    /// <summary>
    /// This class implements the IDashboardService contract.
    /// </summary>
    [ServiceBehavior(Namespace = "http://BelroTia/PrinoRio/Services/2018/9", Name = "DashboardService", InstanceContextMode = InstanceContextMode.PerSession), ServiceErrorHandler]
    [Obfuscation(Exclude = true)]
    internal class DashboardService : JetServiceBase, IDashboardService
    {
        #region Const and Fields

        /// <summary>
        /// Label used as the class name in every trace activity and log entry of this class.
        /// </summary>
        private const string ClassName = "DashboardService";
        /// <summary>
        /// Backing list for BreakingVersions, filled on first read; with PerSession instancing it
        /// lives as long as the session's service instance.
        /// </summary>
        private List<string> myBreakingVersions;

        #endregion

        #region Properties

        /// <summary>
        /// Version strings that CheckDashboardCompatibility parses with Version.Parse on every
        /// check, so each must stay in a parseable dotted form.
        /// </summary>
        private IEnumerable<string> BreakingVersions
        {
            get
            {
                // Built once and then reused for every later read on this instance.
                if (myBreakingVersions == null)
                {
                    myBreakingVersions = new List<string> { "15.1.15034.0", "16.0.0.0" };
                }

                return myBreakingVersions;
            }
        }

        #endregion

        #region IDashboardService Members

        /// <summary>
        /// Resolves the triggering visual only to name it in the trace; the refresh itself is
        /// computed by RefreshManager over all visuals against the opened cube. Faults when the
        /// data source is not a cube or the cube name is not in its schema.
        /// </summary>
        public IEnumerable<DataVisualResult> RefreshDataVisuals(string triggeringVisualId, RefreshType refreshType, IEnumerable<DataVisualBase> allDataVisuals, long dataSourceId, string cubeName)
        {
            // Materialized once so FirstOrDefault and RefreshManager see the same items and a lazy
            // client sequence is not enumerated twice.
            allDataVisuals = allDataVisuals.ToList();
            // Ids are compared as strings; when no visual matches, the title is empty and the
            // refresh still runs with the given id.
            var triggeringVisual = allDataVisuals.FirstOrDefault(dv => dv.Id.ToString() == triggeringVisualId);
            var triggeringVisualTitle = triggeringVisual == null ? string.Empty : triggeringVisual.Title;

            // The trace scope is a using block, so it is closed even when one of the faults below
            // is thrown.
            using (new TraceActivity(
                "RefreshDataVisuals",
                ClassName,
                "RefreshDataVisuals",
                "DataSource: {0}, Cube: {1}, DataVisual: {2}",
                dataSourceId, cubeName, triggeringVisualTitle))
            {
                UserEntity currentUser;
                DataSourceSettings dataSourceSettings;

                // The entity context is only needed to resolve the user and settings; both are
                // copied into locals declared outside the block so the data-source work can run
                // after it is disposed.
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    currentUser = authorizationManager.CurrentUser;
                    dataSourceSettings = GetDecryptedDataSourceSettings(dataSourceId, authorizationManager);
                }

                // Only cube sources can be refreshed; any other type faults with the source name.
                if (dataSourceSettings.Type != DataSourceType.Cube)
                {
                    throw new FaultException<InvalidDataSourceTypeFault>(new InvalidDataSourceTypeFault(dataSourceSettings.Name));
                }

                var dataSourceInfo = DataSourceInfo.Create(dataSourceSettings);

                using (var dataSource = JetDataSourceFactory.CreateDataSource(dataSourceInfo))
                {
                    // Opened before the schema is read for the cube lookup.
                    dataSource.Open();

                    TableInfo cube;

                    // A failed lookup faults with the name the client asked for.
                    if (!dataSource.Schema.Tables.TryGetSchemaObject(cubeName, out cube))
                    {
                        throw new FaultException<CubeNotFoundFault>(new CubeNotFoundFault(cubeName));
                    }

                    // The level-values callback is bound to cube.Name from the schema rather than
                    // the cubeName argument; each call re-enters GetLevelValues with its own
                    // authorization and connection. A null CeipOptIn counts as false.
                    var refreshManager = new RefreshManager(refreshType, triggeringVisualId, allDataVisuals, dataSource, cube, GetLevelValuesHandler(dataSourceId, cube.Name), currentUser.CeipOptIn ?? false);
                    // Refresh is called inside the using so the data source is still open while it
                    // runs.
                    return refreshManager.Refresh();
                }
            }
        }

        /// <summary>
        /// Builds the model from the stored dashboard, adds visuals from all pages, fills in the
        /// lock and the user and group viewer lists, then checks compatibility against the client
        /// version. The lock LoadDashboardLock may take is only persisted by the final SaveChanges,
        /// so an incompatible dashboard faults without being locked.
        /// </summary>
        public Dashboard OpenDashboard(long dashboardId)
        {
            using (new TraceActivity("OpenDashboard", ClassName, "OpenDashboard", "Dashboard: {0}", dashboardId))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;
                    var dashboardEntity = GetDashboardForCurrentUser(dashboardId, authorizationManager, entities);
                    var dashboard = new Dashboard(dashboardEntity.ToModel(currentUser));

                    // Visuals of every page are flattened into one list in page-collection order.
                    dashboard.Visuals.AddRange(dashboardEntity.Pages.SelectMany(p => p.Visuals).Select(v => v.ToModel()));

                    LoadDashboardLock(currentUser, dashboardEntity, dashboard);
                    LoadDashboardViewerUsers(entities, dashboardEntity, dashboard);
                    LoadDashboardViewerGroups(entities, dashboardEntity, dashboard);

                    // Check for version compatibility
                    var clientVersion = GetClientVersion();
                    // Wrapped in a one-element array because the checker takes a sequence of
                    // infos.
                    CheckDashboardCompatibility(new[] { dashboard.Info }, clientVersion);

                    if (dashboard.IsIncompatible)
                    {
                        throw new FaultException<IncompatibleDashboardFault>(new IncompatibleDashboardFault(dashboard.Name));
                    }

                    // Writes the LockingUserId that LoadDashboardLock set when the lock was free
                    // or already the caller's.
                    entities.SaveChanges();

                    return dashboard;
                }
            }
        }

        /// <summary>
        /// Releases the lock only when the caller holds it; an unlocked dashboard or one locked by
        /// someone else is left as it is. A missing dashboard or one whose data source the caller
        /// cannot access faults first.
        /// </summary>
        public void CloseDashboard(long dashboardId)
        {
            using (new TraceActivity("CloseDashboard", ClassName, "CloseDashboard", "Dashboard: {0}", dashboardId))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;
                    var dashboardToClose = GetDashboardForCurrentUser(dashboardId, authorizationManager, entities);

                    if (dashboardToClose.LockingUserId == currentUser.Id)
                    {
                        dashboardToClose.LockingUserId = null;
                    }

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Dashboard models are built while the context is open; the compatibility check afterwards
        /// needs only the models, so it runs after the context is disposed.
        /// </summary>
        public DashboardInfo[] ReadDashboards(bool sharedOnly = false)
        {
            using (new TraceActivity("ReadDashboards", ClassName, "ReadDashboards", "SharedOnly: {0}", sharedOnly))
            {
                var dashboards = new List<DashboardInfo>();

                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;

                    // GetDashboardsForUser narrows to shared dashboards when sharedOnly is true
                    // and always to those on data sources the caller can access.
                    dashboards.AddRange(GetDashboardsForUser(authorizationManager, sharedOnly, entities).Select(db => db.ToModel(currentUser)));
                }

                // Check for version compatibility
                var clientVersion = GetClientVersion();
                CheckDashboardCompatibility(dashboards, clientVersion);

                return dashboards.ToArray();
            }
        }

        /// <summary>
        /// Returns the dashboard's visuals in reading order: by page OrderId, then Top, then Left.
        /// The inner join matches visual.PageId.ToString() to the page's string Id, so a visual
        /// whose page id text matches no page is left out. Example: page A (OrderId 1) has visuals
        /// at Top 0/Left 200 and Top 0/Left 10, page B (OrderId 0) one at Top 50/Left 0; the result
        /// is B's visual, then A's Left 10, then A's Left 200.
        /// </summary>
        public VisualBase[] GetVisuals(long dashboardId)
        {
            using (new TraceActivity("GetVisuals", ClassName, "GetVisuals", "Dashboard: {0}", dashboardId))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var dashboardEntity = GetDashboardForCurrentUser(dashboardId, authorizationManager, entities);

                    return dashboardEntity.Pages.SelectMany(page => page.Visuals, (page, visualEntity) => visualEntity.ToModel()).ToList().Join(dashboardEntity.Pages, visual => visual.PageId.ToString(), page => page.Id, (visual, page) => new {visual, page})
                                          .OrderBy(a => a.page.OrderId).ThenBy(a => a.visual.Top).ThenBy(a => a.visual.Left).Select(a => a.visual).ToArray();
                }
            }
        }

        /// <summary>
        /// Validates the request before any write: not null, at least one page, every visual tied
        /// to a page, and an existing data source. A dashboard with an Id is updated after access
        /// and lock checks; one without an Id is added as new.
        /// </summary>
        public Dashboard SaveDashboard(Dashboard dashboard)
        {
            if (dashboard == null)
            {
                throw new ArgumentNullException("dashboard");
            }

            using (new TraceActivity("SaveDashboard", ClassName, "SaveDashboard", "Dashboard: {0}", dashboard.Name))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;
                    
                    // A dashboard with no pages is rejected as corrupted.
                    if (dashboard.Pages.Count == 0)
                    {
                        throw new FaultException<CorruptedDashboardFault>(new CorruptedDashboardFault(CorruptedDashboardFault.DashboardCorruption.NoPages));
                    }

                    // Any visual with an empty page id makes the whole save fail as corrupted.
                    if (dashboard.Visuals.Any(v => v.PageId == Guid.Empty))
                    {
                        throw new FaultException<CorruptedDashboardFault>(new CorruptedDashboardFault(CorruptedDashboardFault.DashboardCorruption.TabNullOrEmpty));
                    }

                    // Check if datasource selected exists
                    if (entities.DataSources.All(ds => ds.Id != dashboard.DataSourceId))
                    {
                        // All is true when no data source has the id, including when there are no
                        // data sources at all.
                        throw new FaultException<DataSourceNotFoundFault>(new DataSourceNotFoundFault(dashboard.DataSourceId));
                    }

                    // Check if dashboard exist in database for update
                    if (dashboard.Id.HasValue)
                    {
                        // Also faults when the id is not found or the caller cannot access its
                        // data source.
                        var existingDashboard = GetDashboardForCurrentUser(dashboard.Id.Value, authorizationManager, entities);

                        // Check if dashboard is locked by another user
                        if (existingDashboard.LockingUserId != null && existingDashboard.LockingUserId != currentUser.Id)
                        {
                            // Unlocked dashboards and those locked by the caller go on; only
                            // another user's lock blocks the save.
                            throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                        }

                        // A lock requested on save is always held by the user who saves
                        if (dashboard.DashboardLock.LockingUser != null)
                        {
                            // UpdateDashboard then writes the caller's id as LockingUserId; a null
                            // LockingUser leaves the stored lock unchanged.
                            dashboard.DashboardLock.LockingUser = currentUser.ToModel();
                        }

                        // Returns the incoming model after the stored row has been rewritten from
                        // it.
                        return UpdateDashboard(existingDashboard, dashboard, entities);
                    }

                    // New dashboard
                    return AddDashboard(dashboard, entities, currentUser);
                }
            }
        }

        /// <summary>
        /// Replaces the shared flag and both viewer lists wholesale: each list is cleared and
        /// refilled with the stored users or groups whose ids appear in the arguments. Ids that
        /// match nothing are dropped, a repeated id adds its entity once, and empty lists remove
        /// every explicit viewer. Null lists throw before any database work.
        /// </summary>
        public void UpdateDashboardSharing(long dashboardId, bool isShared, IEnumerable<long> users, IEnumerable<long> groups)
        {
            using (new TraceActivity(
                "UpdateDashboardSharing",
                ClassName,
                "UpdateDashboardSharing",
                "Dashboard: {0}, IsShared: {1}",
                dashboardId,
                isShared))
            {
                if (users == null)
                {
                    throw new ArgumentNullException("users");
                }

                if (groups == null)
                {
                    throw new ArgumentNullException("groups");
                }

                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var dashboardEntity = GetDashboardForCurrentUser(dashboardId, authorizationManager, entities);

                    dashboardEntity.IsShared = isShared;

                    dashboardEntity.Users.Clear();
                    // Only existing users are added; the Where picks entities by id, so the
                    // argument's order and duplicates have no effect.
                    dashboardEntity.Users.AddRange(entities.UserEntities.Where(u => users.Contains(u.Id)));

                    dashboardEntity.Groups.Clear();
                    // Same selection rule as for users, applied to groups.
                    dashboardEntity.Groups.AddRange(entities.GroupEntities.Where(g => groups.Contains(g.Id)));

                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Lists every table of the data source's schema as a Table lookup value with its name and
        /// display name, without checking the source type.
        /// </summary>
        public LookupValue[] GetCubes(long dataSourceId)
        {
            using (new TraceActivity("GetCubes", ClassName, "GetCubes", "DataSource: {0}", dataSourceId))
            {
                DataSourceSettings dataSourceSettings;

                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    dataSourceSettings = GetDecryptedDataSourceSettings(dataSourceId, authorizationManager);
                }

                var dataSourceInfo = DataSourceInfo.Create(dataSourceSettings);
                var result = new List<LookupValue>();

                using (var dataSource = JetDataSourceFactory.CreateDataSource(dataSourceInfo))
                {
                    // Select is lazy, so AddRange must run inside the using to read the schema
                    // before the data source is disposed.
                    var lookupValues = dataSource.Schema.Tables.Select(table => new LookupValue(table.Name, table.DisplayName, LookupValueType.Table));
                    result.AddRange(lookupValues);
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Both null and empty cube names throw ArgumentNullException. The cube is matched by exact
        /// Name equality, whereas other methods here use TryGetSchemaObject.
        /// </summary>
        public CubeMember[] GetCubeMembers(long dataSourceId, string cube)
        {
            using (new TraceActivity("GetCubeMembers", ClassName, "GetCubeMembers", "DataSource: {0}, Cube: {1}", dataSourceId, cube))
            {
                if (string.IsNullOrEmpty(cube))
                {
                    throw new ArgumentNullException("cube");
                }

                DataSourceSettings dataSourceSettings;

                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    dataSourceSettings = GetDecryptedDataSourceSettings(dataSourceId, authorizationManager);
                }

                using (var dataSource = JetDataSourceFactory.CreateDataSource(DataSourceInfo.Create(dataSourceSettings)))
                {
                    var schema = dataSource.Schema;
                    var table = dataSource.Schema.Tables.FirstOrDefault(t => t.Name == cube);

                    if (table == null)
                    {
                        throw new FaultException<CubeNotFoundFault>(new CubeNotFoundFault(cube));
                    }

                    // The private overload builds the hierarchy, level and measure tree from the
                    // table's fields.
                    return GetCubeMembers(table, schema).ToArray();
                }
            }
        }

        /// <summary>
        /// Applies the same lock rule as SaveDashboard: deletion is refused only while another user
        /// holds the lock.
        /// </summary>
        public void DeleteDashboard(long id)
        {
            using (new TraceActivity("DeleteDashboard", ClassName, "DeleteDashboard", "DashboardId: {0}", id))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;
                    var dashboardToDelete = GetDashboardForCurrentUser(id, authorizationManager, entities);

                    if (dashboardToDelete.LockingUserId != null && dashboardToDelete.LockingUserId != currentUser.Id)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    entities.DashboardEntities.Remove(dashboardToDelete);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns the members of a cube level, or the children of one member of that level when
        /// memberKey is given. Requires a cube-type source, an existing cube and a level field in
        /// it; a wrong source type raises ArgumentException, while missing cube or level raise
        /// faults. RefreshDataVisuals also reaches this method through GetLevelValuesHandler.
        /// </summary>
        public KeyValuePair<string, string>[] GetLevelValues(long dataSourceId, string cube, string level, string memberKey)
        {
            using (new TraceActivity("GetLevelValues", ClassName, "GetLevelValues", "DataSource: {0}, Cube: {1}, Level: {2}, MemberKey: {3}", dataSourceId, cube, level, memberKey))
            {
                if (string.IsNullOrEmpty(cube))
                {
                    throw new ArgumentNullException("cube");
                }
                if (string.IsNullOrEmpty(level))
                {
                    throw new ArgumentNullException("level");
                }

                DataSourceSettings dataSourceSetting;

                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    dataSourceSetting = GetDecryptedDataSourceSettings(dataSourceId, authorizationManager);
                }

                var dataSourceInfo = DataSourceInfo.Create(dataSourceSetting);

                // Type is checked on the info before the cast below, so a non-cube source fails
                // with a clear argument error.
                if (dataSourceInfo.Type != DataSourceType.Cube)
                {
                    throw new ArgumentException(string.Format("Invalid datasource type of '{0}' with id '{1}'", dataSourceInfo.Type, dataSourceInfo.Id), "dataSourceId");
                }

                // The cast throws InvalidCastException if the factory returns something other than
                // a CubeDataSource.
                using (var dataSource = (CubeDataSource)JetDataSourceFactory.CreateDataSource(dataSourceInfo))
                {
                    dataSource.Open();

                    TableInfo cubeInfo;

                    if (!dataSource.Schema.Tables.TryGetSchemaObject(cube, out cubeInfo))
                    {
                        throw new FaultException<CubeNotFoundFault>(new CubeNotFoundFault(cube));
                    }

                    Telrirex.Data.FieldInfo levelInfo;

                    // The level name is looked up among the cube's fields, the same collection
                    // that holds hierarchies and measures.
                    if (!cubeInfo.Fields.TryGetSchemaObject(level, out levelInfo))
                    {
                        throw new FaultException<CubeMemberNotFoundFault>(new CubeMemberNotFoundFault(level));
                    }

                    var schema = (CubeDataSourceSchema)dataSource.Schema;
                    // The cast requires the found field to be a CubeMemberInfo; FindLevel then
                    // maps it to the schema's level object.
                    var cubeMemberInfo  = (CubeMemberInfo)levelInfo;
                    var cubeLevelInfo = schema.FindLevel(cubeMemberInfo);

                    // A null or empty key means the top-level members of the level are wanted
                    // rather than children.
                    if (string.IsNullOrEmpty(memberKey))
                    {
                        return dataSource.GetLevelMembers(cubeLevelInfo).ToArray();
                    }

                    return dataSource.GetLevelMemberChildren(cubeLevelInfo, memberKey).ToArray();
                }
            }
        }

        /// <summary>
        /// Validates the three names, the cube source type and that the cube, hierarchy and level
        /// all exist, then passes the original name strings, not the looked-up infos, to the data
        /// source. The found infos serve only as existence checks.
        /// </summary>
        public Dictionary<string, List<LookupValue>> GetDateUserHierarchyCubeLevelValues(
            long dataSourceId,
            string cube,
            string hierarchy,
            string level)
        {
            using (new TraceActivity(
                "GetDateUserHierarchyCubeLevelValues",
                ClassName,
                "GetDateUserHierarchyCubeLevelValues",
                "DataSource: {0}, Cube: {1}, Hierarchy: {2}, Level: {3}",
                dataSourceId,
                cube,
                hierarchy,
                level))
            {
                if (string.IsNullOrEmpty(cube))
                {
                    throw new ArgumentNullException("cube");
                }
                if (string.IsNullOrEmpty(hierarchy))
                {
                    throw new ArgumentNullException("hierarchy");
                }
                if (string.IsNullOrEmpty(level))
                {
                    throw new ArgumentNullException("level");
                }

                DataSourceSettings dataSourceSetting;

                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    dataSourceSetting = GetDecryptedDataSourceSettings(dataSourceId, authorizationManager);
                }

                var dataSourceInfo = DataSourceInfo.Create(dataSourceSetting);

                if (dataSourceInfo.Type != DataSourceType.Cube)
                {
                    throw new ArgumentException(string.Format("Invalid datasource type of '{0}' with id '{1}'", dataSourceInfo.Type, dataSourceInfo.Id), "dataSourceId");
                }

                using (var dataSource = (CubeDataSource)JetDataSourceFactory.CreateDataSource(dataSourceInfo))
                {
                    dataSource.Open();

                    TableInfo cubeInfo;

                    if (!dataSource.Schema.Tables.TryGetSchemaObject(cube, out cubeInfo))
                    {
                        throw new FaultException<CubeNotFoundFault>(new CubeNotFoundFault(cube));
                    }

                    Telrirex.Data.FieldInfo hierarchyInfo;

                    if (!cubeInfo.Fields.TryGetSchemaObject(hierarchy, out hierarchyInfo))
                    {
                        throw new FaultException<CubeMemberNotFoundFault>(new CubeMemberNotFoundFault(hierarchy));
                    }

                    Telrirex.Data.FieldInfo levelInfo;

                    if (!cubeInfo.Fields.TryGetSchemaObject(level, out levelInfo))
                    {
                        throw new FaultException<CubeMemberNotFoundFault>(new CubeMemberNotFoundFault(level));
                    }

                    // The dictionary is returned as produced by the data source, keyed by string
                    // with lookup-value lists.
                    return dataSource.GetDateUserHierarchyCubeLevelValues(cube, hierarchy, level);
                }
            }
        }

        /// <summary>
        /// A null, empty or whitespace search returns an empty array without querying. Only shared
        /// dashboards the caller may see are searched.
        /// </summary>
        public DashboardInfo[] SearchDashboards(string search)
        {
            using (new TraceActivity("SearchDashboards", ClassName, "SearchDashboards", "Search: {0}", search))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    var currentUser = authorizationManager.CurrentUser;
                    var result = new List<DashboardInfo>();

                    if (!string.IsNullOrWhiteSpace(search))
                    {
                        // Passing true limits the candidates to shared dashboards and applies
                        // GetUserDashboards filtering.
                        foreach (var item in SearchManager.Search(GetDashboardsForUser(authorizationManager, true, entities), search))
                        {
                            // Results that are not dashboard entities are skipped by the as-cast
                            // and null check.
                            var dashboard = item.Result as DashboardEntity;

                            if (dashboard != null)
                            {
                                result.Add(dashboard.ToModel(currentUser));
                            }
                        }
                    }

                    return result.ToArray();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Captures the data source id and cube name; each call runs the full public
        /// GetLevelValues, including authorization and a new data-source connection.
        /// </summary>
        private Func<string, string, KeyValuePair<string, string>[]> GetLevelValuesHandler(long dataSourceId, string cubeName)
        {
            return (level, memberKey) => GetLevelValues(dataSourceId, cubeName, level, memberKey);
        }

        /// <summary>
        /// Builds the member tree from the table's fields, keeping only Field and Measure members
        /// whose type is not binary. A Field becomes a hierarchy whose children are levels and
        /// whose grandchildren are descendants; a Measure becomes a flat member carrying its
        /// calculated flag, folder and number and format strings. Output order follows
        /// table.Fields.
        /// </summary>
        private List<CubeMember> GetCubeMembers(TableInfo table, DataSourceSchema schema)
        {
            ServiceLogger.LogEnterMethod(ClassName, "GetCubeMembers", "Table: {0}", table.Name);

            var members = new List<CubeMember>();

            // Cast runs before Where, so every field must be a CubeMemberInfo even if the filter
            // would drop it.
            foreach (CubeMemberInfo cubeMember in table.Fields.Cast<CubeMemberInfo>().Where(f => (f.MemberType == Services.Shared.Models.MemberType.Field || f.MemberType == Services.Shared.Models.MemberType.Measure) && !schema.FieldIsBinary(f)))
            {
                if (cubeMember.MemberType == Services.Shared.Models.MemberType.Field)
                {
                    var cubeHierarchy = new CubeMember(cubeMember.Name, cubeMember.Caption, Services.Shared.Models.MemberType.Field, GetFieldType(schema, cubeMember));

                    foreach (var cubeLevel in cubeMember.Children)
                    {
                        // Each level records its hierarchy's name as parent, and each descendant
                        // records its level's name; only descendants get a level type.
                        var cubeLevelInfo = new CubeMember(cubeLevel.Name, cubeLevel.Caption, Services.Shared.Models.MemberType.Level, GetFieldType(schema, cubeLevel), cubeLevel.HierarchyType, false, cubeHierarchy.Name);

                        foreach (var cubeDescendant in cubeLevel.Children)
                        {
                            var cubeDescendantInfo = new CubeMember(cubeDescendant.Name, cubeDescendant.Caption, Services.Shared.Models.MemberType.Descendant, GetFieldType(schema, cubeDescendant), cubeDescendant.HierarchyType, false, cubeLevelInfo.Name, levelType: GetLevelType(schema, cubeDescendant));

                            cubeLevelInfo.Children.Add(cubeDescendantInfo);
                        }

                        cubeHierarchy.Children.Add(cubeLevelInfo);
                    }

                    members.Add(cubeHierarchy);
                }
                else
                {
                    // Measures are added without children.
                    members.Add(new CubeMember(cubeMember.Name, cubeMember.Caption, Services.Shared.Models.MemberType.Measure, GetFieldType(schema, cubeMember), cubeMember.HierarchyType, cubeMember.IsCalculated, cubeMember.Folder, cubeMember.NumberFormat, cubeMember.FormatString));
                }
            }

            return members;
        }

        /// <summary>
        /// Numeric takes priority over date; anything that is neither is reported as String.
        /// </summary>
        private FieldType GetFieldType(DataSourceSchema schema, CubeMemberInfo cubeMember)
        {
            ServiceLogger.LogEnterMethod(ClassName, "GetFieldType", "Member: {0}", cubeMember.Name);

            var result = FieldType.String;

            if (schema.FieldIsNumeric(cubeMember))
            {
                result = FieldType.Number;
            }
            else if (FieldIsDate(cubeMember))
            {
                result = FieldType.Date;
            }

            return result;
        }

        private bool FieldIsDate(CubeMemberInfo cubeMember)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FieldIsDate", "Member: {0}", cubeMember.Name);

            // Six JetDataType values count as date, including the time-only ones, so a time member
            // is reported as Date.
            return cubeMember.Type == (int) JetDataType.jdtDate || cubeMember.Type == (int) JetDataType.jdtDate2 ||
                   cubeMember.Type == (int) JetDataType.jdtDateTime || cubeMember.Type == (int) JetDataType.jdtDateTime2 ||
                   cubeMember.Type == (int) JetDataType.jdtTime || cubeMember.Type == (int) JetDataType.jdtTime2;
        }

        /// <summary>
        /// Gives a level type only for a cube schema and a CubeLevelInfo member; otherwise, or for
        /// an unmapped type, it returns -1 cast to LevelType.
        /// </summary>
        private LevelType GetLevelType(DataSourceSchema schema, CubeMemberInfo level)
        {
            ServiceLogger.LogEnterMethod(ClassName, "GetLevelType", "Level: {0}", level.Name);

            if (schema is CubeDataSourceSchema && level is CubeLevelInfo)
            {
                // A type code that is a defined LevelType value is cast directly, so the two
                // numberings must agree.
                if (Enum.IsDefined(typeof (LevelType), level.Type))
                {
                    return (LevelType) level.Type;
                }

                // A user-defined hierarchy type is reported as a Date level.
                if (level.Type == (int) JetDataType.jdtUserDefinedHierarchy)
                {
                    return LevelType.Date;
                }
            }

            return (LevelType) (-1);
        }

        /// <summary>
        /// A new dashboard is stored as shared, with its creator as a user viewer and as lock
        /// holder; the same creator is also added to the returned model's viewers.
        /// </summary>
        private Dashboard AddDashboard(Dashboard dashboard, JetServiceEntities entities, UserEntity currentUser)
        {
            var dashboardEntity = dashboard.ToEntity();
            dashboardEntity.IsShared = true;
            dashboardEntity.Users.Add(currentUser);

            dashboard.Viewers.Add(new DashboardViewer(currentUser.Id, currentUser.FullName ?? currentUser.Name, IdentityType.User) { HasPermission = true, CanViewDashboard = true });

            entities.DashboardEntities.Add(dashboardEntity);
            // Set after the entity is added; the single SaveChanges below writes the row with the
            // lock already set.
            dashboardEntity.LockingUserId = currentUser.Id;

            entities.SaveChanges();
            
            // Read back after SaveChanges so the returned model carries the stored row's id.
            dashboard.Id = dashboardEntity.Id;
            dashboard.DashboardLock = new DashboardLock { LockingUser = currentUser.ToModel(), Type = DashboardLockType.CurrentUser };

            return dashboard;
        }

        /// <summary>
        /// Copies the model's scalar fields onto the stored row, then replaces all pages and
        /// visuals. The lock is overwritten only when the model names a locking user, so saving
        /// without one keeps the stored lock.
        /// </summary>
        private Dashboard UpdateDashboard(DashboardEntity dashboardToUpdate, Dashboard dashboardToSave, JetServiceEntities entities)
        {
            ServiceLogger.LogEnterMethod(ClassName, "UpdateDashboard", "DashboardToUpdate: {0}, DashboardToSave: {1}", dashboardToUpdate.Name, dashboardToSave.Name);
            dashboardToUpdate.DataSourceId = dashboardToSave.DataSourceId;
            dashboardToUpdate.Cube = dashboardToSave.Cube;
            dashboardToUpdate.Description = dashboardToSave.Description;
            // Filters are stored as JSON text.
            dashboardToUpdate.Filters = JsonUtility.ToJson(dashboardToSave.Filters);
            dashboardToUpdate.Height = dashboardToSave.Height;
            dashboardToUpdate.ImageBytes = dashboardToSave.ImageByteString;
            if (dashboardToSave.DashboardLock.LockingUser != null)
            {
                dashboardToUpdate.LockingUserId = dashboardToSave.DashboardLock.LockingUser.Id;
            }
            dashboardToUpdate.Name = dashboardToSave.Name;
            dashboardToUpdate.Theme = dashboardToSave.Theme;
            dashboardToUpdate.Width = dashboardToSave.Width;
            dashboardToUpdate.GridSize = dashboardToSave.GridSize;
            dashboardToUpdate.ModifiedDate = dashboardToSave.ModifiedDate;
            dashboardToUpdate.Version = dashboardToSave.Version;
            dashboardToUpdate.UpdateDataSourceRequired = dashboardToSave.UpdateDataSourceRequired;

            entities.DashboardPageEntities.RemoveRange(dashboardToUpdate.Pages);
            // The removal is saved on its own, so the old pages are gone from the database before
            // AddPagesAndVisuals writes the new ones.
            entities.SaveChanges();

            AddPagesAndVisuals(dashboardToUpdate, dashboardToSave, entities);

            // Returns the incoming model rather than re-reading the stored dashboard.
            return dashboardToSave;
        }

        /// <summary>
        /// Recreates pages from the model using dashboardToSave.Id.Value, so the model must already
        /// have an Id. Visuals are added to VisualEntities directly, each tied to its page through
        /// PageId.
        /// </summary>
        private void AddPagesAndVisuals(DashboardEntity dashboardToUpdate, Dashboard dashboardToSave, JetServiceEntities entities)
        {
            dashboardToUpdate.Pages.AddRange(dashboardToSave.Pages.Select(page => page.ToEntity(dashboardToSave.Id.Value)));

            // Page ids are strings on the entity and must parse as Guids; First throws if the
            // collection is empty.
            var firstPageId = Guid.Parse(dashboardToUpdate.Pages.First().Id);

            foreach (var visual in dashboardToSave.Visuals)
            {
                if (visual.PageId == Guid.Empty)
                {
                    // A visual without a page is moved to the first page, and this change is also
                    // visible in the caller's model.
                    visual.PageId = firstPageId;
                }

                entities.VisualEntities.Add(visual.ToEntity());
            }

            entities.SaveChanges();
        }

        /// <summary>
        /// Adds one viewer per stored group. HasPermission is true when the group has access to the
        /// dashboard's data source; CanViewDashboard is true when the group is among the
        /// dashboard's own groups. For example, a group on the data source but not on the dashboard
        /// gets true and false.
        /// </summary>
        private void LoadDashboardViewerGroups(JetServiceEntities entities, DashboardEntity dashboardEntity, Dashboard dashboard)
        {
            ServiceLogger.LogEnterMethod(ClassName, "LoadDashboardViewerGroups", "Dashboard: {0}", dashboard.Name);

            foreach (var group in entities.GroupEntities)
            {
                var viewer = new DashboardViewer(group.Id, group.Name, IdentityType.Group);

                viewer.HasPermission = dashboardEntity.DataSource.Groups.Any(g => g.Id == group.Id);
                viewer.CanViewDashboard = dashboardEntity.Groups.Any(g => g.Id == group.Id);

                dashboard.Viewers.Add(viewer);
            }
        }

        private void LoadDashboardViewerUsers(JetServiceEntities entities, DashboardEntity dashboardEntity, Dashboard dashboard)
        {
            ServiceLogger.LogEnterMethod(ClassName, "LoadDashboardViewerUsers", "Dashboard: {0}", dashboard.Name);

            // Users flagged IsGroupUser are left out; the display name falls back to Name when
            // FullName is null.
            foreach (var user in entities.UserEntities.Where(u => !u.IsGroupUser))
            {
                var viewer = new DashboardViewer(user.Id, user.FullName ?? user.Name, IdentityType.User);

                viewer.HasPermission = dashboardEntity.DataSource.Users.Any(u => u.Id == user.Id);
                viewer.CanViewDashboard = dashboardEntity.Users.Any(u => u.Id == user.Id);

                dashboard.Viewers.Add(viewer);
            }
        }

        /// <summary>
        /// A free lock, or one already held by the caller, is assigned to the caller on the entity
        /// and reported as CurrentUser; otherwise the holder is reported as OtherUser. The entity
        /// change is persisted only by the caller's SaveChanges.
        /// </summary>
        private void LoadDashboardLock(UserEntity currentUser, DashboardEntity dashboardEntity, Dashboard dashboard)
        {
            ServiceLogger.LogEnterMethod(ClassName, "LoadDashboardLock", "CurrentUser: {0}\\{1}, Dashboard: {2}", currentUser.Domain, currentUser.Name, dashboard.Name);

            if (dashboardEntity.LockingUserId == null || dashboardEntity.LockingUserId == currentUser.Id)
            {
                dashboardEntity.LockingUserId = currentUser.Id;
                dashboard.DashboardLock.LockingUser = currentUser.ToModel();
                dashboard.DashboardLock.Type = DashboardLockType.CurrentUser;
            }
            else
            {
                var lockingUser = dashboardEntity.LockingUser;

                dashboard.DashboardLock.LockingUser = lockingUser.ToModel();
                dashboard.DashboardLock.Type = DashboardLockType.OtherUser;
            }
        }

        private void CheckDashboardCompatibility(IEnumerable<DashboardInfo> dashboards, Version clientVersion)
        {
            ServiceLogger.LogEnterMethod(ClassName, "CheckDashboardCompatibility", "ClientVersion: {0}", clientVersion.Build);

            foreach (var dashboard in dashboards)
            {
                foreach (var breakingVersion in BreakingVersions)
                {
                    var parsedBreakingVersion = Version.Parse(breakingVersion);

                    if (clientVersion < parsedBreakingVersion)
                    {
                        // Dashboard versions must be parseable, or Version.Parse throws.
                        dashboard.IsIncompatible |= Version.Parse(dashboard.Version) >= parsedBreakingVersion;
                    }
                }
            }
        }

        /// <summary>
        /// Loads a dashboard by id, faulting with DashboardNotFoundFault when absent and
        /// InadequatePrivilegesFault when the caller cannot access its data source. Access is
        /// judged only by the data source, not by the dashboard's sharing lists.
        /// </summary>
        private DashboardEntity GetDashboardForCurrentUser(long dashboardId, AuthorizationManager authorizationManager, JetServiceEntities entities)
        {
            var result = entities.DashboardEntities.FirstOrDefault(db => db.Id == dashboardId);

            if (result == null)
            {
                throw new FaultException<DashboardNotFoundFault>(new DashboardNotFoundFault(dashboardId));
            }

            if (authorizationManager.UserHasAccess(result.DataSource))
            {
                return result;
            }

            throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
        }

        /// <summary>
        /// Narrows to shared dashboards when asked, then to those on data sources the caller can
        /// access, and opens each data source to read its table names. A DataProviderException is
        /// swallowed and adds no cache entry, so the same source is tried again for its next
        /// dashboard.
        /// </summary>
        private IEnumerable<DashboardEntity> GetDashboardsForUser(AuthorizationManager authorizationManager, bool sharedOnly, JetServiceEntities entities)
        {
            var dashboards = authorizationManager.GetUserDataSourceDashboards(entities.DashboardEntities.Where(db => !sharedOnly || db.IsShared));
            var dashboardsToReturn = new List<DashboardEntity>();
            var dashboardSchemaFields = new Dictionary<long, string[]>();

            foreach (var dashboard in dashboards)
            {
                if (!dashboardSchemaFields.ContainsKey(dashboard.DataSourceId))
                {
                    try
                    {
                        var dataSourceInfo = DataSourceInfo.Create(GetDecryptedDataSourceSettings(dashboard.DataSourceId, authorizationManager));
                        var dashboardFields = new List<string>();

                        using (var dataSource = JetDataSourceFactory.CreateDataSource(dataSourceInfo))
                        {
                            dashboardFields.AddRange(dataSource.Schema.Tables.Select(f => f.Name));
                        }

                        dashboardSchemaFields.Add(dashboard.DataSourceId, dashboardFields.ToArray());
                    }
                    catch (DataProviderException)
                    {
                    }
                }

                // Every dashboard is added whether or not its data source could be read.
                dashboardsToReturn.Add(dashboard);
            }
            // Shared listings are further filtered by GetUserDashboards; the full listing is
            // returned as built.
            return sharedOnly ? authorizationManager.GetUserDashboards(dashboardsToReturn) : dashboardsToReturn;
        }

        /// <summary>
        /// Fetches the settings for the internal target with the client machine name and returns
        /// them decrypted; every data-source call in this class goes through here.
        /// </summary>
        private DataSourceSettings GetDecryptedDataSourceSettings(long dataSourceId, AuthorizationManager authorizationManager)
        {
            return authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal, dataSourceId, GetClientMachineName()).Decrypt();
        }

        #endregion
    }
}
