using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Telrirex.Services.Shared.Attributes;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Services.Shared
{
    [ServiceTierContractBehavior(typeof(IDashboardService))]
    [ServiceContract(Namespace = "http://vendor.example/ServiceTier/Services/2018/9", Name = "IDashboardService")]
    [ServiceKnownType(typeof(object[]))]
    [ServiceKnownType(typeof(object[][]))]
    [ServiceKnownType(typeof(ValuePair))]
    internal interface IDashboardService
    {
        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "RefreshDataVisuals")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(InvalidDataSourceTypeFault))]
        [FaultContract(typeof(CubeNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(CalculatedMeasureNotSupportedFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        IEnumerable<DataVisualResult> RefreshDataVisuals(
            string triggeringVisualId, RefreshType refreshType, IEnumerable<DataVisualBase> allDataVisuals, long dataSourceId, string cubeName);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "ReadDashboards")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        DashboardInfo[] ReadDashboards(bool sharedOnly = false);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "GetVisuals")]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(DashboardNotFoundFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        VisualBase[] GetVisuals(long dashboardId);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "OpenDashboard")]
        [FaultContract(typeof(DashboardNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(IncompatibleDashboardFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Dashboard OpenDashboard(long dashboardId);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "CloseDashboard")]
        [FaultContract(typeof(DashboardNotFoundFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void CloseDashboard(long dashboardId);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "SaveDashboard")]
        [FaultContract(typeof(DashboardNotFoundFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(CorruptedDashboardFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Dashboard SaveDashboard(Dashboard dashboard);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "UpdateDashboardSharing")]
        [FaultContract(typeof(DashboardNotFoundFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void UpdateDashboardSharing(long dashboardId, bool isShared, IEnumerable<long> users, IEnumerable<long> groups);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "GetCubes")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        LookupValue[] GetCubes(long dataSourceId);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "GetCubeMembers")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(CubeNotFoundFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        CubeMember[] GetCubeMembers(long dataSourceId, string cube);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "DeleteDashboard")]
        [FaultContract(typeof(DashboardNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        void DeleteDashboard(long id);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "GetLevelValues")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(CubeMemberNotFoundFault))]
        [FaultContract(typeof(CubeNotFoundFault))]
        [FaultContract(typeof(DataSourceNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        KeyValuePair<string, string>[] GetLevelValues(long dataSourceId, string cube, string level, string memberKey);

        /// <summary>
        /// Methods implementing this endpoint must throw these fault exceptions when an error occurs.
        /// </summary>
        /// <remarks>Unfortunately it appears you cannot inherit faults from elsewhere.</remarks>
        [OperationContract(Name = "GetDateUserHierarchyCubeLevelValues")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(CubeMemberNotFoundFault))]
        [FaultContract(typeof(CubeNotFoundFault))]
        [FaultContract(typeof(InadequatePrivilegesFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        Dictionary<string, List<LookupValue>> GetDateUserHierarchyCubeLevelValues(long dataSourceId, string cube, string hierarchy, string level);

        /// <summary>
        /// SearchDashboards has no summary, unlike its siblings, but the same rule applies: only
        /// the faults listed below can reach a client as typed faults.
        /// </summary>
        [OperationContract(Name = "SearchDashboards")]
        [FaultContract(typeof(UserCredentialsNotFoundFault))]
        [FaultContract(typeof(InvalidCredentialsFault))]
        [FaultContract(typeof(UnauthorizedUserFault))]
        [FaultContract(typeof(TelrirexUnexpectedFault))]
        [FaultContract(typeof(IncompatibleClientForServiceFault))]
        [FaultContract(typeof(ExpiredLoginFault))]
        DashboardInfo[] SearchDashboards(string search);
    }
}
