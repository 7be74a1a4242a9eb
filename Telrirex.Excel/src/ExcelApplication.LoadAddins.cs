using System.Globalization;
using Microsoft.Win32;

namespace Telrirex.Excel
{
    internal partial class ExcelApplication
    {
        /// <summary>
        /// Loads the add-ins that Excel opens at start-up (the OPEN, OPEN1 … values of its Options
        /// key, "/R \"path\"" for an XLL), which an Excel started through automation does not load.
        /// </summary>
        public void LoadAddins()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(string.Format(CultureInfo.InvariantCulture, @"Software\Microsoft\Office\{0}.0\Excel\Options", OfficeMajorVersion)))
            {
                for (int i = 0; key?.GetValue(i == 0 ? "OPEN" : "OPEN" + i.ToString(CultureInfo.InvariantCulture)) is string entry; i++)
                {
                    string path = entry.Trim();
                    path = (path.StartsWith("/R ") ? path.Substring(3) : path).Trim().Trim('"');
                    if (path.EndsWith(".xll", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Application.RegisterXLL(path);
                    }
                    else
                    {
                        Application.Workbooks.Open(path);
                    }
                }
            }
        }
    }
}
