/*
 * Upgrade step that gives bar, column and line charts a chart type per series: each value-axis
 * member gets an entry holding the chart's current type, and other chart types pass through
 * unchanged.
 */
using System;
using System.Reflection;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Setup.BootstrapperLibrary.DashboardSchemaUpdates._2_2_to_2_3
{
    [Obfuscation(Exclude = true)]
    internal class ChartBaseTransform : TransformVisualBase<ChartBase>
    {
        public override void Transform(ChartBase chart)
        {
            if (chart == null) 
                throw new ArgumentNullException("chart");

            switch(chart.ChartType)
            {
                case ChartType.BarChart:
                case ChartType.ColumnChart:
                case ChartType.LineChart:
                    // Throws InvalidCastException if these chart types carry any other options
                    // class.
                    var options = (CartesianChartOptions) chart.DataVisualOptions;
                    // Entries already present mean this step has run, so it stops rather than add
                    // duplicates.
                    if (options.ChartTypes.Count != 0)
                        throw new InvalidOperationException("Chart has already been updated.");

                    // With no value members nothing is added, so ChartTypes stays empty.
                    if (chart.ValueAxisMembers.Count > 0)
                    {
                        foreach (var member in chart.ValueAxisMembers)
                        {
                            options.ChartTypes.Add(new MemberOption<ChartType>
                            {
                                Name = member, 
                                Value = chart.ChartType
                            });
                        }
                    }
                    break;
            }
        }
    }
}
