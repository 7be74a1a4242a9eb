/*
 * A GridSplitter that resizes a neighbouring row or column from mouse events on a transparent
 * adorner wider than itself, giving a grab area set by TargetBuffer (17 by default). Loaded must
 * run first: it places the adorner in the adorner layer and reads the splitter's Grid index, span
 * and parent Grid. After that, entering the area sets a resize cursor and pressing records the
 * screen point and captures the mouse. Each move then resizes by the distance since the last
 * point, and releasing the button ends capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class JetGridSplitter : GridSplitter
    {
        #region Constructor
        public JetGridSplitter() : base()
        {
            // The adorner receives the mouse events, so these handlers run for presses anywhere in
            // the wider buffer area.
            this.Adorner = new GridSplitterAdorner(this);
            this.Adorner.MouseEnter += Adorner_MouseEnter;
            this.Adorner.PreviewMouseLeftButtonDown += Adorner_PreviewMouseLeftButtonDown;
            this.Adorner.PreviewMouseMove += Adorner_PreviewMouseMove;
            this.Adorner.MouseLeave += Adorner_MouseLeave;

            this.Loaded += this.JetGridSplitter_Loaded;
        }
        #endregion

        #region Constants
        /// <summary>
        /// Width for columns or height for rows of the invisible grab area; the default 17.0 spans
        /// 8.5 units on each side of the splitter's left or top edge.
        /// </summary>
        public static readonly DependencyProperty TargetBufferProperty
            = DependencyProperty.Register("TargetBuffer", typeof(double), typeof(JetGridSplitter), new FrameworkPropertyMetadata(17.0, new PropertyChangedCallback(PropertyChanged)));
        #endregion

        #region Properties
        public double TargetBuffer
        {
            get { return (double)GetValue(TargetBufferProperty); }
            set { SetValue(TargetBufferProperty, value); }
        }

        private GridSplitterAdorner Adorner { get; set; }

        /// <summary>
        /// The splitter's Grid.Column or Grid.Row, read in Loaded according to ResizeDirection;
        /// GridSpan is read the same way.
        /// </summary>
        private Int32 GridLocation { get; set; }

        private Int32 GridSpan { get; set; }

        private Grid ParentGrid { get; set; }

        /// <summary>
        /// Last mouse point in screen coordinates; each move measures from it and then replaces it,
        /// so sizes change in increments.
        /// </summary>
        private Point MouseStartPoint { get; set; }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Clearing the application-wide cursor override restores normal cursor handling.
        /// </summary>
        private new void Adorner_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Continues only while the left button is down and the last recorded point, mapped back
        /// from the screen, still hits this splitter. Screen coordinates stay fixed while the
        /// splitter itself moves as the grid resizes.
        /// </summary>
        private new void Adorner_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.IsEnabled) { return; }

            if (this.InputHitTest(this.PointFromScreen(this.MouseStartPoint)) != null && e.LeftButton == MouseButtonState.Pressed)
            {
                var mousePosition = this.PointToScreen(e.GetPosition(this));

                // CurrentAndNext shrinks the definition at GridLocation + GridSpan; any other
                // mode grows the one at GridLocation - 1. Example: a column splitter in column 2
                // with span 1 shrinks column 3 in the first case and grows column 1 in the second.
                if (this.ResizeBehavior == GridResizeBehavior.CurrentAndNext)
                {
                    if (this.ResizeDirection == GridResizeDirection.Columns)
                    {
                        this.AdjustColumn(ParentGrid.ColumnDefinitions[this.GridLocation + this.GridSpan], mousePosition, true);
                    }
                    else if (this.ResizeDirection == GridResizeDirection.Rows)
                    {
                        this.AdjustRow(ParentGrid.RowDefinitions[this.GridLocation + this.GridSpan], mousePosition, true);
                    }
                }
                else
                {
                    if (this.ResizeDirection == GridResizeDirection.Columns)
                    {
                        this.AdjustColumn(ParentGrid.ColumnDefinitions[this.GridLocation - 1], mousePosition, false);
                    }
                    else if (this.ResizeDirection == GridResizeDirection.Rows)
                    {
                        this.AdjustRow(ParentGrid.RowDefinitions[this.GridLocation - 1], mousePosition, false);
                    }
                }

                this.MouseStartPoint = mousePosition;
            }
        }

        /// <summary>
        /// Records the start point and captures the mouse, so moves and the release still reach
        /// this splitter after the pointer leaves it.
        /// </summary>
        private new void Adorner_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsEnabled) { return; }

            this.MouseStartPoint = this.PointToScreen(e.GetPosition(this));
            CaptureMouse();
            this.Focus();
            Keyboard.Focus(this);
        }

        /// <summary>
        /// A release over the splitter and a release elsewhere during capture both end the drag
        /// through ReleaseMouse.
        /// </summary>
        private new void JetGridSplitter_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouse();
        }

        private new void MouseUpOutsideElement(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouse();
        }

        private new void Adorner_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.IsEnabled) { return; }

            // Horizontal arrows for column splitters, vertical for row splitters; the override
            // stays until MouseLeave clears it.
            Mouse.OverrideCursor = this.ResizeDirection == GridResizeDirection.Columns
                               ? Cursors.SizeWE
                               : Cursors.SizeNS;
        }

        /// <summary>
        /// A visual can have only one parent, so the adorner is taken out of any layer it joined on
        /// an earlier load before it is added to the current one. If no layer is found, the adorner
        /// is not shown and receives no presses.
        /// </summary>
        private new void JetGridSplitter_Loaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetParent(this.Adorner) is AdornerLayer oldLayer)
            {
                oldLayer.Remove(this.Adorner);
            }
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                layer.Add(this.Adorner);
            }

            this.GridLocation = this.ResizeDirection == GridResizeDirection.Columns
                    ? Convert.ToInt32(this.GetValue(Grid.ColumnProperty))
                    : Convert.ToInt32(this.GetValue(Grid.RowProperty));

            this.GridSpan = this.ResizeDirection == GridResizeDirection.Columns
                       ? Convert.ToInt32(this.GetValue(Grid.ColumnSpanProperty))
                       : Convert.ToInt32(this.GetValue(Grid.RowSpanProperty));

            // Only a Grid that is the direct logical parent is used; the move handler indexes its
            // row or column definitions.
            this.ParentGrid = this.Parent as Grid;
        }
        #endregion

        #region Property Changed Callbacks
        static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == TargetBufferProperty)
            {
                if (d is JetGridSplitter splitter)
                {
                    splitter.TargetBuffer = Convert.ToDouble(e.NewValue);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets a fixed pixel height from the current actual height, replacing any star or auto
        /// sizing. Example: ActualHeight 120 and a 15-unit downward move give 105 when shrinking or
        /// 135 when growing; results below 0 become 0.
        /// </summary>
        private void AdjustRow(RowDefinition row, Point currentPosition, Boolean shrink)
        {
            double increment = currentPosition.Y - this.MouseStartPoint.Y;
            row.Height = new GridLength(Math.Max(0, shrink ? row.ActualHeight - increment : row.ActualHeight + increment));
        }

        /// <summary>
        /// Same as AdjustRow along X, e.g. ActualWidth 200 and a 15-unit move right give 185 when
        /// shrinking or 215 when growing.
        /// </summary>
        private void AdjustColumn(ColumnDefinition column, Point currentPosition, Boolean shrink)
        {
            double increment = currentPosition.X - this.MouseStartPoint.X;
            column.Width = new GridLength(Math.Max(0, shrink ? column.ActualWidth - increment : column.ActualWidth + increment));
        }

        /// <summary>
        /// The outside-release handler covers a button release away from the splitter, which
        /// capture still routes here.
        /// </summary>
        private void CaptureMouse()
        {
            Mouse.Capture(this);
            Mouse.AddPreviewMouseUpOutsideCapturedElementHandler(this, this.MouseUpOutsideElement);
            this.PreviewMouseUp += JetGridSplitter_PreviewMouseUp;
        }

        /// <summary>
        /// Removes both handlers that CaptureMouse added, so repeated presses do not stack
        /// duplicate handlers.
        /// </summary>
        private void ReleaseMouse()
        {
            this.PreviewMouseUp -= JetGridSplitter_PreviewMouseUp;
            Mouse.RemovePreviewMouseUpOutsideCapturedElementHandler(this, MouseUpOutsideElement);
            Mouse.Capture(null);
        }
        #endregion

        #region Nested Classes
        private class GridSplitterAdorner : System.Windows.Documents.Adorner
        {
            private JetGridSplitter Splitter => this.AdornedElement as JetGridSplitter;

            public GridSplitterAdorner(JetGridSplitter adornedElement) : base(adornedElement)
            {

            }

            /// <summary>
            /// Draws a rectangle TargetBuffer wide (or high), centred on the splitter's left (or
            /// top) edge, e.g. from −8.5 to 8.5 for the default 17. A transparent brush, unlike no
            /// brush, is hit-testable, so this area receives mouse events.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                Rect renderRect = new Rect(this.AdornedElement.RenderSize);

                if (this.Splitter.ResizeDirection == GridResizeDirection.Columns)
                {
                    renderRect.Width = this.Splitter.TargetBuffer;
                    renderRect.X -= renderRect.Width / 2;
                }
                else
                {
                    renderRect.Height = this.Splitter.TargetBuffer;
                    renderRect.Y -= renderRect.Height / 2;
                }

                System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

                drawingContext.DrawRectangle(brush, null, renderRect);
            }
        }
        #endregion
    }
}
