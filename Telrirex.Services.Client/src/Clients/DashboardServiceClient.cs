/*
 * Client-side proxy for the dashboard service. Each method passes a lambda that calls the Channel
 * operation of the same name to the base class's Invoke and returns its result where the operation
 * has one. Argument checks appear in only two methods, SaveDashboard and GetCubeMembers, which
 * throw on null before any call is made. The class declares no fields, so nothing is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Client.Clients
{
    /// <summary>
    /// Implements IDashboardService on top of ServiceClientBase, which supplies Channel and Invoke.
    /// </summary>
    internal class DashboardServiceClient : ServiceClientBase<IDashboardService>, IDashboardService
    {
        #region Constructors

        /// <summary>
        /// Passes all three arguments to ServiceClientBase unchanged.
        /// </summary>
        public DashboardServiceClient(IMessageHeaderProvider[] headerProviders, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(headerProviders, binding, remoteAddress) { }

        #endregion

        #region IDashboardService Members

        public IEnumerable<DataVisualResult> RefreshDataVisuals(string triggeringVisualId, RefreshType refreshType,
            IEnumerable<DataVisualBase> allDataVisuals, long dataSourceId, string cubeName)
        {
            // All five arguments, including the visual collection and cube name, are forwarded
            // without checks.
            return Invoke(() => Channel.RefreshDataVisuals(triggeringVisualId, refreshType, allDataVisuals, dataSourceId, cubeName));
        }

        public DashboardInfo[] ReadDashboards(bool sharedOnly = false)
        {
            // sharedOnly defaults to false when omitted.
            return Invoke(() => Channel.ReadDashboards(sharedOnly));
        }

        public VisualBase[] GetVisuals(long dashboardId)
        {
            return Invoke(() => Channel.GetVisuals(dashboardId));
        }

        public Dashboard OpenDashboard(long dashboardId)
        {
            return Invoke(() => Channel.OpenDashboard(dashboardId));
        }

        public void CloseDashboard(long dashboardId)
        {
            // No check is made, so any dashboardId is passed to the service.
            Invoke(() =>
            {
                Channel.CloseDashboard(dashboardId);
            });
        }

        public Dashboard SaveDashboard(Dashboard dashboard)
        {
            // Null is rejected before the call; the dashboard the service returns is handed back
            // to the caller.
            if (dashboard == null) { throw new ArgumentNullException("dashboard"); }
            return Invoke(() => Channel.SaveDashboard(dashboard));
        }

        public void UpdateDashboardSharing(long dashboardId, bool isShared, IEnumerable<long> users, IEnumerable<long> groups)
        {
            Invoke(() =>
            {
                // users and groups are forwarded as they are, with no null checks.
                Channel.UpdateDashboardSharing(dashboardId, isShared, users, groups);
            });
        }

        public LookupValue[] GetCubes(long dataSourceId)
        {
            return Invoke(() => Channel.GetCubes(dataSourceId));
        }

        public CubeMember[] GetCubeMembers(long dataSourceId, string cube)
        {
            // Only the cube name is checked; dataSourceId is not validated.
            if (cube == null) { throw new ArgumentNullException("cube"); }
            return Invoke(() => Channel.GetCubeMembers(dataSourceId, cube));
        }

        public void DeleteDashboard(long id)
        {
            Invoke(() =>
            {
                Channel.DeleteDashboard(id);
            });
        }

        public KeyValuePair<string, string>[] GetLevelValues(long dataSourceId, string cube, string level, string memberKey = "")
        {
            // None of the string arguments is checked; memberKey is optional.
            return Invoke(() => Channel.GetLevelValues(dataSourceId, cube, level, memberKey));
        }

        public Dictionary<string, List<LookupValue>> GetDateUserHierarchyCubeLevelValues(long dataSourceId, string cube, string hierarchy, string level)
        {
            return Invoke(() => Channel.GetDateUserHierarchyCubeLevelValues(dataSourceId, cube, hierarchy, level));
        }

        public DashboardInfo[] SearchDashboards(string search)
        {
            // search is not checked, so null is forwarded.
            return Invoke(() => Channel.SearchDashboards(search));
        }

        #endregion
    }
}
