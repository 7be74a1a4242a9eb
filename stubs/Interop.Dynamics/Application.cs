// Stand-in for the Dynamics GP COM interop assembly (Interop.Dynamics, the type library of the running
// GP client, "Dynamics.Application"): only the two members the GP updater calls. No GP client runs
// here, so Marshal.GetActiveObject("Dynamics.Application") fails before this is ever reached.
namespace Dynamics
{
    public interface Application
    {
        /// <summary>Registers the object that the script's OLE_RunMethod/OLE_SetProperty calls reach.</summary>
        void SetParamHandler(object paramHandler);

        /// <summary>Runs sanScript code in the client; returns the compile error count and its text.</summary>
        int ExecuteSanscript(string sanScript, out string compileErrors);
    }
}
