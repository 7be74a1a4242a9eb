/*
 * Copies a bubble chart's secondary value axis members, bubble size member and group-by member
 * onto the given script object through dynamic access, and returns that same object; a null chart
 * throws ArgumentNullException.
 */
using Awesomium.Core;
using Telrirex.Services.Shared.Models;
using System.Linq;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    internal static class BubbleChartExtensions
    {
        public static JSObject ToJSObject(this BubbleChart visual, JSObject jsVisual)
        {
            if (visual == null)
            {
                throw new System.ArgumentNullException("visual");
            }

            dynamic visualValue = jsVisual;

            visualValue.secondaryValueAxis = visual.SecondaryValueAxisMembers.ToArray<object>();
            visualValue.bubbleSizeMember = visual.BubbleSizeMember;
            visualValue.groupByMember = visual.GroupByMember;
            return jsVisual;
        }
    }
}
