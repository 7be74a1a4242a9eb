/*
 * Declares a data target that creates command scripts, incremental and reload stagers, and task
 * execution logs. It decides whether a DbException is transient and cleans up staging tables. The
 * index commands it reads for a table name have the same list type that ApplyIndexesOnTargetAsync
 * accepts.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Core.Connectors.Target
{
    public interface ITarget
    {
        ITargetCommandScript CreateCommandScript();

        IIncrementalTargetStager CreateIncrementalStager();

        ITargetStager CreateReloadStager();

        ITaskExecutionLog CreateTaskExecutionLog();

        /// <summary>
        /// Used by framework to determine if the given error should be retried
        /// </summary>
        bool IsTransient(DbException dbException);

        Task CleanUpStagingTablesAsync(CancellationToken cancellationToken);

        Task<IList<string>> GetTargetTableIndexCommandsAsync(string tableName, CancellationToken cancellationToken);

        Task ApplyIndexesOnTargetAsync(IList<string> indexCommands, CancellationToken cancellationToken);
    }
}
