/*
 * Exposes two checks on a wrapped Excel Application object; each reads it inside try/catch, so any
 * exception yields false.
 */
using Microsoft.Office.Interop.Excel;

namespace Telrirex.TrayApplication
{
    internal partial class ExcelApplicationProxy
    {
        #region Properties

        public bool HasExistingProxy
        {
            get
            {
                try
                {
                    // Visible or not Visible is true whenever the read succeeds, so this only
                    // tests that the object still answers.
                    return Application != null && (Application.Visible || !Application.Visible);
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsProxyVisible
        {
            get
            {
                try
                {
                    return Application != null && Application.Visible;
                }
                catch
                {
                    return false;
                }
            }
        }

        private Application Application { get; set; }

        #endregion
    }
}
