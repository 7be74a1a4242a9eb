/*
 * Shared base for objects that expose .NET handlers to JavaScript in an Awesomium WebControl.
 * TryGetCallbacks recognizes a trailing argument that holds onSuccess and onFail functions.
 * JavascriptCallbackState keeps clones of those functions and is meant to be a Task's async state:
 * when the task finishes, SendResponse reads it from AsyncState, calls onSuccess with Result or
 * onFail with the error message, and then disposes it. SerializeDataContract turns data-contract
 * objects into JSON text.
 */
namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization.Json;
    using System.Threading.Tasks;

    using Awesomium.Core;
    using Awesomium.Windows.Controls;

    using TalbeTia;
    using TalbeTia.UI;
    using GartaDex.Resources;

    [Obfuscation(Exclude = true)]
    [Obfuscation(Exclude = true)]
    abstract class JSProxyBase
    {
        /// <summary>
        /// JSProxyManager and UtilityProxy assign this at the end of their constructors, after
        /// their JavaScript objects are bound.
        /// </summary>
        protected WebControl WebControl { get; set; }

        /// <summary>
        /// Accepts the last argument only when it is an object whose onSuccess and onFail
        /// properties are both objects exposing call, which every JavaScript function has. For
        /// example, foo(5, {onSuccess: f, onFail: g}) returns true with callbacks set to that
        /// object, while foo(5) or foo(5, {onSuccess: f}) returns false and leaves callbacks null.
        /// </summary>
        protected bool TryGetCallbacks(JavascriptMethodEventArgs e, out object callbacks)
        {
            callbacks = null;
            var lastIndex = e.Arguments.Length - 1;
            if (!e.Arguments[lastIndex].IsObject)
            {
                return false;
            }
            var jso = (JSObject) e.Arguments[lastIndex];
            if (
                jso.GetPropertyNames().Contains(JSNames.Functions.OnSuccess) &&
                jso.GetPropertyNames().Contains(JSNames.Functions.OnFail))
            {
                if (
                    jso[JSNames.Functions.OnSuccess].IsObject && jso[JSNames.Functions.OnFail].IsObject &&
                    ((JSObject) jso[JSNames.Functions.OnSuccess]).GetMethodNames().Contains(JSNames.Functions.MethodCall) &&
                    ((JSObject) jso[JSNames.Functions.OnFail]).GetMethodNames().Contains(JSNames.Functions.MethodCall))
                {
                    callbacks = jso;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// sends the result or exception back to the client via the callbacks that were provided
        /// </summary>
        protected void SendResponse(Task t)
        {
            // The task must carry a JavascriptCallbackState as AsyncState or this cast throws. The
            // using block disposes the cloned callbacks and Result after the response is sent.
            using (var state = (JavascriptCallbackState) t.AsyncState)
            {
                // A task that completed without an exception is reported as a success, even when
                // it left no Result.
                if (t.Exception == null)
                {
                    state.SuccessCallback.Invoke(state.Result);
                }
                else
                {
                    // Only reached when t.Exception is set.
                    ErrorHandler.Handle(t.Exception);
                    state.FailureCallback.Invoke(t.Exception.GetErrorMessage(false));
                }
            }
        }

        /// <summary>
        /// serializes a data contract to a json string
        /// </summary>
        protected string SerializeDataContract(object dataContractItem)
        {
            using (var ms = new MemoryStream())
            {
                // The serializer is built for the runtime type, so a derived object passed as
                // object is written with all of its own data members.
                var serializer = new DataContractJsonSerializer(dataContractItem.GetType());
                serializer.WriteObject(ms, dataContractItem);
                // Rewind after writing; otherwise ReadToEnd starts at the end of the stream and
                // returns an empty string.
                ms.Position = 0;
                var reader = new StreamReader(ms);
                return reader.ReadToEnd();
            }
        }

        protected class JavascriptCallbackState : IDisposable
        {
            private JSObject mySuccessCallback;
            private JSObject myFailureCallback;
            private object mySyncRoot;

            public dynamic SuccessCallback
            {
                get { return mySuccessCallback; }
                private set { mySuccessCallback = value; }
            }

            public dynamic FailureCallback
            {
                get { return myFailureCallback; }
                private set { myFailureCallback = value; }
            }

            public object[] Arguments { get; private set; }

            /// <summary>
            /// SendResponse passes this to onSuccess and disposal releases it, so the state owns
            /// whatever object is assigned here.
            /// </summary>
            public JSObject Result { get; set; }

            /// <summary>
            /// Created lazily: CompareExchange installs a new object only while the field is still
            /// null, so threads racing on the first read all lock on the same object.
            /// </summary>
            public object SyncRoot
            {
                get
                {
                    if (mySyncRoot == null)
                    {
                        System.Threading.Interlocked.CompareExchange(ref mySyncRoot, new object(), null);
                    }
                    return mySyncRoot;
                }
            }

            /// <summary>
            /// The using block disposes the passed callbacks object after cloning, so the caller
            /// must not use that object afterwards; only the clones are kept.
            /// </summary>
            public JavascriptCallbackState(JSObject callbacks, params object[] arguments)
            {
                using (callbacks)
                {
                    SuccessCallback = ((JSObject) callbacks[JSNames.Functions.OnSuccess]).Clone();
                    FailureCallback = ((JSObject) callbacks[JSNames.Functions.OnFail]).Clone();
                }
                Arguments = arguments;
            }

            ~JavascriptCallbackState()
            {
                OnDispose(false);
            }

            protected virtual void OnDispose(bool disposing)
            {
                lock (SyncRoot)
                {
                    // Only explicit disposal releases the JSObjects, and the finalizer path
                    // releases nothing. Nulling each field makes a second Dispose skip it.
                    if (disposing)
                    {
                        GC.SuppressFinalize(this);
                        if (myFailureCallback != null)
                        {
                            myFailureCallback.Dispose();
                            myFailureCallback = null;
                        }
                        if (mySuccessCallback != null)
                        {
                            mySuccessCallback.Dispose();
                            mySuccessCallback = null;
                        }
                        if (Result != null)
                        {
                            Result.Dispose();
                            Result = null;
                        }
                    }
                }
            }

            /// <summary>
            /// This is an explicit implementation, so it is reached through a using block or an
            /// IDisposable cast, as in SendResponse.
            /// </summary>
            void IDisposable.Dispose()
            {
                OnDispose(true);
            }

            private void DeepCleanJSValue(JSValue value)
            {
                if (value.IsArray)
                {
                    foreach (var element in ((JSValue[]) value))
                    {
                        DeepCleanJSValue(element);
                    }
                    return;
                }
                if (value.IsObject)
                {
                    var jsObject = (JSObject) value;
                    foreach (var propertyName in jsObject.GetPropertyNames())
                    {
                        DeepCleanJSValue(jsObject[propertyName]);
                    }
                    jsObject.Dispose();
                }
            }
        }

        public static class JSNames
        {
            [Obfuscation(Exclude = true)]
            public static class Functions
            {
                public const string OnSuccess = "onSuccess";
                public const string OnFail = "onFail";
                public const string MethodCall = "call";
            }
        }
    }
}
