/*
 * Wraps calls in a Unity interception pipeline so that a callback sees when each call starts and
 * how it ends. Invoke sorts the intercepted method by its return type and sends it down one of
 * three paths. Each path calls Before, continues the pipeline, and then passes either the return
 * value or the exception to the callback, together with Before's state. For methods returning Task
 * or Task<T>, the outcome is reported only when the task completes. To do this, the returned task
 * is replaced by a wrapper that awaits it, so callers receive the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace SelviZa.Stelvio.Common.Logging.Interceptors
{
    public class MethodCallInterceptor : IInterceptionBehavior
    {
        /// <summary>
        /// Picks the path Invoke takes: only an exact Task gives AsyncAction, and only a
        /// constructed Task&lt;T&gt; gives AsyncFunction.
        /// </summary>
        private enum MethodReturnType
        {
            Synchronous,
            AsyncAction,
            AsyncFunction
        }

        /// <summary>
        /// Always true, so the pipeline never skips this behavior.
        /// </summary>
        public bool WillExecute { get; } = true;

        public MethodCallInterceptor(IMethodCallInterceptorCallback callback)
        {
            // Every path calls the callback without a null check, so it is required up front.
            Callback = callback ?? throw new ArgumentNullException("callback");
        }

        public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            MethodReturnType methodReturnType = GetMethodReturnType(input);
            IMethodReturn result = null;
            switch (methodReturnType)
            {
                case MethodReturnType.Synchronous:
                    result = Synchronous(input, getNext);
                    break;
                case MethodReturnType.AsyncAction:
                    result = AsyncAction(input, getNext);
                    break;
                case MethodReturnType.AsyncFunction:
                    result = AsyncFunction(input, getNext);
                    break;
                default:
                    result = Synchronous(input, getNext);
                    break;
            }
            return result;
        }

        public IEnumerable<Type> GetRequiredInterfaces()
        {
            // Adds no extra interfaces to the proxy; the behavior only wraps calls that already
            // exist.
            return Type.EmptyTypes;
        }

        private IMethodCallInterceptorCallback Callback { get; }

        private static MethodReturnType GetMethodReturnType(IMethodInvocation invocation)
        {
            MethodReturnType methodReturnType = MethodReturnType.Synchronous;

            // A constructor or other non-MethodInfo invocation stays Synchronous. For example,
            // Task<int> gives AsyncFunction and Task gives AsyncAction, while a ValueTask or a
            // Task subclass stays Synchronous because the checks compare exact types.
            if (invocation.MethodBase is MethodInfo methodInfo)
            {
                Type returnType = methodInfo.ReturnType;
                if (returnType == typeof(Task))
                {
                    methodReturnType = MethodReturnType.AsyncAction;
                }
                else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    methodReturnType = MethodReturnType.AsyncFunction;
                }
            }
            return methodReturnType;
        }

        private IMethodReturn AsyncAction(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            var state = Callback.Before(input);
            var getNextResult = getNext.Invoke()(input, getNext);
            // A failure raised before any task is returned arrives here; it is reported at once
            // and the original result is passed back unchanged.
            if (getNextResult.Exception != null)
            {
                Callback.Exception(input, state, getNextResult.Exception);
                return getNextResult;
            }
            // The task is not awaited here; the wrapper awaits it so that After fires only on
            // completion, and the wrapper becomes the call's return value.
            var task = (Task) getNextResult.ReturnValue;
            var returnValue = AsyncActionCallback(task, input, state);
            return input.CreateMethodReturn(returnValue);
        }

        private async Task AsyncActionCallback(Task task, IMethodInvocation input, object state)
        {
            try
            {
                // If After itself throws, the catch below also reports that exception through
                // Exception before rethrowing.
                await task;
                Callback.After(input, state, null);
            }
            catch (Exception e)
            {
                Callback.Exception(input, state, e);
                // throw; keeps the original stack, so awaiting callers see the same fault the
                // target raised.
                throw;
            }
        }

        private IMethodReturn AsyncFunction(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            var state = Callback.Before(input);
            var getNextResult = getNext.Invoke()(input, getNext);
            if (getNextResult.Exception != null)
            {
                Callback.Exception(input, state, getNextResult.Exception);
                return getNextResult;
            }
            // T is known only at runtime, so the generic callback is closed over the return type's
            // argument by reflection and invoked with the task, input and state in its parameter
            // order.
            var callbackMethod = CreateAsyncFunctionCallbackMethod(input);
            var parameters = new object[] {getNextResult.ReturnValue, input, state};
            var result = callbackMethod.Invoke(this, parameters);
            return input.CreateMethodReturn(result);
        }

        private async Task<T> AsyncFunctionCallback<T>(Task<T> task, IMethodInvocation input, object state)
        {
            try
            {
                var result = await task;
                Callback.After(input, state, result);
                return result;
            }
            catch (Exception e)
            {
                Callback.Exception(input, state, e);
                throw;
            }
        }

        private MethodInfo CreateAsyncFunctionCallbackMethod(IMethodInvocation input)
        {
            var methodInfo = (MethodInfo) input.MethodBase;
            // For Task<string> this yields string, so the method becomes
            // AsyncFunctionCallback<string>.
            var typeArgument = methodInfo.ReturnType.GetGenericArguments()[0];
            // The name string must match AsyncFunctionCallback; if that method is renamed, this
            // lookup returns null.
            var genericMethod = GetType().GetMethod("AsyncFunctionCallback", BindingFlags.Instance | BindingFlags.NonPublic);
            return genericMethod.MakeGenericMethod(new[] {typeArgument});
        }

        private IMethodReturn Synchronous(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            var state = Callback.Before(input);
            // Runs the rest of the pipeline once; afterwards exactly one of Exception or After
            // receives Before's state.
            var result = getNext.Invoke()(input, getNext);
            if (result.Exception != null)
            {
                Callback.Exception(input, state, result.Exception);
            }
            else
            {
                Callback.After(input, state, result.ReturnValue);
            }
            return result;
        }
    }
}
