/*
 * Event data naming a class and a method, with an optional extra object that, unlike the two
 * names, can be replaced after construction.
 */
using System;

namespace SelviZa.Stelvio.Core.Connectors.Target
{
    public class CallEventArgs : EventArgs
    {
        public CallEventArgs(string className, string methodName, object extra = null)
        {
            ClassName = className;
            MethodName = methodName;
            Extra = extra;
        }

        public string ClassName { get; }
        public object Extra { get; set; }
        public string MethodName { get; }
    }
}
