namespace TalbeTia.UI.Extensions;

using System;
using System.Windows;
using System.Windows.Media;

internal static class UIElementExtensions
{
    /// <summary>
    /// Searches the ascendant tree of a given data grid cell, in order to find if it's child element contains the given point or not.
    /// </summary>
    /// <param name="element">Data grid cell.</param>
    /// <param name="childElement">Reference to searched element.</param>
    /// <param name="point">Point to verify.</param>
    public static bool ChildElementContainsPoint(this UIElement element, DependencyObject? childElement, Point point)
    {
        // The point is relative to this element, and the hit can be a nested template part, so the
        // walk climbs parents until it reaches the given child or the root.
        var hitResult = element.InputHitTest(point) as DependencyObject;
        while (hitResult != null)
        {
            if (hitResult == childElement)
                return true;
            // GetParent throws for objects that are not Visual or Visual3D, such as content
            // elements; that ends the search as a miss.
            try
            {
                hitResult = VisualTreeHelper.GetParent(hitResult);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches the ascendant tree of a given data grid cell, in order to find the element of the given type containing the given point.
    /// </summary>
    /// <param name="element">Data grid cell.</param>
    /// <param name="point">Point to verify.</param>
    /// <typeparam name="T">Type of latest element to check.</typeparam>
    public static T? GetElementContainingPoint<T>(this UIElement element, Point point)
        where T : DependencyObject
    {
        // Returns the nearest ancestor of type T, starting with the hit element itself.
        var hitResult = element.InputHitTest(point) as DependencyObject;
        while (hitResult != null)
        {
            if (hitResult is T td)
                return td;
            // A non-visual object in the chain throws here, which is reported as no match.
            try
            {
                hitResult = VisualTreeHelper.GetParent(hitResult);
            }
            catch (InvalidOperationException)
            {
                return default;
            }
        }

        return null;
    }
}
