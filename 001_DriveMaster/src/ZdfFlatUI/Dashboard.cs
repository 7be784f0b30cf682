/*
 * The dial of the device status panel (ucDeviceStatus names it zdf:Dashboard in the namespace
 * ZdfFlatUI of this assembly): a 270-degree scale from 0 to Maximum with a needle at the size of Value
 * (a reverse speed turns it as far as a forward one) and the value written below, drawn plainly.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZdfFlatUI
{
    public class Dashboard : Control
    {
        /// <summary>
        /// Angles run clockwise from the +x axis because WPF's y axis points down, so 135° is lower
        /// left and 405° (45°) is lower right, which leaves the gap at the bottom.
        /// </summary>
        private const double StartAngle = 135, SweepAngle = 270;

        /// <summary>
        /// AffectsRender on both properties makes any change to Maximum or Value re-run OnRender.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(Dashboard), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(Dashboard), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The desired size is capped at 150×130, so an unbounded constraint gives exactly
            // 150×130.
            return new Size(Math.Min(constraint.Width, 150), Math.Min(constraint.Height, 130));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            // The radius fits the width and leaves room below the centre for text; for example,
            // 150×130 gives min(75, 76.5) − 6 = 69.
            double r = Math.Min(w / 2, h / 1.7) - 6;
            // A control too small for a positive radius draws nothing.
            if (r <= 0) return;
            // The centre sits r + 6 from the top, so the top of the arc keeps a 6-pixel margin.
            Point c = new Point(w / 2, r + 6);
            Pen scale = new Pen(Brushes.Gray, 2);

            // Scale arc with 10 ticks
            dc.DrawGeometry(null, scale, Arc(c, r, StartAngle, SweepAngle));
            for (int i = 0; i <= 10; i++)
            {
                // Ticks are 27° apart; i = 0, 5 and 10 draw long 10-pixel ticks and the rest draw
                // 5-pixel ticks.
                double a = StartAngle + SweepAngle * i / 10;
                dc.DrawLine(scale, PointAt(c, r, a), PointAt(c, r - (i % 5 == 0 ? 10 : 5), a));
            }

            // Needle at Value
            double part = Maximum > 0 ? Math.Abs(Value) / Maximum : 0;
            // The fraction is clamped to 0..1; with Maximum 100, Value 50 points straight up at
            // 270°, and Value −150 goes to full scale at 405°.
            double angle = StartAngle + SweepAngle * Math.Max(0, Math.Min(1, part));
            // The needle stops 14 pixels inside the arc, past the inner ends of the longest ticks.
            dc.DrawLine(new Pen(Brushes.OrangeRed, 2), c, PointAt(c, r - 14, angle));
            dc.DrawEllipse(Brushes.DimGray, null, c, 4, 4);

            // Value and range
            Brush fg = Foreground ?? Brushes.Black;
            // PixelsPerDip is passed to FormattedText so the text is scaled for the monitor's DPI.
            double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            FormattedText value = new FormattedText(Value.ToString("0.##", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 14, fg, dip);
            // The value text is centred horizontally, 0.35 r below the centre.
            dc.DrawText(value, new Point(c.X - value.Width / 2, c.Y + r * 0.35));
            FormattedText max = new FormattedText(Maximum.ToString("0.##", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, fg, dip);
            // The Maximum label is right-aligned just below the end of the scale.
            Point end = PointAt(c, r, StartAngle + SweepAngle);
            dc.DrawText(max, new Point(end.X - max.Width, end.Y + 2));
        }

        private static Point PointAt(Point c, double r, double angle)
        {
            double rad = angle * Math.PI / 180;
            return new Point(c.X + r * Math.Cos(rad), c.Y + r * Math.Sin(rad));
        }

        private static Geometry Arc(Point c, double r, double start, double sweep)
        {
            PathFigure figure = new PathFigure { StartPoint = PointAt(c, r, start) };
            // isLargeArc is sweep > 180, so it is true for the 270° scale; Clockwise matches
            // increasing angles in y-down coordinates.
            figure.Segments.Add(new ArcSegment(PointAt(c, r, start + sweep), new Size(r, r), 0, sweep > 180, SweepDirection.Clockwise, true));
            return new PathGeometry(new[] { figure });
        }
    }
}
