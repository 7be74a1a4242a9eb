/*
 * Names the run kinds; with no explicit values they number 0 for Report through 4 for
 * RunInBackground.
 */
namespace Telrirex.Telemetry.Models
{
    public enum RunType
    {
        Report,
        Refresh,
        Nimbus,
        Nimbus2v0,
        RunInBackground
    }

}
