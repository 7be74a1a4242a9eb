namespace Telrirex.Data.Nav
{
    /// <summary>
    /// A internal Jet Data to C-Front delegate. This delegate points to a .NET method that takes
    /// info about a field and returns a value.
    /// 
    /// This delegate is used in the Native NAV data adapter when retrieving calculated or non-calculated fields 
    /// from a NAV record.
    /// </summary>
    /// <param name="hTable">The record's table handle.</param>
    /// <param name="hRec">The record's record handle.</param>
    /// <param name="field">A C-Front struct describing the NAV field to return.</param>
    /// <returns>The value of the field as requested by the C-Front code to be passed back to Nav from C-Front.</returns>
    internal delegate object GetFieldCallback(int hTable, int hRec, NavFieldInfo field);
}
