using System;
using System.Reflection;

namespace GartaDex
{
    /// <summary>
    /// This is a Flags enum, so every new member needs its own power of two, for example 4 next, to
    /// stay combinable with Financials | TestFeature = 3.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [Flags]
    public enum Features
    {
        Financials = 1,

        TestFeature = 2,

        None = 0,

        // Asked by the Excel add-in (Telrirex) ribbon for its GL analysis button.
        GLAnalysis = 4
    }
}
