/*
 * Hooks that a method-call interceptor runs around each intercepted call; the object Before
 * returns is handed back to After or Exception.
 */
using System;
using Unity.Interception.PolicyInjection.Pipeline;

namespace SelviZa.Stelvio.Common.Logging.Interceptors
{
    public interface IMethodCallInterceptorCallback
    {
        // state stored between before and after callbacks
        object Before(IMethodInvocation input);
        void After(IMethodInvocation input, object state, object result);
        void Exception(IMethodInvocation input, object state, Exception exception);
    }
}
