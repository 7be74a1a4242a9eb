using System;

namespace Telrirex.Services.AccessManagement
{
    /// <summary>
    /// Represents a service method that doesn't need any sort of authorization checking. 
    /// Useful for services that use an authentication type other than our Access Token style.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal class AllowAnonymousAttribute : Attribute
    {
    }
}
