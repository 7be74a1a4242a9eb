// Stand-in for Unity.Interception (not served by NuGet): the members of its pipeline interfaces
// that the code calls. No interception engine is included.
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Interception.PolicyInjection.Pipeline;

namespace Unity.Interception.PolicyInjection.Pipeline
{
    /// <summary>
    /// Unity's IParameterCollection is also an IList and can look arguments up by name; here only
    /// access by index and parameter info remain.
    /// </summary>
    public interface IParameterCollection
    {
        int Count { get; }
        object this[int index] { get; set; }
        ParameterInfo GetParameterInfo(int index);
    }

    public interface IMethodInvocation
    {
        IParameterCollection Arguments { get; }
        MethodBase MethodBase { get; }
        object Target { get; }
        IMethodReturn CreateMethodReturn(object returnValue, params object[] outputs);
        IMethodReturn CreateExceptionMethodReturn(Exception ex);
    }

    public interface IMethodReturn
    {
        Exception Exception { get; set; }
        object ReturnValue { get; set; }
    }
}

namespace Unity.Interception.InterceptionBehaviors
{
    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();

    public interface IInterceptionBehavior
    {
        bool WillExecute { get; }
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);
        IEnumerable<Type> GetRequiredInterfaces();
    }
}
