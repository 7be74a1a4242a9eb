/*
 * Holds a single settable Onboarded flag and has no other logic.
 */
namespace SelviZa.Stelvio.Core.Configuration
{
    public class EnvironmentOptions
    {
        public bool Onboarded { get; set; }

    }
}
