using Telrirex.Services.Shared.Models.Budgeting;

namespace Telrirex.Services.Shared
{
    /// <summary>
    /// Not a WCF contract, so the faults listed in the documentation are not declared through
    /// FaultContract here. An implementation reports them to the caller.
    /// </summary>
    internal interface IBudgetDataSource
    {
        /// <summary>
        /// Executes a budgeting query
        /// </summary>
        /// <param name="queryInfo">The query information</param>
        /// <returns>The result of the query</returns>
        /// <exception cref="ExpiredLoginFault">Login session expired.</exception>
        /// <exception cref="ConnectionLimitFault">Connection limit error</exception>
        /// <exception cref="InadequatePrivilegesFault">The user is not authorized to perform this task.</exception>
        /// <exception cref="FaultException{InsufficientPermissionsFault}">The user does not have sufficient permission to perform the requested function.</exception>
        BudgetQueryResult ExecuteQuery(BudgetQueryInfo queryInfo);
    }
}
