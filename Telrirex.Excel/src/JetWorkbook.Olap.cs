using Telrirex.Excel.Shared.Interfaces;
using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Pivot tables and pivot charts over an OLAP cube, through a workbook connection that is
    /// shared by every pivot table on the same cube.
    /// </summary>
    internal partial class JetWorkbook
    {
        /// <summary>
        /// The names of the workbook's OLE DB connections to a cube.
        /// </summary>
        public IEnumerable<string> GetOlapConnectionNames()
        {
            return Workbook.Connections.Cast<Excel.WorkbookConnection>().Where(IsOlapConnection).Select(connection => connection.Name).ToList();
        }

        public void InsertOlapPivotTable(IJetRange location, OlapConnectionInfo connection, string odcFilePath)
        {
            CreateOlapPivotTable(location, connection, odcFilePath);
        }

        /// <summary>
        /// On a new worksheet the table starts at row 17 and the chart takes the rows above it;
        /// on another sheet the chart goes to the right of the table.
        /// </summary>
        public void InsertOlapPivotChart(IJetRange location, OlapConnectionInfo connection, string odcFilePath, bool isNewWorksheet)
        {
            Excel.PivotTable pivotTable = CreateOlapPivotTable(location, connection, odcFilePath);
            Excel.Range tableRange = pivotTable.TableRange2;
            double left = isNewWorksheet ? tableRange.Left : tableRange.Left + tableRange.Width;
            double top = isNewWorksheet ? 0 : tableRange.Top;
            var charts = (Excel.ChartObjects)tableRange.Worksheet.ChartObjects();
            Excel.ChartObject chart = charts.Add(left, top, 480, 240);
            chart.Chart.SetSourceData(tableRange);
        }

        private Excel.PivotTable CreateOlapPivotTable(IJetRange location, OlapConnectionInfo connection, string odcFilePath)
        {
            using (var sheet = (JetWorksheet)location.Parent)
            {
                Excel.Range destination = sheet.Worksheet.get_Range(location.GetAddress());
                Excel.PivotCache cache = Workbook.PivotCaches().Create(Excel.XlPivotTableSourceType.xlExternal, GetOlapConnection(connection, odcFilePath));
                return cache.CreatePivotTable(destination);
            }
        }

        /// <summary>
        /// A connection of the workbook to the same server, database, user and cube is reused;
        /// otherwise one is added, linked to the ODC file.
        /// </summary>
        private Excel.WorkbookConnection GetOlapConnection(OlapConnectionInfo connection, string odcFilePath)
        {
            Excel.WorkbookConnection existing = Workbook.Connections.Cast<Excel.WorkbookConnection>().Where(IsOlapConnection).FirstOrDefault(other =>
                connection.CubeName.IsEquivalentTo(Convert.ToString(other.OLEDBConnection.CommandText))
                && connection.IsEquivalentTo(Convert.ToString(other.OLEDBConnection.Connection)));
            if (existing != null)
            {
                return existing;
            }

            Excel.WorkbookConnection added = Workbook.Connections.Add2(connection.Name, connection.Description, connection.ConnectionString, connection.CubeName, Excel.XlCmdType.xlCmdCube);
            added.OLEDBConnection.SourceConnectionFile = odcFilePath;
            return added;
        }

        private static bool IsOlapConnection(Excel.WorkbookConnection connection)
        {
            return connection.Type == Excel.XlConnectionType.xlConnectionTypeOLEDB && connection.OLEDBConnection.CommandType == Excel.XlCmdType.xlCmdCube;
        }
    }
}
