namespace TalbeTia.UI.Extensions;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// Walks of the WPF element tree.
/// </summary>
public static class DependencyObjectExtensions
{
    /// <summary>
    /// The nearest ancestor of type T, or null. Follows the visual tree, and the logical tree
    /// where an element is not a visual (for example text content).
    /// </summary>
    public static T FindParent<T>(this DependencyObject child)
        where T : DependencyObject
    {
        var parent = child is Visual || child is System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child)
            : LogicalTreeHelper.GetParent(child);
        while (parent != null && !(parent is T))
        {
            parent = parent is Visual ? VisualTreeHelper.GetParent(parent) ?? LogicalTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
        }

        return parent as T;
    }

    /// <summary>
    /// Every descendant of type T in the visual tree, depth first.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent)
        where T : DependencyObject
    {
        if (parent == null)
        {
            yield break;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T match)
            {
                yield return match;
            }

            foreach (var descendant in child.FindVisualChildren<T>())
            {
                yield return descendant;
            }
        }
    }
}
