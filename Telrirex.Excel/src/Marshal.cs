namespace Telrirex.Excel
{
    /// <summary>
    /// The COM release calls of this assembly. Excel's objects are released as before; an object
    /// that is not a COM object (an in-process Excel) has nothing to release.
    /// </summary>
    internal static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o) : 0;
        }
    }
}
