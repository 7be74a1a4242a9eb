// Stand-in for Awesomium.Core.JSObject (Awesomium browser renderer, not served here): a plain
// dynamic property bag. Properties and bound methods live in .NET only; no page sees them.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Awesomium.Core
{
    public delegate void JavascriptMethodEventHandler(object sender, JavascriptMethodEventArgs e);

    public class JSObject : DynamicObject, IDisposable
    {
        private readonly Dictionary<string, JSValue> myProperties = new Dictionary<string, JSValue>();
        private readonly Dictionary<string, JavascriptMethodEventHandler> myMethods = new Dictionary<string, JavascriptMethodEventHandler>();

        public bool IsDisposed { get; private set; }

        public JSValue this[string propertyName]
        {
            get { return myProperties.TryGetValue(propertyName, out var value) ? value : JSValue.Undefined; }
            set { myProperties[propertyName] = value; }
        }

        public string[] GetPropertyNames() => myProperties.Keys.ToArray();

        public string[] GetMethodNames() => myMethods.Keys.ToArray();

        /// <summary>
        /// The hasReturnValue flag is ignored in this stub, and Invoke always runs the handler at
        /// once and hands back its Result; in Awesomium the flag marks whether the bound method
        /// returns a value to the page.
        /// </summary>
        public void Bind(string methodName, bool hasReturnValue, JavascriptMethodEventHandler handler)
        {
            myMethods[methodName] = handler;
        }

        /// <summary>Calls a bound method; an unknown method gives undefined, as a page would.</summary>
        public JSValue Invoke(string methodName, params JSValue[] arguments)
        {
            if (!myMethods.TryGetValue(methodName, out var handler))
            {
                return JSValue.Undefined;
            }
            var e = new JavascriptMethodEventArgs(methodName, arguments);
            handler(this, e);
            return e.Result;
        }

        public JSObject Clone()
        {
            var clone = new JSObject();
            foreach (var pair in myProperties) clone.myProperties[pair.Key] = pair.Value;
            foreach (var pair in myMethods) clone.myMethods[pair.Key] = pair.Value;
            return clone;
        }

        /// <summary>
        /// This only sets the flag here. Awesomium's Dispose releases the JavaScript object it
        /// wraps.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => myProperties.Keys;

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name].Value;
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = JSValue.From(value);
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Invoke(binder.Name, args.Select(JSValue.From).ToArray()).Value;
            return true;
        }
    }

    public class JavascriptMethodEventArgs : EventArgs
    {
        public JavascriptMethodEventArgs(string methodName, JSValue[] arguments)
        {
            MethodName = methodName;
            Arguments = arguments ?? new JSValue[0];
        }

        public string MethodName { get; }

        public JSValue[] Arguments { get; }

        public JSValue Result { get; set; }
    }
}
