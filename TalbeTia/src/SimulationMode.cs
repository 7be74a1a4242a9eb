namespace TalbeTia
{
    /// <summary>
    /// Which restricted product mode, if any, is being simulated.
    /// </summary>
    public enum SimulationMode
    {
        None,

        Viewer,

        Express,

        Designer
    }
}
