// Stand-in for the Blend SDK's Microsoft.Expression.Drawing (Arc shape), which NuGet does not serve.
// Only what the callers' XAML sets: StartAngle, EndAngle, ArcThickness, ArcThicknessUnit.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Media")]

namespace Microsoft.Expression.Media
{
    public enum UnitType
    {
        Pixel,
        Percent
    }
}

namespace Microsoft.Expression.Shapes
{
    using Microsoft.Expression.Media;

    /// <summary>A ring segment from StartAngle to EndAngle (degrees, clockwise from the top).</summary>
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = Register(nameof(StartAngle), typeof(double), 0d);
        public static readonly DependencyProperty EndAngleProperty = Register(nameof(EndAngle), typeof(double), 90d);
        public static readonly DependencyProperty ArcThicknessProperty = Register(nameof(ArcThickness), typeof(double), 0d);
        public static readonly DependencyProperty ArcThicknessUnitProperty = Register(nameof(ArcThicknessUnit), typeof(UnitType), UnitType.Pixel);

        public double StartAngle { get => (double)GetValue(StartAngleProperty); set => SetValue(StartAngleProperty, value); }
        public double EndAngle { get => (double)GetValue(EndAngleProperty); set => SetValue(EndAngleProperty, value); }
        public double ArcThickness { get => (double)GetValue(ArcThicknessProperty); set => SetValue(ArcThicknessProperty, value); }
        public UnitType ArcThicknessUnit { get => (UnitType)GetValue(ArcThicknessUnitProperty); set => SetValue(ArcThicknessUnitProperty, value); }

        private static DependencyProperty Register(string name, Type type, object defaultValue) =>
            DependencyProperty.Register(name, type, typeof(Arc), new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        protected override Geometry DefiningGeometry
        {
            get
            {
                var width = double.IsNaN(Width) ? ActualWidth : Width;
                var height = double.IsNaN(Height) ? ActualHeight : Height;
                var outer = Math.Max(0, Math.Min(width, height) / 2);
                var thickness = ArcThicknessUnit == UnitType.Percent ? outer * ArcThickness : ArcThickness;
                var inner = Math.Max(0, outer - thickness);
                var center = new Point(width / 2, height / 2);
                var sweep = Math.Min(359.999, Math.Abs(EndAngle - StartAngle));
                var start = Math.Min(StartAngle, EndAngle);

                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(At(center, outer, start), true, true);
                    context.ArcTo(At(center, outer, start + sweep), new Size(outer, outer), 0, sweep > 180, SweepDirection.Clockwise, true, false);
                    context.LineTo(At(center, inner, start + sweep), true, false);
                    context.ArcTo(At(center, inner, start), new Size(inner, inner), 0, sweep > 180, SweepDirection.Counterclockwise, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private static Point At(Point center, double radius, double degrees)
        {
            var radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }
    }
}
