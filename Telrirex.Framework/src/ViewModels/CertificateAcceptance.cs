/*
 * Certificate acceptance choices; Never is 0, so it is the enum's default value.
 */
using Telrirex;
using Telrirex.Framework;

namespace Telrirex.Framework.ViewModels
{
    public enum CertificateAcceptance
    {
        Never,
        Session,
        Always,
    }
}
