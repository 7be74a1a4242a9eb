/*
 * Resolves assemblies the runtime cannot find by loading them from a subfolder chosen by process
 * bitness. Load subscribes ResolveMissingAssembly to the current domain's AssemblyResolve event,
 * and the handler then answers only for names held in the shared Assemblies set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Telrirex.Services.Shared.AssemblyLoading
{
    public static class AssemblyLoader
    {
        private const string X86 = "x86";
        private const string X64 = "x64";
        private static HashSet<string> Assemblies { get; } = new HashSet<string>();

        public static Assembly ResolveMissingAssembly(object sender, ResolveEventArgs args)
        {
            // Names outside the set fall through to null, which tells the runtime this handler
            // cannot supply the assembly.
            if(Assemblies.Contains(args.Name))
            {
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, which picks the x64
                // or x86 folder; args.Name is joined unchanged as the last path part.
                string assemblyPath = Path.Combine(Assembly.GetExecutingAssembly().Location, IntPtr.Size == 8 ? X64 : X86, args.Name);

                if(File.Exists(assemblyPath))
                {
                    return Assembly.LoadFile(assemblyPath);
                }
            }

            return null;
        }

        /// <summary>
        /// Hooks ResolveMissingAssembly into the application domain once, so the platform-specific
        /// assemblies are found on later loads.
        /// </summary>
        public static void Load()
        {
            // Unsubscribing first keeps repeated Load calls from stacking duplicate handlers;
            // removing a handler that is not attached does nothing.
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveMissingAssembly;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveMissingAssembly;
        }
    }
}
