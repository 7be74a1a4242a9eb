/*
 * Lists product editions; Unknown is 5, in the middle, so a larger value does not mean a later or
 * higher edition.
 */
namespace GartaDex
{
    public enum EditionType
    {
        Professional,
        Express,
        SimulatedExpress,
        TelrirexFinancials,
        SimulatedFinancials,
        Unknown,
        CloudFinancials,
        Basics,
        Server,
        Core,
        Standalone,
        Professional2023,
        // Named by the Excel add-in (Telrirex) ribbon.
        Starter
    }
}
