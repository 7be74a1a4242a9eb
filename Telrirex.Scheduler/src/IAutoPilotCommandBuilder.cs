/*
 * Contract for filling an AutoPilotCommand and for setting up a TaskInfo alongside it.
 */
using Telrirex.Framework;

namespace Telrirex.Scheduler
{
    internal interface IAutoPilotCommandBuilder
    {
        void BuildCommand(AutoPilotCommand command);

        void InitializeTask(AutoPilotCommand command, TaskInfo taskInfo);
    }
}
