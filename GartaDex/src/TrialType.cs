/*
 * Trial states in order; PreTrial is zero, hence the default value.
 */
namespace GartaDex
{
    public enum TrialType
    {
        PreTrial,
        ActiveTrial,
        ExpiredTrial,
        Unknown
    }
}
