/*
 * Lets the user reorder IOrderedSchemaObject items with Shift+Up/Shift+Down or by drag and drop.
 * Positions are treated as 1-based: the item at list index i is expected to hold Position i + 1.
 * The ListBox template part is kept sorted by Position, so every move rewrites Position values and
 * then re-applies that sort. A drag starts in PreviewMouseMove with the dragged item's Position as
 * an Int32 payload; DragOver moves a floating image, auto-scrolls and marks the drop target with a
 * line, and Drop shifts the items in between.
 */
using TalbeTia.UI.Adorners;
using TalbeTia.UI.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TalbeTia.UI.Controls
{
    [TemplatePart(Name = "PART_OrderedItems", Type = typeof(ListBox))]
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class ItemReorderList : UserControl
    {
        #region Constructor

        /// <summary>
        /// Drags are allowed from the start; Drop clears CanDrop only while it rewrites positions.
        /// </summary>
        public ItemReorderList()
        {
            this.InitializeComponent();
            this.CanDrop = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Registered with no metadata, so ItemsSource and Placeholder default to null and
        /// ShowPlaceholder to false.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<IOrderedSchemaObject>), typeof(ItemReorderList));
        [Bindable(true)]
        public IEnumerable<IOrderedSchemaObject> ItemsSource
        {
            get { return this.GetValue(ItemReorderList.ItemsSourceProperty) as IEnumerable<IOrderedSchemaObject>; }
            set { this.SetValue(ItemReorderList.ItemsSourceProperty, value); }
        }

        public static DependencyProperty ShowPlaceholderProperty = DependencyProperty.Register("ShowPlaceholder", typeof(bool), typeof(ItemReorderList));
        [Bindable(true)]
        public bool ShowPlaceholder
        {
            get { return (bool)this.GetValue(ItemReorderList.ShowPlaceholderProperty); }
            set { this.SetValue(ItemReorderList.ShowPlaceholderProperty, value); }
        }

        public static DependencyProperty PlaceholderProperty = DependencyProperty.Register("Placeholder", typeof(string), typeof(ItemReorderList));
        [Bindable(true)]
        public string Placeholder
        {
            get { return (string)this.GetValue(ItemReorderList.PlaceholderProperty); }
            set { this.SetValue(ItemReorderList.PlaceholderProperty, value); }
        }

        /// <summary>
        /// Floating image of the dragged item; set when a drag starts and cleared by RemoveAdorner.
        /// </summary>
        private DragAdorner DragAdorner { get; set; }

        /// <summary>
        /// Recorded on every left-button press so PreviewMouseMove can tell a drag from a click
        /// using the system drag thresholds.
        /// </summary>
        private Point DragStartPoint { get; set; }

        /// <summary>
        /// False while Drop is rewriting positions, which makes PreviewMouseMove ignore mouse
        /// movement during that time.
        /// </summary>
        private Boolean CanDrop { get; set; }

        private System.Windows.Controls.ListBox myOrderedItemsList;
        /// <summary>
        /// Looked up lazily from the template and cached once found; until the template is applied
        /// it stays null, which PreviewKeyDown checks for.
        /// </summary>
        private System.Windows.Controls.ListBox OrderItemsList
        {
            get
            {
                if (myOrderedItemsList == null)
                {
                    myOrderedItemsList = this.GetTemplateChild("PART_OrderedItems") as ListBox;
                }
                return myOrderedItemsList;
            }

        }

        private Boolean DraggedOff { get; set; }

        private System.Windows.Documents.AdornerLayer myAdornerLayer;
        /// <summary>
        /// The adorner layer above this control, cached after the first lookup; it hosts the
        /// floating drag image.
        /// </summary>
        private System.Windows.Documents.AdornerLayer AdornerLayer
        {
            get
            {
                if (myAdornerLayer == null)
                {
                    myAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this);
                }
                return myAdornerLayer;
            }
        }

        /// <summary>
        /// The list item that last received the drop-position line, kept so
        /// RemoveDropLocationAdorner can clear it on the next DragOver or when the drag ends.
        /// </summary>
        private ListBoxItem AdornedDropLocationItem { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clearing and re-adding the Position sort makes the items view re-sort after Position
        /// values change, which restores the order that the index arithmetic in the key and drop
        /// handlers relies on.
        /// </summary>
        private void UpdateItemOrder()
        {
            OrderItemsList?.Items.SortDescriptions.Clear();
            OrderItemsList?.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Position", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Measures each realized item container in this control's coordinates and returns the one
        /// nearest the point by DistanceFrom. Items with no generated container are skipped, ties
        /// keep the earlier item, and the result is null when no container exists.
        /// </summary>
        private FrameworkElement FindClosestItem(Point point)
        {
            Visual item = null;
            double? distance = null;

            for (int i = 0; i < OrderItemsList.Items.Count; i++)
            {
                if (OrderItemsList.ItemContainerGenerator.ContainerFromItem(OrderItemsList.Items[i]) is Visual child)
                {
                    GeneralTransform transform = child.TransformToAncestor(this);
                    Rect elementBounds = VisualTreeHelper.GetDescendantBounds(child);
                    Rect itemBounds = transform.TransformBounds(elementBounds);

                    double thisDistance = this.DistanceFrom(itemBounds, point);

                    if (distance == null || thisDistance < distance)
                    {
                        item = child;
                        distance = thisDistance;
                    }
                }
            }

            return item as FrameworkElement;
        }

        /// <summary>
        /// Returns the distance to the nearest edge when the point is inside, the gap along one
        /// axis when the point lies within the rectangle's span on the other axis, and otherwise
        /// the straight-line distance to the nearest corner. Example: bounds (0,0,100,20) and point
        /// (150,30) give edge gaps 50 and 10, so the result is √(2500+100) ≈ 51.
        /// </summary>
        private double DistanceFrom(Rect bounds, Point point)
        {
            bool xIsInBounds = (point.X > bounds.X && point.X < bounds.X + bounds.Width);
            bool yIsInBounds = (point.Y > bounds.Y && point.Y < bounds.Y + bounds.Height);

            double leftDifference = Math.Abs(bounds.X - point.X);
            double rightDifference = Math.Abs((bounds.X + bounds.Width) - point.X);
            double topDifference = Math.Abs(bounds.Y - point.Y);
            double bottomDifference = Math.Abs((bounds.Y + bounds.Height) - point.Y);

            // The gaps are rounded to whole numbers, so items whose distances differ by less than
            // one unit can compare equal.
            int horizontalMinDifference = Convert.ToInt32(Math.Min(leftDifference, rightDifference));
            int verticalMinDifference = Convert.ToInt32(Math.Min(topDifference, bottomDifference));

            // Inside the rectangle the nearer edge gap wins, e.g. point (30,5) in (0,0,100,20)
            // gives min(30,5) = 5.
            if (xIsInBounds && yIsInBounds)
            {
                return Math.Min(horizontalMinDifference, verticalMinDifference);
            }
            if (xIsInBounds)
            {
                return Convert.ToDouble(verticalMinDifference);
            }
            if (yIsInBounds)
            {
                return Convert.ToDouble(horizontalMinDifference);
            }
            return Math.Sqrt(Math.Pow(horizontalMinDifference, 2) + Math.Pow(verticalMinDifference, 2));
        }

        /// <summary>
        /// Takes the drag image out of the layer and drops the reference, so later DragOver and
        /// DragEnter calls leave it alone.
        /// </summary>
        private void RemoveAdorner()
        {
            if (DragAdorner != null)
            {
                AdornerLayer.Remove(DragAdorner);
                DragAdorner = null;
            }
        }

        private void AddAdorner()
        {
            if (DragAdorner != null)
            {
                AdornerLayer.Add(DragAdorner);
            }
        }

        /// <summary>
        /// Draws a line on the item under the pointer, or on the nearest item when the pointer is
        /// between or beyond items. No line is drawn when that item holds the dragged Position. The
        /// line goes on the item's top edge, except when the nearest item is the last one, where it
        /// goes on the bottom edge.
        /// </summary>
        private void AddDropLocationAdorner(Point position, int draggedItemPosition)
        {
            Boolean useClosestItem = false;

            this.AdornedDropLocationItem = this.GetElementContainingPoint<ListBoxItem>(position);

            if (this.AdornedDropLocationItem == null)
            {
                AdornedDropLocationItem = this.FindClosestItem(position) as ListBoxItem;
                useClosestItem = true;
            }

            IOrderedSchemaObject sourceItem = this.AdornedDropLocationItem.DataContext as IOrderedSchemaObject;

            if (draggedItemPosition != sourceItem.Position)
            {
                // Only the closest-item fallback can place the line at the bottom; hovering
                // directly over the last item still marks its top.
                if (useClosestItem && AdornedDropLocationItem.DataContext == OrderItemsList.Items[OrderItemsList.Items.Count - 1])
                {
                    System.Windows.Documents.AdornerLayer adornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(AdornedDropLocationItem);
                    adornerLayer.Add(new DropLocationAdorner(AdornedDropLocationItem, DropLocation.Bottom, this.FindResource("DanubeBlueBrush") as Brush));
                }
                else
                {
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AdornedDropLocationItem);
                    adornerLayer.Add(new DropLocationAdorner(AdornedDropLocationItem, DropLocation.Top, this.FindResource("DanubeBlueBrush") as Brush));
                }
            }
        }

        /// <summary>
        /// Removes every adorner on the tracked item from its layer, not only the drop line.
        /// </summary>
        private void RemoveDropLocationAdorner()
        {
            if (AdornedDropLocationItem != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(AdornedDropLocationItem);
                if (adornerLayer != null)
                {
                    var adorners = adornerLayer.GetAdorners(AdornedDropLocationItem);
                    if (adorners != null)
                    {
                        foreach (var adorner in adorners)
                        {
                            adornerLayer.Remove(adorner);
                        }
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Shift+Up and Shift+Down swap the current item with its neighbour by rewriting both
        /// Positions and re-sorting. Index is the 0-based current position, so for index 3 moving
        /// up, the current item gets Position 3 and the item above gets 4. The key is marked
        /// handled even at the first or last item, so the ListBox does not also move the selection.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (OrderItemsList == null) { return; }

            if (e.Key == Key.Up && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                int index = OrderItemsList.Items.CurrentPosition;

                if (index > 0)
                {
                    IOrderedSchemaObject orderItem = OrderItemsList.Items.GetItemAt(index - 1) as IOrderedSchemaObject;
                    IOrderedSchemaObject currentItem = OrderItemsList.Items.CurrentItem as IOrderedSchemaObject;

                    currentItem.Position = index;
                    orderItem.Position = index + 1;

                    this.UpdateItemOrder();
                    OrderItemsList.ScrollIntoView(currentItem);
                }

                e.Handled = true;
            }

            else if (e.Key == Key.Down && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                // Moving down from index 3 gives the current item Position 5 and the item below
                // Position 4.
                int index = OrderItemsList.Items.CurrentPosition;

                if (index < OrderItemsList.Items.Count - 1)
                {
                    IOrderedSchemaObject orderItem = OrderItemsList.Items.GetItemAt(index + 1) as IOrderedSchemaObject;
                    IOrderedSchemaObject currentItem = OrderItemsList.Items.CurrentItem as IOrderedSchemaObject;

                    currentItem.Position = index + 2;
                    orderItem.Position = index + 1;

                    this.UpdateItemOrder();
                    OrderItemsList.ScrollIntoView(currentItem);
                }

                e.Handled = true;
            }
        }

        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            if (this.DragAdorner != null)
            {
                // Offsets are in this control's coordinates, matching the layer the drag image was
                // added to.
                this.DragAdorner.LeftOffset = e.GetPosition(this).X;
                this.DragAdorner.TopOffset = e.GetPosition(this).Y;
            }

            // Within 10 units of the control's top or bottom edge, each DragOver event scrolls the
            // first ScrollViewer inside the list by 10 units.
            int scrollMargin = 10;

            Point mousePosition = e.GetPosition(this);


            var scrollViewer = OrderItemsList
              .FindVisualChildren<ScrollViewer>()
              .FirstOrDefault();


            if (mousePosition.Y < scrollMargin)
            {
                scrollViewer?.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 10);
            }
            else if (mousePosition.Y > this.ActualHeight - scrollMargin)
            {
                scrollViewer?.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 10);
            }

            // The old line is cleared before a new one is drawn, so only one item carries it; a
            // drag without an Int32 payload shows no line.
            this.RemoveDropLocationAdorner();
            if (e.Data.GetData(typeof(Int32)) is int draggedItemPosition)
            {
                this.AddDropLocationAdorner(e.GetPosition(this), draggedItemPosition);
            }
        }

        /// <summary>
        /// Applies a move only when Move is among the allowed effects. The dragged item is found at
        /// index Position − 1, takes the target's Position, and the items between shift one step
        /// toward the gap it left.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            if ((e.Effects & DragDropEffects.Move) == DragDropEffects.Move)
            {
                this.CanDrop = false;
                try
                {
                    if (!(e.Data.GetData(typeof(Int32)) is int draggedItemPosition)) { return; }

                    if (this.InputHitTest(e.GetPosition(this)) is FrameworkElement element)
                    {
                        IOrderedSchemaObject targetDropItem = element.DataContext as IOrderedSchemaObject;

                        if (targetDropItem == null)
                        {
                            targetDropItem = FindClosestItem(e.GetPosition(this))?.DataContext as IOrderedSchemaObject;
                        }

                        if (targetDropItem != null)
                        {
                            IOrderedSchemaObject sourceItem = OrderItemsList.Items[draggedItemPosition - 1] as IOrderedSchemaObject;

                            int targetPosition = targetDropItem.Position;
                            int sourcePosition = sourceItem.Position;

                            // Moving up, e.g. source 5 to target 2: indices 1 to 4 (Positions 2 to
                            // 5) are each raised by one, the source included, and the source is
                            // then set to 2, leaving 3, 4 and 5 for the items it passed.
                            if (targetPosition < sourcePosition)
                            {
                                for (int i = targetPosition - 1; i < sourcePosition; i++)
                                {
                                    IOrderedSchemaObject listItem = OrderItemsList.Items[i] as IOrderedSchemaObject;

                                    if (listItem != null)
                                    {
                                        listItem.Position = listItem.Position + 1;
                                    }
                                }
                            }

                            else if (targetPosition > sourcePosition)
                            {
                                // Moving down, e.g. source 2 to target 5: indices 1 to 4
                                // (Positions 2 to 5) each drop by one, the source included, and
                                // the source then gets 5, leaving 2, 3 and 4 for the items it
                                // passed.
                                for (int i = sourcePosition - 1; i < targetPosition; i++)
                                {
                                    IOrderedSchemaObject listItem = OrderItemsList.Items[i] as IOrderedSchemaObject;

                                    if (listItem != null)
                                    {
                                        listItem.Position = listItem.Position - 1;
                                    }
                                }
                            }

                            sourceItem.Position = targetPosition;

                            this.UpdateItemOrder();
                        }
                    }
                }
                finally
                {
                    // Runs on the early return too, so drags are re-enabled and the drag image is
                    // removed however Drop ends.
                    this.CanDrop = true;
                    this.RemoveAdorner();
                }
            }

        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragStartPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Starts a drag once the pointer, with the left button held, has moved beyond the system
        /// drag distance from the press point over an element whose DataContext is an
        /// IOrderedSchemaObject.
        /// </summary>
        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || !CanDrop)
            {
                return;
            }

            Point position = e.GetPosition(this);


            if (this.InputHitTest(position) is FrameworkElement element)
            {

                if ((Math.Abs(position.X - DragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - DragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance) &&
                    element.DataContext is IOrderedSchemaObject sourceItem)
                {
                    ListBoxItem elementItem = element.FindParent<ListBoxItem>();

                    // Create the drag-rendered image that follows the mouse cursor during drag/drop operation.
                    DropShadowEffect effect = new DropShadowEffect() { BlurRadius = 2, ShadowDepth = 2, Direction = 270, Color = (Color)this.FindResource("Black50Percent") };
                    DragAdorner = new DragAdorner(this, elementItem, true, 1.0, effect, true, 3.0);

                    this.AddAdorner();

                    // DoDragDrop blocks until the drop finishes or is cancelled, and the payload
                    // is the item's Position, which DragOver and Drop read back as an Int32. The
                    // cleanup below runs whether or not a drop happened.
                    DragDrop.DoDragDrop(element, sourceItem.Position, DragDropEffects.Move);

                    this.RemoveDropLocationAdorner();
                    this.RemoveAdorner();
                }
            }
        }

        /// <summary>
        /// Puts the drag image back into the layer if DragLeave removed it, checking first so it is
        /// never added twice.
        /// </summary>
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            if (DragAdorner != null)
            {
                Boolean dragAdornerIsInLayer = false;

                var adorners = AdornerLayer.GetAdorners(this);
                if (adorners != null)
                {
                    foreach (var adorner in adorners)
                    {
                        if (adorner == DragAdorner)
                        {
                            dragAdornerIsInLayer = true;
                            break;
                        }
                    }
                }

                if (!dragAdornerIsInLayer)
                {
                    AdornerLayer.Add(DragAdorner);
                }
            }
        }

        /// <summary>
        /// DragLeave also arrives as the pointer crosses between child elements inside the control,
        /// so the image and line are removed only when the pointer is outside the control's bounds.
        /// </summary>
        private void UserControl_DragLeave(object sender, DragEventArgs e)
        {
            if (DragAdorner != null)
            {
                Point position = e.GetPosition(this);

                if (position.X < 0 || position.X > this.ActualWidth || position.Y < 0 || position.Y > this.ActualHeight)
                {
                    AdornerLayer.Remove(DragAdorner);
                    RemoveDropLocationAdorner();
                }
            }
        }

        

        #endregion

        #region Nested Types

        /// <summary>
        /// Draws a 3-unit line in the given brush along the top or bottom edge of the adorned item,
        /// using a Border sized to the item's render size as its only visual child.
        /// </summary>
        private class DropLocationAdorner : Adorner
        {
            protected override int VisualChildrenCount => 1;

            private Border Border { get; set; }

            public DropLocationAdorner(UIElement adornedElement, DropLocation location, Brush locationBrush) : base(adornedElement)
            {
                this.Border = new Border() { BorderBrush = locationBrush };

                switch (location)
                {
                    case DropLocation.Top:
                        this.Border.BorderThickness = new Thickness(0, 3, 0, 0);
                        break;
                    case DropLocation.Bottom:
                        this.Border.BorderThickness = new Thickness(0, 0, 0, 3);
                        break;
                }
            }

            protected override Visual GetVisualChild(int index)
            {
                return this.Border;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                this.Border.Measure(this.AdornedElement.RenderSize);
                return this.AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                Border.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }

        private enum DropLocation { Top, Bottom }

        #endregion

    }
}
