/*
 * Rebuilds the grid once at initialization so that each child gets its own star column, with an
 * Auto column holding a 4-wide splitter between each neighboring pair.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace TalbeTia.UI.Controls.Resizer
{
    /// <summary>
    /// Lays its children side by side in equal columns, with a splitter between each two so the
    /// user can drag their widths.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Resizer : Grid
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The children are copied first because the collection is cleared before they are
            // re-added; any earlier column definitions and column settings are replaced.
            var elements = Children.Cast<UIElement>().ToList();
            Children.Clear();
            ColumnDefinitions.Clear();
            foreach (var element in elements)
            {
                // With three children the columns are star, splitter, star, splitter, star, and
                // the children land in columns 0, 2 and 4. No children leaves the grid empty.
                if (ColumnDefinitions.Count > 0)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    var splitter = new GridSplitter { Width = 4, HorizontalAlignment = HorizontalAlignment.Stretch, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
                    SetColumn(splitter, ColumnDefinitions.Count - 1);
                    Children.Add(splitter);
                }

                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                SetColumn(element, ColumnDefinitions.Count - 1);
                Children.Add(element);
            }
        }
    }
}
