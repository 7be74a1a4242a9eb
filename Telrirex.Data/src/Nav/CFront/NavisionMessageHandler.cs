/*
 * Turns native error reports into managed exceptions. SetExceptionHandler registers a callback
 * that converts an error code into a CFrontException carrying the last native error message. Each
 * native call picks the SQL or the Native entry point from CFWrapper.DriverType at the moment it
 * runs.
 */
using System;
using System.Globalization;

namespace Telrirex.Data.Nav.CFront
{
    internal sealed class NavisionMessageHandler
    {
        internal delegate void ExeceptionHandlerDelegate(int errorCode);
        /// <summary>
        /// Keeps the registered delegate referenced from managed code, so the garbage collector
        /// does not reclaim it while native code may still invoke it.
        /// </summary>
        private static ExeceptionHandlerDelegate exceptionHandlerDelegate = null;

        internal static NavisionMessageHandler Instance { get; } = new NavisionMessageHandler();

        private NavisionMessageHandler()
        {
        }

        private void CustomExceptionHandler(int errorCode)
        {
            int navisionSubSystem = errorCode / 0xffff;
            // The low 16 bits give the error number, so 0x00030012 yields 0x12.
            int navisionErrorNumber = errorCode & 0xffff;
            throw new CFrontException(GetLastErrorMessage(), navisionSubSystem, navisionErrorNumber);
        }

        private static string GetLastErrorMessage()
        {
            // The native message fills a buffer of MaxMessageLength bytes, which is converted from
            // OEM to ANSI before it is returned.
            byte[] buffer = new byte[Convert.ToInt32(NavisionSize.MaxMessageLength, CultureInfo.InvariantCulture)];
            // Any driver type other than Native uses the SQL entry points.
            if (CFWrapper.DriverType != NavisionDriverType.Native)
            {
                NativeMethods.GetLastErrorMessageSQL(buffer, buffer.Length);
            }
            else
            {
                NativeMethods.GetLastErrorMessageNative(buffer, buffer.Length);
            }
            return CFWrapper.Instance.OEM_To_AnsiBuff(buffer);
        }

        internal void HideMessageHandler(bool hideError)
        {
            if (CFWrapper.DriverType != NavisionDriverType.Native)
            {
                NativeMethods.HideMessageShowHandlerSQL(hideError);
            }
            else
            {
                NativeMethods.HideMessageShowHandlerNative(hideError);
            }
        }

        internal void SetExceptionHandler()
        {
            exceptionHandlerDelegate = new ExeceptionHandlerDelegate(CustomExceptionHandler);
            if (CFWrapper.DriverType != NavisionDriverType.Native)
            {
                NativeMethods.SetExceptionHandlerSQL(exceptionHandlerDelegate);
            }
            else
            {
                NativeMethods.SetExceptionHandlerNative(exceptionHandlerDelegate);
            }            
        }
    }
}
