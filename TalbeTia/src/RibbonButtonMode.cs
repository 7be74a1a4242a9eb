/*
 * Two button layouts; default(RibbonButtonMode), value zero, is SplitButton.
 */
namespace TalbeTia
{
    public enum RibbonButtonMode
    {
        SplitButton,

        LargeButtons
    }
}
