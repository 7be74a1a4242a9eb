/*
 * Exposes the static FunctionCache.CacheResult through IFunctionCache via a single instance that
 * is created on first access.
 */
using Telrirex.Functions;
using GartaDex;

namespace Telrirex.Framework
{
    internal class FunctionCacheWrapper : IFunctionCache
    {
        private static FunctionCacheWrapper myJetFormulas;
        public static FunctionCacheWrapper Instance
        {
            get { return myJetFormulas ?? (myJetFormulas = new FunctionCacheWrapper()); }
        }

        public void CacheResultWrapper(JetFunction function, object result, bool designMode)
        {
            FunctionCache.CacheResult(function, result, designMode);
        }
    }
}
