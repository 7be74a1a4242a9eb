/*
 * Stores a function's computed result and passes along whether design mode applies.
 */
namespace Telrirex.Functions
{
	internal interface IFunctionCache
	{
		void CacheResultWrapper(JetFunction function, object result, bool designMode);
	}
}
