/*
 * Logs a Windows user on with domain, name and password, builds a WindowsIdentity from the
 * returned token, and lets callers run code as that user through disposable sessions. Impersonate
 * starts at most one session at a time. When a session is disposed, it undoes the impersonation
 * and calls back to clear IsImpersonating so a new session can start. Disposing the impersonator
 * undoes any active impersonation and releases the context and identity. The parameterless
 * constructor turns impersonation off, so Impersonate returns null.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using GartaDex;

namespace Telrirex.Data.Shared
{
    internal class WindowsUserImpersonator : IDisposable
    {
        public bool ShouldImpersonate { get; private set; }

        string Username { get; set; }

        WindowsIdentity Identity { get; set; }

        WindowsImpersonationContext ImpersonationContext { get; set; }

        bool IsImpersonating { get; set; }

        bool Disposed { get; set; }

        public WindowsUserImpersonator()
        {
            ShouldImpersonate = false;
        }

        public WindowsUserImpersonator(string domain, string username, string password)
        {
            ShouldImpersonate = true;

            // Kept as passed, before GetUserDomain may strip a domain prefix, so
            // ImpersonationException from Impersonate names the user as the caller gave it.
            Username = username;

            GetUserDomain(ref username, ref domain);

            var refAdded = false;
            SafeTokenHandle userTokenHandle;
            // ThrowLastError always throws, carrying the Win32 error code, so no identity is built
            // after a failed logon.
            if (!WinApi.LogonUser(username, domain, password, 2, 0, out userTokenHandle))
            {
                ThrowLastError(username);
            }

            // The constrained region makes the finally block run reliably, so the reference taken
            // by DangerousAddRef is released and the token handle is disposed whether or not the
            // identity gets built; Identity is set only when the handle passes these validity
            // checks.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                if (!userTokenHandle.IsInvalid && userTokenHandle.DangerousGetHandle() != IntPtr.Zero && !userTokenHandle.IsClosed)
                {
                    userTokenHandle.DangerousAddRef(ref refAdded);

                    if (!userTokenHandle.IsInvalid && userTokenHandle.DangerousGetHandle() != IntPtr.Zero)
                    {
                        Identity = new WindowsIdentity(userTokenHandle.DangerousGetHandle());
                    }
                }
            }
            finally
            {
                if (refAdded)
                {
                    userTokenHandle.DangerousRelease();
                }
                userTokenHandle.Dispose();
            }
        }

        public static void GetUserDomain(ref string username, ref string domain, string defaultDomain = null)
        {
            if (username == null) { username = string.Empty; }

            if (string.IsNullOrEmpty(domain))
            {
                var slashIndex = username.IndexOf("\\");

                if (username.Contains("@") == false && slashIndex < 0)
                {
                    domain = defaultDomain ?? Environment.UserDomainName;
                }
                else if (slashIndex > 0)
                {
                    domain = username.Substring(0, slashIndex);
                    username = username.Substring(slashIndex + 1);
                }
            }
        }

        /// <summary>
        /// Returns null when impersonation is off or a session is already active, so callers must
        /// allow for getting no session. Otherwise it starts impersonating and returns a session
        /// whose disposal lets a later call start again. Any failure is wrapped in
        /// ImpersonationException with the user name.
        /// </summary>
        public ImpersonationSession Impersonate()
        {
            if (!ShouldImpersonate)
            {
                return null;
            }

            if (!IsImpersonating)
            {
                try
                {
                    ImpersonationContext = Identity.Impersonate();

                    IsImpersonating = true;

                    return new ImpersonationSession(ImpersonationContext, () => IsImpersonating = false);
                }
                catch (Exception ex)
                {
                    throw new ImpersonationException(Username, ex);
                }
            }

            return null;
        }

        private void ThrowLastError(string username)
        {
            var lastError = Marshal.GetLastWin32Error();
            var winEx = new Win32Exception(lastError);
            throw new ImpersonationException(username, lastError, winEx);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup runs once, and only on an explicit Dispose. An active impersonation is undone
        /// before the context and identity are disposed; errors there are ignored so Disposed is
        /// still set.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (Disposed) { return; }

            if (disposing && ShouldImpersonate)
            {
                try
                {
                    if (IsImpersonating)
                    {
                        ImpersonationContext.Undo();
                    }

                    ImpersonationContext?.Dispose();

                    Identity.Dispose();
                }
                catch { }
            }

            Disposed = true;
        }

        ~WindowsUserImpersonator()
        {
            Dispose(false);
        }

        /// <summary>
        /// Ends one impersonation started by Impersonate. Dispose undoes the context, ignoring
        /// errors, then always runs the callback; a second Dispose does nothing, and the finalizer
        /// skips both steps.
        /// </summary>
        public class ImpersonationSession : IDisposable
        {
            WindowsImpersonationContext ImpersonationContext { get; set; }

            Action ImpersonationEnded { get; }

            bool Disposed { get; set; }

            public ImpersonationSession(WindowsImpersonationContext impersonationContext, Action impersonationEnded)
            {
                ImpersonationContext = impersonationContext;
                ImpersonationEnded = impersonationEnded;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected void Dispose(bool disposing)
            {
                if (!Disposed)
                {
                    if (disposing)
                    {
                        try
                        {
                            ImpersonationContext.Undo();
                        }
                        catch { }

                        ImpersonationEnded();
                    }

                    Disposed = true;
                }
            }

            ~ImpersonationSession()
            {
                Dispose(false);
            }
        }
    }
}
