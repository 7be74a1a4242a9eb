/*
 * Upgrade step for pie and donut charts that rebuilds their option lists around a single value
 * member and a single category member. It reads the existing entries worth keeping, clears the
 * three lists, then adds back the kept entries or defaults, so entries for any other members are
 * dropped. Running it again on the same chart yields the same lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

namespace Telrirex.Setup.BootstrapperLibrary.DashboardSchemaUpdates._2_2_to_2_3
{
    [Obfuscation(Exclude = true)]
    internal class PieChartOptionsTransform : TransformVisualBase<ChartBase>
    {
        public override void Transform(ChartBase chart)
        {
            if (chart == null) throw new ArgumentNullException("chart");

            // we only update pie and doughnut charts here.
            if (chart.ChartType != ChartType.PieChart && chart.ChartType != ChartType.DonutChart) return;
            
            var options = (PieChartOptions)chart.DataVisualOptions;
            // Only the first value and category members are used; further members lose their
            // options.
            var valueAxisMemberName = "";
            if (chart.ValueAxisMembers.Count > 0)
                valueAxisMemberName = chart.ValueAxisMembers[0];
            var categoryAxisMemberName = "";
            if (chart.CategoryAxisMembers.Count > 0)
                categoryAxisMemberName = chart.CategoryAxisMembers[0];

            // fetch original options.
            var valueLabel = new List<MemberOption<bool>>(options.DataLabels).Find(x => x.Name == "ValuePlaceholder");
            // List.Find returns null when no entry matches, and the build step below then adds a
            // default.
            var percentageLabel = new List<MemberOption<bool>>(options.DataLabels).Find(x => x.Name == "PercentagePlaceholder");
            var dataLabel = new List<MemberOption<bool>>(options.DataLabels).Find(x => x.Name == categoryAxisMemberName);
            var numberFormat = new List<MemberOption<NumberFormat>>(options.NumberFormats).Find(x => x.Name == valueAxisMemberName);
            var reverseSign = new List<MemberOption<bool>>(options.ReverseSigns).Find(x => x.Name == valueAxisMemberName);

            // clear current options.
            options.DataLabels.Clear();
            options.NumberFormats.Clear();
            // Only the value member's reverse sign is kept; it is added back below.
            options.ReverseSigns.Clear();

            // build new options list.
            if (!string.IsNullOrWhiteSpace(valueAxisMemberName))
            {
                if (numberFormat != null) options.NumberFormats.Add(numberFormat);
                else options.NumberFormats.Add(new MemberOption<NumberFormat> { Name = valueAxisMemberName });

                // No default is made for reverse sign, so the list stays empty when none existed.
                if (reverseSign != null) options.ReverseSigns.Add(reverseSign);

                // Data labels end up in this order: value placeholder, percentage placeholder,
                // then the category member. For value members Sales and Cost with category Region,
                // DataLabels becomes ValuePlaceholder, PercentagePlaceholder, Region, and
                // NumberFormats holds only Sales.
                if (valueLabel != null) options.DataLabels.Add(valueLabel);
                else options.DataLabels.Add(new MemberOption<bool> { Name = "ValuePlaceholder" });

                if (percentageLabel != null) options.DataLabels.Add(percentageLabel);
                else options.DataLabels.Add(new MemberOption<bool> { Name = "PercentagePlaceholder" });
            }
            if (!string.IsNullOrEmpty(categoryAxisMemberName))
            {
                if (dataLabel != null) options.DataLabels.Add(dataLabel);
                else options.DataLabels.Add(new MemberOption<bool> { Name = categoryAxisMemberName });
            }
        }
    }
}
