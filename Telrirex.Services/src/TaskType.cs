/*
 * Names two task kinds, Run and Conversion, whose default underlying values are 0 and 1.
 */
using Quartz;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;
using TimeZoneConverter;

namespace Telrirex.Services
{
    public enum TaskType
    {
        Run,
        Conversion
    }
}
