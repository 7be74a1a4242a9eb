/*
 * Carries a single license name string for a platform user.
 */
namespace GartaDex
{
    public class PlatformLicense
    {
        public string License { get; set; }
    }
}
