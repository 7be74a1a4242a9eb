using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace TalbeTia.UI.Adorners
{
    /// <summary>
    /// The image of a dragged element that follows the pointer over the owner. Its top-left corner
    /// sits at (LeftOffset, TopOffset) in the owner's coordinates.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class DragAdorner : Adorner
    {
        private readonly UIElement myChild;
        private double myLeftOffset;
        private double myTopOffset;

        /// <param name="owner">The element whose adorner layer shows the image.</param>
        /// <param name="adornElement">The dragged element.</param>
        /// <param name="useVisualBrush">Paint a snapshot of the element rather than the element itself.</param>
        /// <param name="opacity">Opacity of the image.</param>
        /// <param name="effect">Effect such as a drop shadow, or null.</param>
        /// <param name="roundCorners">Round the snapshot's corners.</param>
        /// <param name="cornerRadius">Radius of the rounded corners.</param>
        public DragAdorner(UIElement owner, UIElement adornElement, bool useVisualBrush, double opacity, Effect effect, bool roundCorners, double cornerRadius)
            : base(owner)
        {
            IsHitTestVisible = false;
            if (useVisualBrush)
            {
                myChild = new Rectangle
                {
                    Width = adornElement.RenderSize.Width,
                    Height = adornElement.RenderSize.Height,
                    Fill = new VisualBrush(adornElement) { Opacity = opacity },
                    RadiusX = roundCorners ? cornerRadius : 0,
                    RadiusY = roundCorners ? cornerRadius : 0,
                    Effect = effect
                };
            }
            else
            {
                myChild = adornElement;
                myChild.Opacity = opacity;
                myChild.Effect = effect;
            }
            AddVisualChild(myChild);
        }

        public double LeftOffset
        {
            get => myLeftOffset;
            set
            {
                myLeftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get => myTopOffset;
            set
            {
                myTopOffset = value;
                UpdatePosition();
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => myChild;

        protected override Size MeasureOverride(Size constraint)
        {
            myChild.Measure(constraint);
            return myChild.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            myChild.Arrange(new Rect(myChild.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(myLeftOffset, myTopOffset));
            return result;
        }

        private void UpdatePosition()
        {
            (Parent as AdornerLayer)?.Update(AdornedElement);
        }
    }
}
