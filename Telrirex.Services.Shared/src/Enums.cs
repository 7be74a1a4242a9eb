/*
 * Internal enums for visual refresh scope and web fault causes, numbered from zero in declared
 * order.
 */
namespace Telrirex.Services.Shared
{
    internal enum RefreshType
    {
        AllVisuals,
        VisualAndAssociations,
        Associations
    }

    internal enum WebFaultErrorCode
    {
        IncompatibleClientForService,
        NoImpersonationContextAvailable,
        AuthenticationFailed,
        TestConnectionFailed
    }
}
