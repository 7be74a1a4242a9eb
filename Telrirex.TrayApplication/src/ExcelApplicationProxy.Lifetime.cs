/*
 * Starts a hidden Excel through COM interop and shuts it down again. Destroy quits Excel, releases
 * the COM wrapper, and logs a COMException rather than throwing it. It always clears Application,
 * so a second Destroy finds nothing to quit.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using GartaDex;

namespace Telrirex.TrayApplication
{
    /// <summary>
    /// The hidden Excel instance kept alive while background reports run.
    /// </summary>
    internal partial class ExcelApplicationProxy
    {
        #region Methods

        public void Create()
        {
            JetLogger.Instance.Log();

            Application = new ApplicationClass { Visible = false };
        }

        public void Destroy()
        {
            JetLogger.Instance.Log();

            try
            {
                Application?.Quit();
                if (Application != null && Marshal.IsComObject(Application))
                {
                    Marshal.FinalReleaseComObject(Application);
                }
            }
            catch (COMException ex)
            {
                JetLogger.Instance.Log(ex);
            }
            finally
            {
                Application = null;
            }
        }

        #endregion
    }
}
