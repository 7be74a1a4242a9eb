/*
 * Owns a Windows token handle and closes it through WinApi.CloseHandle when released. It can also
 * wrap the token in a WindowsIdentity that carries an authentication-method claim.
 */
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;


namespace GartaDex
{
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeTokenHandle(System.IntPtr handle)
            : this()
        {
            // The base class treats 0 and -1 as invalid handles, so ReleaseHandle is not called
            // for them.
            SetHandle(handle);
        }

        private SafeTokenHandle()
            : base(true)
        {
        }

        public WindowsIdentity ToNewIdentity()
        {
            WindowsIdentity identity = new WindowsIdentity(handle);
            // The claim with value "Windows" is added only when no claim of that type exists, so
            // it is never duplicated.
            if (!identity.HasClaim(c => c.Type.IsEquivalentTo("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod")))
                identity.AddClaim(new Claim(@"http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod", "Windows"));

            return identity;
        }

        override protected bool ReleaseHandle()
        {
            return WinApi.CloseHandle(handle);
        }
    }
}
