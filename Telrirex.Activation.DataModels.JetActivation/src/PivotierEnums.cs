/*
 * Enums for the user's sign-in kind and the connector kind. ConnectorType numbers from 1, with NAV
 * as 1 up to Budgets as 9.
 */
namespace Telrirex.Activation.DataModels.JetActivation
{
    public enum AuthenticationType
    {
        Excel,
        Windows
    }

    public enum ConnectorType
    {
        NAV = 1,
        Universal,
        GP,
        Enterprise,
        AX,
        Pivotier,
        Mobile,
        BC,
        Budgets
    }
}
