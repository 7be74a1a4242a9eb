namespace SelviZa.Stelvio.Core.Utils
{
    /// <summary>
    /// Work-arounds shared across runtimes.
    /// </summary>
    public static class Hacks
    {
        /// <summary>
        /// Type names written on .NET Core name System.Private.CoreLib as the core library; .NET
        /// Framework knows it as mscorlib. Replacing the name lets either side resolve the type.
        /// </summary>
        public static string MapNetCoreToMscorlib(string typeName)
        {
            return typeName?.Replace("System.Private.CoreLib", "mscorlib");
        }
    }
}
