using System;

namespace Telrirex.AI
{
    /// <summary>
    /// Delegate type to call to enter report design mode.
    /// </summary>
    public delegate void EnterDesignModeDelegate();

    
}
