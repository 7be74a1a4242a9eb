/*
 * Exposes a single-instance WCF service that creates, updates, deletes and reads data source
 * definitions, together with per-user data tied to them: drilldown views, favorites, table
 * details, identity web permissions and stored Windows credentials. Each public operation opens a
 * trace activity and its own JetServiceEntities context. It then authorizes the caller through
 * AuthorizationManager, either as the current user or as an administrator, changes entities and
 * calls SaveChanges before the context is disposed. Because one instance serves every call, the
 * methods keep no per-call instance state; shared state lives in the database, JetServicesSettings
 * and ServiceLogger. Private helpers at the end resolve users and groups, check name uniqueness,
 * apply settings updates and list databases on a server, impersonating a Windows account where the
 * data source needs it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Linq;
using BelviDor.Database.Entities;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.Services
{
    [ServiceBehavior(Name = "DataSourceService", Namespace = "http://datahub.example/ServiceTier/Services/2018/9",
        InstanceContextMode = InstanceContextMode.Single)]
    [ServiceErrorHandler]
    [Obfuscation(Exclude = true)]
    partial class DataSourceService : JetServiceBase, IDataSourceService
    {
        #region Constants

        /// <summary>
        /// Passed to TraceActivity and ServiceLogger as the class part of every trace and log entry
        /// written here.
        /// </summary>
        private const string ClassName = "DataSourceService";
        /// <summary>
        /// Format used by FindGroupById and FindGroupByUuid when logging entry, and by
        /// FindIdentityEntity when logging a resolved group name.
        /// </summary>
        private const string GroupFormatString = "Group: {0}";
        private const string NameDomainFormatString = "Name: {0}, Domain: {1}";

        #endregion

        #region Read Methods

        /// <summary>
        /// Returns the caller's view of one data source. Visibility, and the per-machine values
        /// merged into the result, are resolved by AuthorizationManager using the External target
        /// and the client machine name.
        /// </summary>
        public DataSourceSettings ReadDataSource(long dataSourceId)
        {
            using (new TraceActivity("ReadDataSource", ClassName, "ReadDataSource", DataSourceFormatString, dataSourceId))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    string machineName = GetClientMachineName();
                    return authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.External, dataSourceId,
                        machineName);
                }
            }
        }

        /// <summary>
        /// Creates a personal data source owned by the caller. Checks run in order: null settings,
        /// shared flag, create privilege, then name uniqueness among the caller's data sources.
        /// Nothing is written unless all of them pass.
        /// </summary>
        public long CreateDataSource(DataSourceSettings settings)
        {
            using (new TraceActivity("CreateDataSource", ClassName, "CreateDataSource"))
            {
                if (settings == null) throw new ArgumentNullException("settings");

                // Shared data sources are only created through CreateDataSourceAsAdmin; this path
                // always attaches the new row to the calling user.
                if (settings.IsShared)
                    throw new ArgumentException("CreateDataSource can only be called to create personal data sources.");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);                    
                    UserEntity user = authorizationManager.CurrentUser;

                    // A caller without the create privilege gets an InadequatePrivilegesFault
                    // before any name check or entity is built.
                    if (!authorizationManager.CanCreateDataSources())
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    FaultException<DataSourceNameConflictFault> fault;
                    // Name uniqueness is judged with IsEquivalentTo against the data sources the
                    // authorization manager reports for this user; on conflict the prepared fault
                    // is thrown as is.
                    if (!TryConfirmDataSourceIsUniqueToUser(authorizationManager, settings.Name, entities, out fault))
                    {
                        throw fault;
                    }

                    string machineName = GetClientMachineName();
                    // The entity is built with the current user and machine name, so any user- and
                    // machine-specific settings are stored for this caller and this client
                    // machine.
                    DataSource dataSource = settings.ToEntity(user, machineName);
                    // Adding to the user's collection, rather than only to the DataSources set, is
                    // what links the new data source to its owner when changes are saved.
                    user.DataSources.Add(dataSource);
                    entities.SaveChanges();
                    // The Id is read after SaveChanges so that it reflects the saved row.
                    return dataSource.Id;
                }
            }
        }

        /// <summary>
        /// Admin-only creation. Unlike CreateDataSource, it accepts shared data sources and creates
        /// the row with no owning user or machine.
        /// </summary>
        public long CreateDataSourceAsAdmin(DataSourceSettings settings)
        {
            using (new TraceActivity("CreateDataSourceAsAdmin", ClassName, "CreateDataSourceAsAdmin"))
            {
                if (settings == null) throw new ArgumentNullException("settings");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // authorize user
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                                                            
                    // Only shared names are checked here, case-insensitively through ToUpper; a
                    // personal data source created by an admin skips the name check because it has
                    // no owner yet.
                    if (settings.IsShared)
                    {
                        // make sure no other shared data sources have the same name
                        if (entities.DataSources.Any(ds => ds.Name.ToUpper() == settings.Name.ToUpper() && ds.IsShared))
                        {
                            // conflict
                            throw new FaultException<SharedDataSourceNameConflictFault>(
                                new SharedDataSourceNameConflictFault(settings.Name));
                        }
                    }

                    // Null user and machine mean the entity is created without any user link or
                    // machine-specific values.
                    DataSource dataSource = settings.ToEntity(null, null);
                    entities.DataSources.Add(dataSource);
                    entities.SaveChanges();
                    return dataSource.Id;
                }
            }
        }

        /// <summary>
        /// Applies a batch of updates from a non-admin caller. Each entry is handled and saved on
        /// its own. Entries with no Id, or whose data source the authorization manager does not
        /// return, are skipped. At most one name-conflict fault is reported, and only after the
        /// whole batch has been processed.
        /// </summary>
        public void UpdateDataSources(IEnumerable<DataSourceSettings> settingsCollection)
        {
            using (new TraceActivity("UpdateDataSources", ClassName, "UpdateDataSources"))
            {
                // A null collection is rejected up front; a null entry inside it is rejected when
                // the loop reaches it, after earlier entries have already been saved.
                if (settingsCollection == null) throw new ArgumentNullException("settingsCollection");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity user = authorizationManager.CurrentUser;
                    string machineName = GetClientMachineName();
                    FaultException<DataSourceNameConflictFault> nameConflictFault = null;
                    foreach (DataSourceSettings settings in settingsCollection)
                    {
                        if (settings == null) throw new ArgumentNullException("settingsCollection");
                        DataSource dataSource = null;
                        if (settings.Id != null)
                        {
                            dataSource = authorizationManager.GetDataSource(settings.Id.Value);
                        }

                        if (dataSource != null)
                        {
                            // IsEquivalentTo decides whether the name is changing; when it is not,
                            // no uniqueness check is needed.
                            bool isNameChange = !settings.Name.IsEquivalentTo(dataSource.Name);
                            FaultException<DataSourceNameConflictFault> fault = null;
                            // When the name changes on a shared data source, this branch only
                            // resets the name in the settings to the stored name; the else-if
                            // branch that applies the update is not entered for that entry.
                            if (isNameChange && dataSource.IsShared)
                            {
                                settings.Name = dataSource.Name;
                            }
                            else if (!isNameChange || TryConfirmDataSourceIsUniqueToUser(authorizationManager, settings.Name, entities, out fault))
                            {
                                // Update returns the Setting rows it no longer needs, and they are
                                // queued for removal before saving.
                                IEnumerable<Setting> deleted = dataSource.Update(settings, user, machineName, updateAll: false);

                                DeleteSettings(entities, deleted);
                                dataSource.Update(settings, user, machineName, updateAll: false);
                                entities.SaveChanges();
                            }

                            // Only the first conflict is kept. For example, if entries 2 and 4
                            // both conflict, entry 2's fault is thrown after every entry has been
                            // tried, and entries 1, 3 and 5 remain saved.
                            if (nameConflictFault == null)
                            {
                                nameConflictFault = fault;
                            }
                        }
                    }

                    if (nameConflictFault != null)
                    {
                        throw nameConflictFault;
                    }
                }
            }
        }

        /// <summary>
        /// Admin batch update. machineName selects which machine's values are written; it defaults
        /// to the calling client's machine. Every entry is attempted, name conflicts are collected,
        /// and the first one is thrown at the end. Entries without conflicts have already been
        /// saved by then.
        /// </summary>
        public void UpdateDataSourcesAsAdmin(IEnumerable<DataSourceSettings> settingsCollection, string machineName = null)
        {
            using (new TraceActivity("UpdateDataSourcesAsAdmin", ClassName, "UpdateDataSourcesAsAdmin"))
            {
                if (settingsCollection == null) throw new ArgumentNullException("settingsCollection");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // authorize user
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);


                    // Falls back to the caller's machine only when no machine name was passed in.
                    machineName = machineName ?? GetClientMachineName();
                    List<FaultException> faults = new List<FaultException>();

                    foreach (DataSourceSettings settings in settingsCollection)
                    {
                        // Settings whose Id matches no data source are silently skipped.
                        DataSource dataSource = entities.DataSources.FirstOrDefault(ds => ds.Id == settings.Id.Value);
                        if (dataSource != null)
                        {
                            JetExpectedFaultBase fault = null;

                            // look for data source name conflict before updating the name of the data source
                            if (!settings.Name.IsEquivalentTo(dataSource.Name))
                            {
                                // The shared-name check compares case-insensitively through
                                // ToUpper across all shared data sources.
                                if (settings.IsShared)
                                {
                                    // shared data source cannot have the same name as another shared data source
                                    if (entities.DataSources.Any(ds => ds.Name.ToUpper() == settings.Name.ToUpper() && ds.IsShared))
                                    {
                                        fault = new SharedDataSourceNameConflictFault(settings.Name);
                                        faults.Add(new FaultException<SharedDataSourceNameConflictFault>((SharedDataSourceNameConflictFault) fault));
                                    }
                                }

                                // personal data source cannot have the same name as any other data source for the same user
                                foreach (UserEntity user in dataSource.Users)
                                {
                                    if (user.DataSources.Any(ds => ds.Name.IsEquivalentTo(settings.Name)))
                                    {
                                        fault = new DataSourceNameConflictFault(settings.Name, user.Domain + @"\" + user.Name);
                                        faults.Add(new FaultException<DataSourceNameConflictFault>((DataSourceNameConflictFault) fault));
                                        break;
                                    }
                                }
                            }

                            // Any fault, shared or per-user, leaves this data source unchanged;
                            // other entries in the batch still go ahead.
                            if (fault == null)
                            {
                                // The helper decides, from the shared flags, how user links and
                                // settings are rewritten, and saves immediately.
                                UpdateDataSource(entities, dataSource, settings, machineName);
                            }
                        }
                    }

                    if (faults.Count > 0)
                    {
                        throw faults.First();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the users and groups linked to each data source, keyed by data source Id.
        /// Unknown Ids are skipped. A null IdentityCollection clears all links. Each data source is
        /// saved on its own, so a later error leaves earlier ones changed.
        /// </summary>
        public void UpdateDataSourceUsersAsAdmin(Dictionary<long, IdentityCollection> dataSourceUsersCollection)
        {
            using (new TraceActivity("UpdateDataSourceUsersAsAdmin", ClassName, "UpdateDataSourceUsersAsAdmin"))
            {
                if (dataSourceUsersCollection == null) throw new ArgumentNullException("dataSourceUsersCollection");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // authorize user
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);

                    List<FaultException> faults = new List<FaultException>();

                    foreach (var users in dataSourceUsersCollection)
                    {
                        IdentityCollection identityCollection = users.Value;
                        DataSource dataSource = entities.DataSources.FirstOrDefault(ds => ds.Id == users.Key);
                        if (dataSource != null)
                        {
                            var userEntities = new List<UserEntity>();
                            var groupEntities = new List<GroupEntity>();

                            if (identityCollection != null)
                            {
                                // Both lookups throw a not-found fault on the first unknown UUID,
                                // which aborts the rest of the batch.
                                userEntities.AddRange(FindUserEntities(entities.UserEntities, identityCollection.UserUuids));
                                groupEntities.AddRange(FindGroupEntities(entities.GroupEntities, identityCollection.GroupUuids));
                            }

                            // A personal data source may have at most one user and no groups.
                            // Breaking either rule throws at once rather than being collected like
                            // a name conflict.
                            if (userEntities.Count > 1 && !dataSource.IsShared)
                            {
                                throw new ArgumentException("Personal data sources can only have a single user.");
                            }
                            else if (!dataSource.IsShared && groupEntities.Count > 0)
                            {
                                throw new FaultException<PersonalDataSourceGroupAssociationFault>(
                                    new PersonalDataSourceGroupAssociationFault(dataSource.Name, groupEntities[0].Name));
                            }
                            else
                            {
                                JetExpectedFaultBase fault = null;

                                // check for duplicate names on users this data source will be associated with
                                foreach (UserEntity user in userEntities)
                                {
                                    if (user.DataSources.Any(
                                                ds => ds.Name.IsEquivalentTo(dataSource.Name) && ds.Id != dataSource.Id))
                                    {
                                        fault = new DataSourceNameConflictFault(dataSource.Name, user.Domain + @"\" + user.Name);
                                        faults.Add(new FaultException<DataSourceNameConflictFault>((DataSourceNameConflictFault) fault));
                                    }
                                }

                                // Links are replaced only when none of the target users conflict.
                                // Clearing first makes the stored set exactly the requested
                                // identities, with nothing kept from before.
                                if (fault == null)
                                {
                                    dataSource.Users.Clear();
                                    dataSource.Groups.Clear();
                                    dataSource.Users.AddRange(userEntities);
                                    dataSource.Groups.AddRange(groupEntities);
                                    entities.SaveChanges();
                                }
                            }
                        }
                    }

                    if (faults.Count > 0)
                    {
                        throw faults.First();
                    }
                }
            }
        }

        #endregion

        #region Delete Methods

        /// <summary>
        /// Deletes one data source visible to the caller. Shared data sources always produce an
        /// InadequatePrivilegesFault here, whatever the caller's rights, and can only be removed
        /// through the admin paths.
        /// </summary>
        public void DeleteDataSource(long dataSourceId)
        {
            using (new TraceActivity("DeleteDataSource", ClassName, "DeleteDataSource", DataSourceFormatString, dataSourceId))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    DataSource dataSource = authorizationManager.GetDataSource(dataSourceId);
                    if (dataSource.IsShared)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }
                    entities.DataSources.Remove(dataSource);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Single-id wrapper over the private helper, which performs the admin check and the
        /// lookup; the removal is persisted by the SaveChanges that follows.
        /// </summary>
        public void DeleteDataSourceAsAdmin(long id)
        {
            using (new TraceActivity("DeleteDataSourceAsAdmin", ClassName, "DeleteDataSourceAsAdmin", DataSourceFormatString, id))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    DeleteDataSourceAsAdmin(entities, id);
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Each id goes through the helper, which checks admin rights and throws a not-found fault
        /// for an unknown id. All removals are saved together at the end, so a missing id anywhere
        /// in the array means none of them are saved.
        /// </summary>
        public void DeleteDataSourcesAsAdmin(long[] ids)
        {
            using (new TraceActivity("DeleteDataSourcesAsAdmin", ClassName, "DeleteDataSourcesAsAdmin", DataSourceFormatString, ids))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    foreach (long id in ids)
                    {
                        DeleteDataSourceAsAdmin(entities, id);
                    }
                    entities.SaveChanges();
                }
            }
        }

        #endregion

        #region IdentityWebPermissions Methods

        /// <summary>
        /// Grants one web permission to a user or group, identified by Identity.Id and
        /// Identity.Type. Granting a permission the identity already holds adds nothing, so
        /// repeated calls leave a single row.
        /// </summary>
        public void AddIdentityWebPermission(Identity identity, PermissionType permission)
        {
            using (new TraceActivity("AddIdentityWebPermission", ClassName, "AddIdentityWebPermission"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                    // The lookup throws a not-found fault for an unknown id, so SaveChanges is
                    // never reached in that case. The returned object is either a UserEntity or a
                    // GroupEntity, and the type tests below pick the matching permission
                    // collection.
                    object identityEntity = FindIdentityEntity(entities, identity);
                    UserEntity user;
                    if ((user = identityEntity as UserEntity) != null)
                    {
                        if (!user.UserWebPermissions.Any(p => p.PermissionType == (int) permission))
                        {
                            user.UserWebPermissions.Add(new UserWebPermission {PermissionType = (int) permission});
                        }
                    }
                    else
                    {
                        GroupEntity group;
                        if ((group = identityEntity as GroupEntity) != null)
                        {
                            if (!group.GroupWebPermissions.Any(p => p.PermissionType == (int) permission))
                            {
                                group.GroupWebPermissions.Add(new GroupWebPermission { PermissionType = (int)permission });
                            }
                        }
                    }
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Revokes one web permission from a user or group. It is a no-op if the identity does not
        /// hold that permission; an unknown identity still faults in the lookup.
        /// </summary>
        public void DeleteIdentityWebPermission(Identity identity, PermissionType permission)
        {
            using (new TraceActivity("DeleteIdentityWebPermission", ClassName, "DeleteIdentityWebPermission"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                    object identityEntity = FindIdentityEntity(entities, identity);
                    UserEntity user;
                    if ((user = identityEntity as UserEntity) != null)
                    {
                        UserWebPermission permissionEntity = user.UserWebPermissions.FirstOrDefault(p => p.PermissionType == (int)permission);
                        if (permissionEntity != null)
                        {
                            entities.UserWebPermissions.Remove(permissionEntity);
                        }
                    }
                    else
                    {
                        GroupEntity group;
                        if ((group = identityEntity as GroupEntity) != null)
                        {
                            GroupWebPermission permissionEntity = group.GroupWebPermissions.FirstOrDefault(p => p.PermissionType == (int)permission);
                            if (permissionEntity != null)
                            {
                                entities.GroupWebPermissions.Remove(permissionEntity);
                            }
                        }
                    }
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Makes the given identities the complete holder set of one permission. All existing user
        /// and group rows for that permission type are removed, then one row is added per identity.
        /// Removal and addition share one SaveChanges, so an unknown identity faults before any of
        /// it is saved.
        /// </summary>
        public void UpdateWebPermissionIdentities(PermissionType permission, Identity[] identities)
        {
            using (new TraceActivity("UpdateWebPermissionIdentities", ClassName, "UpdateWebPermissionIdentities"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                    entities.UserWebPermissions.RemoveRange(entities.UserWebPermissions.Where(uwp => uwp.PermissionType == (int) permission));
                    entities.GroupWebPermissions.RemoveRange(entities.GroupWebPermissions.Where(gwp => gwp.PermissionType == (int)permission));

                    // No duplicate check is made here: an identity listed twice gets two rows,
                    // unlike AddIdentityWebPermission.
                    foreach (Identity i in identities)
                    {
                        object identityEntity = FindIdentityEntity(entities, i);
                        UserEntity user;
                        if ((user = identityEntity as UserEntity) != null)
                        {
                            user.UserWebPermissions.Add(new UserWebPermission { PermissionType = (int) permission });
                        }
                        else
                        {
                            GroupEntity group;
                            if ((group = identityEntity as GroupEntity) != null)
                            {
                                group.GroupWebPermissions.Add(new GroupWebPermission {PermissionType = (int) permission});
                            }
                        }
                    }
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns every non-group user followed by every group. It is allowed for callers with the
        /// administrator web permission or membership in a built-in or administrator group, which
        /// is wider than the plain admin check used by most other reads.
        /// </summary>
        public Identity[] ReadIdentities()
        {
            using (new TraceActivity("ReadIdentities", ClassName, "ReadIdentities"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // authenticate
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    AuthorizeCurrentUserCanReadIdentities(authorizationManager, entities);

                    // read users
                    var identities =
                        entities.UserEntities.Where(u => !u.IsGroupUser).ToList().Select(
                            u => u.ToIdentity()).ToList();

                    // read groups
                    entities.GroupEntities.ForEach(g => identities.Add(g.ToModel()));

                    return identities.ToArray();
                }
            }
        }

        /// <summary>
        /// Admin-only variant returning only the users (excluding group users) and the groups that
        /// hold at least one web permission, users first.
        /// </summary>
        public Identity[] ReadIdentitiesWithPermissions()
        {
            using (new TraceActivity("ReadIdentitiesWithPermissions", ClassName, "ReadIdentitiesWithPermissions"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // authenticate
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);

                    // read users
                    IQueryable<UserEntity> userEntities = entities.UserEntities.Where(u => u.UserWebPermissions.Any() && !u.IsGroupUser);
                    var identities = userEntities.ToList().Select(u => u.ToIdentity()).ToList();

                    // read groups
                    entities.GroupEntities.Where(g => g.GroupWebPermissions.Any()).ForEach(g => identities.Add(g.ToModel()));

                    return identities.ToArray();
                }
            }
        }
        #endregion Identity Web Permissions

        #region UserDrilldownViews

        /// <summary>
        /// Stores the caller's drilldown view text for one data source. There is at most one row
        /// per user and data source: an existing row is overwritten, otherwise a new one is
        /// created.
        /// </summary>
        public void UpdateUserDrilldownViews(long dataSourceId, string drilldownViews)
        {
            using (new TraceActivity("UpdateUserDrilldownViews", ClassName, "UpdateUserDrilldownViews", DataSourceFormatString, dataSourceId))
            {
                // Null or empty text is rejected before any database work; clearing is not
                // supported through this method.
                if (string.IsNullOrEmpty(drilldownViews))
                {
                    throw new ArgumentException("drilldownViews");
                }

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity currentUser = authorizationManager.CurrentUser;
                    DataSource dataSource = authorizationManager.GetDataSource(dataSourceId);
                    UserDrilldownView userDrilldownView =
                        dataSource.UserDrilldownViews.FirstOrDefault(udv => udv.UserId == currentUser.Id);
                    if (userDrilldownView == null)
                    {
                        // The new row is linked to the data source here and to the user through
                        // the user's collection, which supplies both keys when saved.
                        userDrilldownView = new UserDrilldownView { DataSource = dataSource };
                        currentUser.UserDrilldownViews.Add(userDrilldownView);
                    }
                    userDrilldownView.DrilldownViews = drilldownViews;
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns the caller's stored drilldown views, or an empty string when none are stored
        /// (ReadFavorites returns null in the same case).
        /// </summary>
        public string ReadUserDrilldownViews(long dataSourceId)
        {
            using (new TraceActivity("ReadUserDrilldownViews", ClassName, "ReadUserDrilldownViews", DataSourceFormatString, dataSourceId))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity currentUser = authorizationManager.CurrentUser;
                    UserDrilldownView userDrilldownView =
                        authorizationManager.GetDataSource(dataSourceId).UserDrilldownViews.FirstOrDefault(
                            udv => udv.UserId == currentUser.Id);
                    return userDrilldownView != null ? userDrilldownView.DrilldownViews : string.Empty;
                }
            }
        }

        #endregion

        #region TableDetails

        /// <summary>
        /// Replaces all table details of a data source with the table elements found anywhere in
        /// the given XML. Each element's number and name attributes are copied into columns, and
        /// the whole element is stored as text for the read methods to parse back.
        /// </summary>
        public void CreateTableDetails(long dataSourceId, XElement tableDetails)
        {
            using (new TraceActivity("CreateTableDetails", ClassName, "CreateTableDetails", DataSourceFormatString, dataSourceId))
            {
                if (tableDetails == null) throw new ArgumentNullException("tableDetails");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    DataSource dataSource = authorizationManager.GetDataSource(dataSourceId);

                    // clear existing table details for data source
                    dataSource.TableDetails.Clear();
                    entities.SaveChanges();

                    // add new table details
                    var tables = tableDetails.Descendants().Where(t => t.Name.LocalName == "table");
                    foreach (var table in tables)
                    {
                        TableDetail tableDetail = new TableDetail
                        {
                            DataSourceId = dataSourceId,
                            Number = Convert.ToInt32(table.Attribute("number").Value),
                            Name = table.Attribute("name").Value,
                            Details = table.ToString()
                        };
                        entities.TableDetails.Add(tableDetail);
                    }
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns the stored XML of one table by number, or null when there is no such table or
        /// its stored text does not parse.
        /// </summary>
        public XElement ReadSingleTableDetails(long dataSourceId, int tableNumber)
        {
            using (new TraceActivity("ReadSingleTableDetails", ClassName, "ReadSingleTableDetails", "DataSource: {0}, Table: {1}", 
                                     dataSourceId, tableNumber))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    DataSource dataSource = authorizationManager.GetDataSource(dataSourceId);
                    TableDetail tableDetail = dataSource.TableDetails.FirstOrDefault(td => td.Number == tableNumber);
                    if (tableDetail == null)
                    {
                        return null;
                    }

                    // A row whose text fails to parse is logged and deleted, so the next read sees
                    // no entry for that table instead of failing again.
                    try
                    {
                        return XElement.Parse(tableDetail.Details);
                    }
                    catch (Exception e)
                    {
                        ServiceLogger.LogException(e, ClassName, "ReadSingleTableDetails");
                        entities.TableDetails.Remove(tableDetail);
                        entities.SaveChanges();
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every stored table detail of a data source under a tables element, wraps it in a
        /// navObjects root with version 2 in the NavObjects namespace, and returns null when
        /// nothing could be parsed.
        /// </summary>
        public XElement ReadTableDetails(long dataSourceId)
        {
            using (new TraceActivity("ReadTableDetails", ClassName, "ReadTableDetails", DataSourceFormatString, dataSourceId))
            {
                const string navObjectsNamespace = "http://www.datahub.example/NavObjects";
                XNamespace xNamespace = XNamespace.Get(navObjectsNamespace);
                XElement tablesElement = new XElement(xNamespace + "tables");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    List<TableDetail> toDelete = new List<TableDetail>();
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    DataSource dataSource = authorizationManager.GetDataSource(dataSourceId);
                    foreach (TableDetail tableDetail in dataSource.TableDetails)
                    {
                        // Parse failures are collected rather than thrown, so one bad row does not
                        // hide the others; collected rows are deleted after the loop.
                        try
                        {
                            tablesElement.Add(XElement.Parse(tableDetail.Details));
                        }
                        catch (Exception e)
                        {
                            ServiceLogger.LogException(e, ClassName, "ReadTableDetails");
                            toDelete.Add(tableDetail);
                        }
                    }

                    // Removal happens after enumeration ends because the loop is iterating the
                    // data source's TableDetails collection.
                    toDelete.ForEach(d => entities.TableDetails.Remove(d));
                    entities.SaveChanges();
                } 
                XElement navObjectsElement = new XElement(xNamespace + "navObjects", new XAttribute("version", "2"), tablesElement);
                // If every row failed to parse, or there were none, tablesElement has no
                // descendants and the method returns null rather than an empty wrapper.
                return tablesElement.Descendants().Any() ? navObjectsElement : null;
            }
        }

        #endregion

        #region UserFavorites

        /// <summary>
        /// Stores the caller's favorites text for one data source, one row per user and data
        /// source, created on first use and overwritten afterwards.
        /// </summary>
        public void UpdateFavorites(long dataSourceId, string userFavorites)
        {
            using (new TraceActivity("UpdateFavorites", ClassName, "UpdateFavorites", "DataSource: {0}, UserFavorites: {1}", dataSourceId, userFavorites))
            {
                // Empty text also raises ArgumentNullException; ClearFavorites is the way to
                // remove favorites.
                if (string.IsNullOrEmpty(userFavorites)) throw new ArgumentNullException("userFavorites");

                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity currentUser = authorizationManager.CurrentUser;
                    DataSource dataSource = authorizationManager.GetDataSource(dataSourceId);
                    UserFavorite userFavoritesEntity = dataSource.UserFavorites.FirstOrDefault(uf => uf.UserId == currentUser.Id);
                    if (userFavoritesEntity == null)
                    {
                        userFavoritesEntity = new UserFavorite();
                        userFavoritesEntity.User = currentUser;
                        userFavoritesEntity.DataSource = dataSource;
                        entities.UserFavorites.Add(userFavoritesEntity);
                    }
                    userFavoritesEntity.Favorites = userFavorites;
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns the caller's favorites for the data source, or null when none are stored.
        /// </summary>
        public string ReadFavorites(long dataSourceId)
        {
            using (new TraceActivity("ReadFavorites", ClassName, "ReadFavorites", DataSourceFormatString, dataSourceId))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity currentUser = authorizationManager.CurrentUser;
                    UserFavorite userFavoritesEntity =
                        authorizationManager.GetDataSource(dataSourceId).UserFavorites.FirstOrDefault(uf => uf.UserId == currentUser.Id);
                    return userFavoritesEntity != null ? userFavoritesEntity.Favorites : null;
                }
            }
        }

        /// <summary>
        /// Deletes the caller's favorites row if present; calling it when none exist is harmless.
        /// </summary>
        public void ClearFavorites(long dataSourceId)
        {
            using (new TraceActivity("ClearFavorites", ClassName, "ClearFavorites", DataSourceFormatString, dataSourceId))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity currentUser = authorizationManager.CurrentUser;
                    UserFavorite userFavoritesEntity =
                        authorizationManager.GetDataSource(dataSourceId).UserFavorites.FirstOrDefault(
                            uf => uf.UserId == currentUser.Id);
                    if (userFavoritesEntity != null)
                    {
                        entities.UserFavorites.Remove(userFavoritesEntity);
                    }
                    entities.SaveChanges();
                }
            }
        }

        #endregion
               
        #region ReadCompanies

        /// <summary>
        /// Lists the company names and the default company of a data source by opening a live
        /// connection with decrypted settings. It returns null when the data source type does not
        /// support companies. Two connector exceptions are turned into typed faults for the client.
        /// </summary>
        public Tuple<IEnumerable<string>, string> ReadCompanies(long dataSourceId, bool callerIsJetHub = false)
        {
            using (new TraceActivity("ReadCompanies", ClassName, "ReadCompanies", "Data Source ID: {0}", dataSourceId))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    // The Internal target is used here, unlike the External reads, because the
                    // settings are decrypted and used to connect on the server.
                    DataSourceSettings dataSourceSettings =
                        authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal, dataSourceId,
                                                                   GetClientMachineName());

                    using (IJetDataSource dataSource = JetDataSourceFactory.CreateDataSource(DataSourceInfo.Create(dataSourceSettings.Decrypt()), false))
                    {
                        if (dataSource.Info.SupportsCompanies)
                        {
                            try
                            {
                                // Open is only attempted for data sources that report company
                                // support, so connection errors are raised only on that path.
                                dataSource.Open();
                                return new Tuple<IEnumerable<string>, string>(dataSource.GetCompanies(), dataSource.Info.DefaultCompany);
                            }
                            catch (NavWebServiceOffice365AuthorizationNotAuthorizedException)
                            {
                                throw new FaultException<Office365DataSourceNotAuthorizedFault>(new Office365DataSourceNotAuthorizedFault());
                            }
                            catch (BelroTiaException e)
                            {
                                // The connector exception is serialized into the fault so the
                                // client receives its details.
                                throw new FaultException<BelroTiaExceptionFault>(new BelroTiaExceptionFault(e.Serialize()));
                            }

                        }
                    }
                }

                // Reached only when the data source does not support companies; the disposing
                // using block has already closed it.
                return null;
            }
        }
        
        #endregion

        #region LoggingLevel
       
        /// <summary>
        /// Admin-only switch between verbose and normal logging. The choice is persisted in
        /// JetServicesSettings and applied to ServiceLogger at once. Setting the level that is
        /// already active returns early without saving or touching listeners.
        /// </summary>
        public void SetLoggingLevel(LoggingLevel loggingLevel)
        {
            using (new TraceActivity("SetLoggingLevel", ClassName, "SetLoggingLevel", "LoggingLevel: {0}", loggingLevel))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                    if ((loggingLevel == LoggingLevel.Verbose && JetServicesSettings.Instance.EnableVerboseLogging) ||
                        (loggingLevel == LoggingLevel.Normal && !JetServicesSettings.Instance.EnableVerboseLogging))
                    {
                        // no change in logging level, so return
                        return;
                    }
                    
                    // The setting is saved before the logger changes, so the persisted value and
                    // the active logger state match once the call returns.
                    JetServicesSettings.Instance.EnableVerboseLogging = loggingLevel == LoggingLevel.Verbose;
                    JetServicesSettings.Instance.Save();

                    ServiceLogger.VerboseLoggingEnabled = loggingLevel == LoggingLevel.Verbose;
                    // Turning verbose on adds a listener and turning it off removes it. The early
                    // return above ensures each is only called on an actual change, so repeated
                    // calls do not add listeners twice.
                    if (loggingLevel == LoggingLevel.Verbose)
                    {
                        ServiceLogger.AddListener();
                    }
                    else
                    {
                        ServiceLogger.RemoveListener();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the settings before reading so the answer reflects the saved value, not a cached
        /// one. Admin rights are still checked before the value is returned.
        /// </summary>
        public LoggingLevel GetLoggingLevel()
        {
            using (new TraceActivity("GetLoggingLevel", ClassName, "GetLoggingLevel"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    JetServicesSettings.Instance.Reload();
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                    return JetServicesSettings.Instance.EnableVerboseLogging ? LoggingLevel.Verbose : LoggingLevel.Normal;
                }
            }
        }

        #endregion

        

        #region ReadDataSources

        /// <summary>
        /// Returns the data sources visible to the caller and removes the caller's user and machine
        /// setting rows that belong to data sources they can no longer see. It faults when the
        /// caller has none and cannot create any, and makes sure exactly one result is flagged
        /// default when none is.
        /// </summary>
        public DataSourceSettings[] ReadDataSources()
        {
            using (new TraceActivity("ReadDataSources", ClassName, "ReadDataSources"))
            {
                DataSourceSettings[] dsSettings;
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity currentUser = authorizationManager.CurrentUser;
                    string machineName = GetClientMachineName();
                    dsSettings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.External, machineName);
                    IEnumerable<long?> dataSourceIds = dsSettings.Select(d => d.Id);
                    // Every data source Id missing from the caller's visible list counts as
                    // inaccessible, and its per-user and per-machine settings for this caller are
                    // deleted below.
                    List<long> nonAccessibleDataSourceIds = entities.DataSources.Where(d => !dataSourceIds.Contains(d.Id)).Select(d => d.Id).ToList();
                    List<UserSetting> userSettings =
                        entities.UserSettings.Where(
                            u => u.UserId == currentUser.Id && nonAccessibleDataSourceIds.Contains(u.Setting.DataSource.Id)).ToList();
                    List<MachineSetting> machineSettings =
                        entities.MachineSettings.Where(
                            m => m.UserId == currentUser.Id && nonAccessibleDataSourceIds.Contains(m.Setting.DataSource.Id)).ToList();
                    entities.UserSettings.RemoveRange(userSettings);
                    entities.MachineSettings.RemoveRange(machineSettings);
                    entities.SaveChanges();
                    // An empty list is acceptable only if the caller can create data sources;
                    // otherwise the UserHasNoDataSourcesFault tells the client there is nothing to
                    // show.
                    if (dsSettings.Length == 0 && !authorizationManager.CanCreateDataSources())
                    {
                        throw new FaultException<UserHasNoDataSourcesFault>(new UserHasNoDataSourcesFault());
                    }
                }
                // When no entry is flagged default, the first becomes default. For example, for
                // three results with IsDefault false, false, false, the result is true, false,
                // false. This flag is set on the returned objects only and is not saved.
                if (dsSettings.Length > 0 && dsSettings.FirstOrDefault(ds => ds.IsDefault) == null)
                {
                    dsSettings[0].IsDefault = true;
                }
                return dsSettings.ToArray();
            }
        }

        /// <summary>
        /// Admin listing of every data source with the identities linked to it. Shared data sources
        /// list all users and groups. Personal ones list their first user, and their settings are
        /// resolved for that user and the caller's machine. A personal data source with no user
        /// gets the plain model and an empty identity list.
        /// </summary>
        public DataSourceUserDictionary ReadDataSourcesAsAdmin()
        {
            using (new TraceActivity("ReadDataSourcesAsAdmin", ClassName, "ReadDataSourcesAsAdmin"))
            {
                DataSourceUserDictionary dataSourceUsers = new DataSourceUserDictionary();
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                    string machineName = GetClientMachineName();

                    foreach (DataSource dataSource in entities.DataSources)
                    {
                        // create a collection for user ids
                        IdentityCollection users = new IdentityCollection();

                        // convert dataSource to DataSourceSettings 
                        DataSourceSettings settings;
                        if (dataSource.IsShared)
                        {
                            settings = dataSource.ToModel();
                            users.AddRange(dataSource.Users.Select(u => u.ToIdentity()));
                            users.AddRange(dataSource.Groups.Select(group => group.ToModel()));
                        }
                        else
                        {
                            UserEntity user = dataSource.Users.FirstOrDefault();
                            if (user != null)
                            {
                                settings = dataSource.ToModel(user, machineName);
                                users.Add(user.ToIdentity());
                            }
                            else
                            {
                                settings = dataSource.ToModel();    // this is a hack to avoid a null reference exception
                            }
                        }

                        // add settings to dictionary
                        dataSourceUsers.Add(settings, users);
                    }
                }
                return dataSourceUsers;
            }
        }

        /// <summary>
        /// Single-item form of ReadDataSourcesAsAdmin, returning a one-entry dictionary. It throws
        /// DataSourceNotFoundFault for an unknown Id instead of returning an empty result.
        /// </summary>
        public DataSourceUserDictionary ReadDataSourceAsAdmin(long dataSourceId)
        {
            using (new TraceActivity("ReadDataSourceAsAdmin", ClassName, "ReadDataSourceAsAdmin"))
            {
                DataSourceUserDictionary dataSourceUsers = new DataSourceUserDictionary();
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);
                    string machineName = GetClientMachineName();

                    DataSource dataSource = entities.DataSources.FirstOrDefault(ds => ds.Id == dataSourceId);
                    if (dataSource == null)
                    {
                        throw new FaultException<DataSourceNotFoundFault>(new DataSourceNotFoundFault(dataSourceId));
                    }

                    // create a collection for user ids
                    IdentityCollection users = new IdentityCollection();

                    // convert dataSource to DataSourceSettings 
                    DataSourceSettings settings;
                    if (dataSource.IsShared)
                    {
                        settings = dataSource.ToModel();
                        users.AddRange(dataSource.Users.Select(u => u.ToIdentity()));
                        users.AddRange(dataSource.Groups.Select(group => group.ToModel()));
                    }
                    else
                    {
                        UserEntity user = dataSource.Users.FirstOrDefault();
                        if (user != null)
                        {
                            settings = dataSource.ToModel(user, machineName);
                            users.Add(user.ToIdentity());
                        }
                        else
                        {
                            settings = dataSource.ToModel();    // this is a hack to avoid a null reference exception
                        }
                    }

                    // add settings to dictionary
                    dataSourceUsers.Add(settings, users);
                }
                return dataSourceUsers;
            }
        }
       
        #endregion

        #region Databases

        /// <summary>
        /// Admin-only listing of the databases reachable on the server described by the given
        /// settings. The settings are decrypted, turned into a typed info object, and dispatched by
        /// data source type to a loader. Unsupported types throw InvalidOperationException.
        /// </summary>
        public string[] ReadDatabases(DataSourceSettings dataSourceSettings, bool loadAppDatabases = false)
        {
            TraceActivity log = new TraceActivity("ReadDatabases", ClassName, "ReadDatabases", 
                                                  "DataSourceId Id: {0}", dataSourceSettings.Id.ToString());
            try
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    authorizationManager.AuthorizeAdmin();

                    // The settings arrive encrypted, and the loaders need plain credentials to
                    // connect.
                    dataSourceSettings = dataSourceSettings.Decrypt();
                    var dataSourceInfo = DataSourceInfo.Create(dataSourceSettings);
                    switch (dataSourceInfo.Type)
                    {
                        case DataSourceType.NavisionSql:
                        case DataSourceType.NavisionSqlMultitenant:
                        case DataSourceType.BusinessCentralSql:
                        case DataSourceType.BusinessCentralSqlMultitenant:
                            // loadAppDatabases only matters for the SQL-based types here; it makes
                            // the loader use the multitenant app connection values.
                            return LoadNavSqlDatabases((NavSqlDataSourceInfo) dataSourceInfo, authorizationManager.CurrentUser, loadAppDatabases);

                        case DataSourceType.GreatPlains:
                            return LoadDynamicsDatabases((GpDataSourceInfo) dataSourceInfo, authorizationManager.CurrentUser);

                        case DataSourceType.Warehouse:
                            return LoadWarehouseDatabases((WarehouseDataSourceInfo) dataSourceInfo, authorizationManager.CurrentUser);

                        case DataSourceType.Cube:
                            return LoadCubeDatabases((CubeDataSourceInfo) dataSourceInfo, authorizationManager.CurrentUser);
                    }

                    // Reached only for types not handled above, since every handled case returns.
                    throw new InvalidOperationException(String.Format("DataSourceType {0} not supported", dataSourceInfo.Type));
                }
            }
            finally
            {
                if (log != null) log.Dispose();
            }
        }

        #endregion

        #region User Credentials and Groups

        /// <summary>
        /// Validates the given credentials against Active Directory and, only if that succeeds,
        /// stores domain, user name and encrypted password on the caller's user record.
        /// LoadDatabasesForCurrentUser and ValidateMyADCredentials later depend on these stored
        /// values.
        /// </summary>
        public void UpdateUserPassword(UserCredentials credentials)
        {
            using (new TraceActivity("UpdateUserPassword", ClassName, "UpdateUserPassword"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);

                    // attempt to validate against active directory
                    authorizationManager.ValidateAdCredentials(credentials.Username, credentials.Domain, credentials.Password);
                    UserEntity user = authorizationManager.CurrentUser;

                    // include domain and username in the DB for future reference
                    user.Domain = credentials.Domain;
                    user.Name = credentials.Username;

                    // if the user doesn't have a salt, generate one for the DB
                    if (String.IsNullOrEmpty(user.Salt))
                    {
                        user.Salt = Guid.NewGuid().ToString();
                    }

                    // save the encrypted password, since it has been confirmed as correct
                    user.Secret = UserCredentialUtility.EncryptPassword(credentials.Password, user.Salt);

                    entities.SaveChanges();
                }
            }

        }

        #endregion

        #region Active Directory Credentials
        /// <summary>
        /// Re-validates the caller's stored Windows credentials against Active Directory. It
        /// returns false when domain, name or secret is missing, or when validation throws for any
        /// reason.
        /// </summary>
        public bool ValidateMyADCredentials()
        {
            using (new TraceActivity("ValidateMyADCredentials", ClassName, "ValidateMyADCredentials"))
            {
                using (JetServiceEntities entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager manager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    UserEntity user = manager.CurrentUser;
                    if (String.IsNullOrEmpty(user.Domain) || String.IsNullOrEmpty(user.Name) || String.IsNullOrEmpty(user.Secret))
                    {
                        return false;
                    }

                    try
                    {
                        manager.ValidateAdCredentials(user.Name, user.Domain, UserCredentialUtility.DecryptPassword(user.Secret, user.Salt));
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }
        #endregion
       
        #region Private Methods

        /// <summary>
        /// Lists SQL databases for the NAV and Business Central types. readAppDatabases picks the
        /// multitenant app set of server, account, password, domain and authentication type;
        /// otherwise the regular set is used. An unrecognised authentication type, or other-user
        /// mode with a blank account, yields an empty array.
        /// </summary>
        private string[] LoadNavSqlDatabases(NavSqlDataSourceInfo dataSourceInfo, UserEntity currentUser, bool readAppDatabases)
        {
            string[] databases = new string[0];

            string untid = readAppDatabases ? dataSourceInfo.MultitenantAppUserId.Value : dataSourceInfo.UserId.Value;
            string password = readAppDatabases ? dataSourceInfo.MultitenantAppPassword.Value : dataSourceInfo.Password.Value;
            string server = readAppDatabases ? dataSourceInfo.MultitenantAppServer.Value : dataSourceInfo.Server.Value;
            string domain = readAppDatabases ? dataSourceInfo.MultitenantAppDomain.Value : dataSourceInfo.Domain.Value;
            NavSqlAuthenticationType authenticationType = readAppDatabases
                ? dataSourceInfo.MultitenantAppAuthenticationType.Value
                : dataSourceInfo.AuthenticationType.Value;
            string requestedUsername = string.Empty;

            switch (authenticationType)
            {
                // SQL authentication passes the account and password straight to the database
                // utility, without impersonation.
                case NavSqlAuthenticationType.SqlServer:
                    databases = GartaDex.DatabaseUtility.GetSqlDatabases(server, false, untid, password);
                    break;

                case NavSqlAuthenticationType.WindowsCurrentUser:
                    databases = LoadDatabasesForCurrentUser(currentUser, server, dataSourceInfo.Type);
                    break;

                // Other-user Windows mode runs the query while impersonating the configured
                // account. GetUserDomain takes the account and configured domain and fills
                // requestedUsername by reference before the impersonator is created.
                case NavSqlAuthenticationType.WindowsOtherUser:
                    if (!string.IsNullOrWhiteSpace(untid))
                    {
                        WindowsUserImpersonator.GetUserDomain(ref untid, ref requestedUsername, domain);
                        using (var impersonator = new WindowsUserImpersonator(requestedUsername, untid, password))
                        {
                            using (impersonator.Impersonate())
                            {
                                databases = GartaDex.DatabaseUtility.GetSqlDatabases(server);
                            }
                        }
                    }
                    break;

                default:
                    // noop
                    break;
            }

            return databases;
        }

        /// <summary>
        /// Lists databases for the GP type: the caller's stored Windows account is impersonated
        /// under Windows authentication, otherwise SQL credentials from the settings are passed
        /// through.
        /// </summary>
        private string[] LoadDynamicsDatabases(GpDataSourceInfo dataSourceInfo, UserEntity currentUser)
        {
            string[] databases = new string[0];

           if (dataSourceInfo.WindowsAuthentication)
            {
                databases = LoadDatabasesForCurrentUser(currentUser, dataSourceInfo.Server, dataSourceInfo.Type);
            }
            else
            {
                databases = GartaDex.DatabaseUtility.GetSqlDatabases(dataSourceInfo.Server, false, dataSourceInfo.UserId, dataSourceInfo.Password);
            }

            return databases;
        }

        /// <summary>
        /// Same choice as the GP loader, applied to warehouse settings.
        /// </summary>
        private string[] LoadWarehouseDatabases(WarehouseDataSourceInfo dataSourceInfo, UserEntity currentUser)
        {
            string[] databases = new string[0];

            if (dataSourceInfo.WindowsAuthentication)
            {
                databases = LoadDatabasesForCurrentUser(currentUser, dataSourceInfo.Server, dataSourceInfo.Type);
            }
            else
            {
                databases = GartaDex.DatabaseUtility.GetSqlDatabases(dataSourceInfo.Server, false, dataSourceInfo.UserId, dataSourceInfo.Password);
            }

            return databases;
        }

        /// <summary>
        /// Lists cube databases: the caller's stored Windows account is impersonated for the
        /// current-user mode, and any other mode passes domain, account and password to the cube
        /// utility directly.
        /// </summary>
        private string[] LoadCubeDatabases(CubeDataSourceInfo dataSourceInfo, UserEntity currentUser)
        {
            string[] databases = new string[0];

            if (dataSourceInfo.AuthenticationType.Value == CubeAuthenticationType.WindowsCurrentUser)
            {
                databases = LoadDatabasesForCurrentUser(currentUser, dataSourceInfo.Server, dataSourceInfo.Type);
            }
            else
            {
                databases = GartaDex.DatabaseUtility.GetCubeDatabases(dataSourceInfo.Server, false, dataSourceInfo.Domain, 
                                                                        dataSourceInfo.UserId, dataSourceInfo.Password);
            }
            return databases;
        }

        /// <summary>
        /// Runs the database listing as the caller's Windows account, using the credentials stored
        /// by UpdateUserPassword. The password is decrypted with the stored salt, and the query
        /// runs inside an impersonation scope that ends before the impersonator is disposed.
        /// </summary>
        private string[] LoadDatabasesForCurrentUser(UserEntity currentUser, string server, DataSourceType dataSourceType)
        {
            string[] databases = new string[0];
            // Without both a secret and a salt there is no stored password to decrypt, so the
            // caller gets UserCredentialsNotFoundFault and should store credentials first.
            if (String.IsNullOrEmpty(currentUser.Secret) || String.IsNullOrEmpty(currentUser.Salt))
            {
                throw new FaultException<UserCredentialsNotFoundFault>(new UserCredentialsNotFoundFault());
            }

            string password = UserCredentialUtility.DecryptPassword(currentUser.Secret, currentUser.Salt);

            using (WindowsUserImpersonator impersonator =
                new WindowsUserImpersonator(currentUser.Domain, currentUser.Name, password))
            {
                // Cube types query the cube service and all other types query SQL Server; both run
                // under the same impersonated account.
                if (dataSourceType == DataSourceType.Cube)
                {
                    using (impersonator.Impersonate())
                    {
                        databases = GartaDex.DatabaseUtility.GetCubeDatabases(server, true);
                    }
                }
                else
                {
                    using (impersonator.Impersonate())
                    {
                        databases = GartaDex.DatabaseUtility.GetSqlDatabases(server);
                    }
                }

                return databases;
            }
        }

        /// <summary>
        /// Linear search by numeric Id over the given users. It throws UserNotFoundFault rather
        /// than returning null, so callers never handle a missing user themselves.
        /// </summary>
        private UserEntity FindUserById(long id, IEnumerable<UserEntity> users)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FindUser");
            ServiceLogger.AddLogEntry(String.Format(UserFormatString, id), ClassName, "FindUser");
            UserEntity user = users.FirstOrDefault(i => i.Id == id);
            if (user == null)
            {
                throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(id));
            }
            return user;
        }

        /// <summary>
        /// Group counterpart of FindUserById, throwing GroupNotFoundFault when no group has the Id.
        /// </summary>
        private GroupEntity FindGroupById(long id, IEnumerable<GroupEntity> groups)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FindGroup", GroupFormatString, id);
            GroupEntity group = groups.FirstOrDefault(g => g.Id == id);
            if (group == null)
            {
                throw new FaultException<GroupNotFoundFault>(new GroupNotFoundFault(id));
            }
            return group;
        }

        /// <summary>
        /// Lookup by UUID, used when the client identifies users by UUID; it faults the same way as
        /// the Id lookup.
        /// </summary>
        private UserEntity FindUserByUuid(Guid uuid, IEnumerable<UserEntity> users)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FindUser");
            ServiceLogger.AddLogEntry(String.Format(UserFormatString, uuid), ClassName, "FindUser");
            UserEntity user = users.FirstOrDefault(i => i.Uuid == uuid);
            if (user == null)
            {
                throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(uuid));
            }
            return user;
        }

        /// <summary>
        /// Group lookup by UUID with the same not-found fault behaviour.
        /// </summary>
        private GroupEntity FindGroupByUuid(Guid uuid, IEnumerable<GroupEntity> groups)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FindGroup", GroupFormatString, uuid);
            GroupEntity group = groups.FirstOrDefault(g => g.Uuid == uuid);
            if (group == null)
            {
                throw new FaultException<GroupNotFoundFault>(new GroupNotFoundFault(uuid));
            }
            return group;
        }

        /// <summary>
        /// Reports whether the caller has no data source whose name is equivalent to
        /// dataSourceName. On a conflict it returns false and outputs a fault naming the data
        /// source and the caller's identity for the caller to throw. On success fault is null.
        /// </summary>
        private bool TryConfirmDataSourceIsUniqueToUser(AuthorizationManager authorizationManager, string dataSourceName, JetServiceEntities entities, 
                                                        out FaultException<DataSourceNameConflictFault> fault)
        {
            UserEntity user = authorizationManager.CurrentUser;
            ServiceLogger.LogEnterMethod(ClassName, "TryConfirmDataSourceIsUniqueToUser", "User: {0}\\{1}, DataSource: {2}", user.Domain, user.Name, dataSourceName);
            fault = null;

            if (authorizationManager.AnyDataSources(ds => ds.Name.IsEquivalentTo(dataSourceName)))
            {
                fault = new FaultException<DataSourceNameConflictFault>(
                    new DataSourceNameConflictFault(dataSourceName, authorizationManager.ToIdentity().ToString()));
            }

            return fault == null;
        }                     

        /// <summary>
        /// Only marks the given settings for removal in the context; the caller's SaveChanges
        /// persists it.
        /// </summary>
        private void DeleteSettings(JetServiceEntities entities, IEnumerable<Setting> settings)
        {
            ServiceLogger.LogEnterMethod(ClassName, "DeleteSettings");
            foreach (Setting setting in settings)
            {
                entities.Settings.Remove(setting);
            }
        }
        
        /// <summary>
        /// Applies admin settings to one data source and saves. Shared settings update in place.
        /// Personal settings applied to a data source that is currently shared first remove every
        /// user and machine setting row under its settings, then drop all user and group links,
        /// before the update runs. Settings that the update reports as no longer needed are
        /// deleted.
        /// </summary>
        private void UpdateDataSource(JetServiceEntities entities, DataSource dataSource, DataSourceSettings settings, string machine)
        {
            ServiceLogger.AddLogEntry(ClassName, "UpdateDataSource", "Shared data source: {0}", settings.IsShared);
            IEnumerable<Setting> deleted;
            if (settings.IsShared)
            {
                deleted = dataSource.Update(settings);
            }
            else
            {
                if (dataSource.IsShared)
                {
                    // remove all UserSettings and MachineSettings before removing the users
                    foreach (Setting setting in entities.Settings.Where(s => s.DataSourceId == dataSource.Id))
                    {
                        entities.UserSettings.RemoveRange(entities.UserSettings.Where(us => us.SettingId == setting.Id));
                        entities.MachineSettings.RemoveRange(entities.MachineSettings.Where(us => us.SettingId == setting.Id));
                    }

                    dataSource.Users.Clear();
                    dataSource.Groups.Clear();
                }
                // updateAll is true here, unlike the non-admin path, and the settings are applied
                // for whichever user remains linked.
                deleted = dataSource.Update(settings, dataSource.Users.FirstOrDefault(), machine, updateAll: true);
            }
            DeleteSettings(entities, deleted);
            entities.SaveChanges();
        }
        
        /// <summary>
        /// Resolves each UUID to a user and returns the list in the same order. A null UUID list
        /// gives an empty list, while any unknown UUID throws UserNotFoundFault.
        /// </summary>
        private IEnumerable<UserEntity> FindUserEntities(IEnumerable<UserEntity> allUsers, IEnumerable<Guid> dataSourceUserIds)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FindDataSourceUsers");
            List<UserEntity> dataSourceUsers = new List<UserEntity>();
            if (dataSourceUserIds != null)
            {
                foreach (Guid guid in dataSourceUserIds)
                {
                    dataSourceUsers.Add(FindUserByUuid(guid, allUsers));
                }
            }
            return dataSourceUsers;
        }

        /// <summary>
        /// Group counterpart of FindUserEntities: null gives an empty list, and an unknown UUID
        /// throws GroupNotFoundFault.
        /// </summary>
        private IEnumerable<GroupEntity> FindGroupEntities(IEnumerable<GroupEntity> allGroups, IEnumerable<Guid> dataSourceGroupIds)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FindDataSourceGroups");
            List<GroupEntity> dataSourceGroups = new List<GroupEntity>();
            if (dataSourceGroupIds != null)
            {
                foreach (Guid guid in dataSourceGroupIds)
                {
                    dataSourceGroups.Add(FindGroupByUuid(guid, allGroups));
                }
            }
            return dataSourceGroups;
        }

        /// <summary>
        /// Resolves an Identity to its UserEntity or GroupEntity by Id. A null Id is looked up as
        /// 0, and any type other than User is treated as a group. The result is typed object, so
        /// callers test the type with as.
        /// </summary>
        private object FindIdentityEntity(JetServiceEntities entities, Identity identity)
        {
            ServiceLogger.LogEnterMethod(ClassName, "FindUserGroup");
            long id = identity.Id.GetValueOrDefault();
            if (identity.Type == IdentityType.User)
            {
                UserEntity user = FindUserById(id, entities.UserEntities);
                ServiceLogger.AddLogEntry(ClassName, "FindUserGroup", String.Format(UserFormatString, user.Name));
                return user;
            }
            else
            {
                GroupEntity group = FindGroupById(id, entities.GroupEntities);
                ServiceLogger.AddLogEntry(ClassName, "FindUserGroup", String.Format(GroupFormatString, group.Name));
                return group;
            }
        }

        /// <summary>
        /// Allows the caller if their own identity has the administrator web permission, or if they
        /// belong to a built-in group or to any group holding that permission. Otherwise it throws
        /// InadequatePrivilegesFault.
        /// </summary>
        private void AuthorizeCurrentUserCanReadIdentities(AuthorizationManager authorizationManager, JetServiceEntities entities)
        {
            List<GroupEntity> adminGroups = entities.GroupEntities.Where(
                                                g => (g.Type == (int)GroupType.Built_in) || 
                                                g.GroupWebPermissions.Any(
                                                    gwp => gwp.PermissionType == (int)PermissionType.AdministratorPrivilege)).ToList();

            if (!authorizationManager.ToIdentity().HasWebPermission(PermissionType.AdministratorPrivilege) && !adminGroups.Any(g => authorizationManager.IsInGroup(g)))
            {
                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
            }            
        }

        /// <summary>
        /// Shared by both admin delete methods: it checks admin rights, finds the data source by
        /// key and marks it removed without saving. An unknown id throws DataSourceNotFoundFault.
        /// </summary>
        private void DeleteDataSourceAsAdmin(JetServiceEntities entities, long id)
        {
            AuthorizationManager.AuthorizeAdmin(GetClaimsPrincipal(), entities);

            DataSource dataSource = entities.DataSources.Find(id);
            if (dataSource == null)
            {
                throw new FaultException<DataSourceNotFoundFault>(new DataSourceNotFoundFault(id));
            }
            entities.DataSources.Remove(dataSource);
        }
        
        #endregion

    }
}
