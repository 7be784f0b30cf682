/*
 * The line chart of the error-compensation window: a title, a framed plot of each series' points
 * (x = DataPoint.Frequency, the position; y = DataPoint.Value), the x and y ranges written at the
 * frame (y in the DoubleToString format) and XLabel under the x axis. Setting ItemsSource redraws it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriveMaster.Src.ErrorCompensat
{
    public class DataPoint
    {
        public double Frequency { get; set; }
        public double Value { get; set; }
    }

    public class LineSeries
    {
        public ObservableCollection<DataPoint> MyData { get; set; } = new ObservableCollection<DataPoint>();
    }

    public class BasicChart : Control
    {
        private IEnumerable<LineSeries> _itemsSource;
        private string _chartTitle = "";
        private string _xLabel = "";
        private string _doubleToString = "N1";

        public IEnumerable<LineSeries> ItemsSource
        {
            get { return _itemsSource; }
            set { _itemsSource = value; InvalidateVisual(); }
        }

        public string ChartTitle
        {
            get { return _chartTitle; }
            set { _chartTitle = value; InvalidateVisual(); }
        }

        public string XLabel
        {
            get { return _xLabel; }
            set { _xLabel = value; InvalidateVisual(); }
        }

        /// <summary>
        /// Number format of the y values ("N0", "N1", "N3").
        /// </summary>
        public string DoubleToString
        {
            get { return _doubleToString; }
            set { _doubleToString = value; InvalidateVisual(); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, ActualWidth, ActualHeight));
            FormattedText title = Text(ChartTitle, 14);
            dc.DrawText(title, new Point((ActualWidth - title.Width) / 2, 4));

            // The left margin of 60 leaves room for the y range labels, and the bottom margin of
            // 40 leaves room for the x range and XLabel; Math.Max sets a side to zero when the
            // control is smaller than the margins, e.g. width 50 gives 50 - 60 - 15 < 0, so 0.
            const double left = 60, right = 15, bottom = 40;
            double top = 10 + title.Height;
            Rect plot = new Rect(left, top, Math.Max(0, ActualWidth - left - right), Math.Max(0, ActualHeight - top - bottom));
            dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), plot);
            FormattedText xLabel = Text(XLabel, 12);
            dc.DrawText(xLabel, new Point(plot.Left + (plot.Width - xLabel.Width) / 2, plot.Bottom + 20));

            // All series are flattened so they share one x range and one y range; a null
            // ItemsSource counts as no points.
            List<DataPoint> all = (ItemsSource ?? Enumerable.Empty<LineSeries>()).SelectMany(s => s.MyData).ToList();
            // With no points or a zero-sized plot only the background, title, frame and XLabel are
            // drawn, and the divisions below never run.
            if (all.Count == 0 || plot.Width == 0 || plot.Height == 0) return;
            double xMin = all.Min(p => p.Frequency), xMax = all.Max(p => p.Frequency);
            double yMin = all.Min(p => p.Value), yMax = all.Max(p => p.Value);
            // Equal min and max are widened by 1 on each side to keep the divisors nonzero, e.g.
            // every value 2.5 gives 1.5 to 3.5, so the points sit at half height.
            if (xMax == xMin) { xMin -= 1; xMax += 1; }
            if (yMax == yMin) { yMin -= 1; yMax += 1; }

            FormattedText t = Text(yMax.ToString(DoubleToString), 11);
            dc.DrawText(t, new Point(plot.Left - t.Width - 4, plot.Top - t.Height / 2));
            t = Text(yMin.ToString(DoubleToString), 11);
            dc.DrawText(t, new Point(plot.Left - t.Width - 4, plot.Bottom - t.Height / 2));
            t = Text(xMin.ToString("G"), 11);
            dc.DrawText(t, new Point(plot.Left, plot.Bottom + 2));
            t = Text(xMax.ToString("G"), 11);
            dc.DrawText(t, new Point(plot.Right - t.Width, plot.Bottom + 2));
            // The zero line is drawn only when the range crosses zero, e.g. yMin -2, yMax 6 and
            // height 200 place it 2 / 8 * 200 = 50 above the bottom.
            if (yMin < 0 && yMax > 0)
            {
                double y0 = plot.Bottom - (0 - yMin) / (yMax - yMin) * plot.Height;
                dc.DrawLine(new Pen(Brushes.LightGray, 1), new Point(plot.Left, y0), new Point(plot.Right, y0));
            }

            Pen line = new Pen(Brushes.SteelBlue, 1.5);
            // ItemsSource is not null here, because a null source gives no points and the method
            // has already returned.
            foreach (LineSeries series in ItemsSource)
            {
                // The y term is subtracted from plot.Bottom because WPF y grows downward, so
                // larger values are drawn higher.
                Point[] pts = series.MyData.Select(p => new Point(
                    plot.Left + (p.Frequency - xMin) / (xMax - xMin) * plot.Width,
                    plot.Bottom - (p.Value - yMin) / (yMax - yMin) * plot.Height)).ToArray();
                // Segments join points in the order of MyData, not in x order.
                for (int i = 1; i < pts.Length; i++) dc.DrawLine(line, pts[i - 1], pts[i]);
                foreach (Point p in pts) dc.DrawEllipse(Brushes.SteelBlue, null, p, 2, 2);
            }
        }

        /// <summary>
        /// Null text is drawn as an empty string, and the size in pixels follows the DPI of this
        /// control.
        /// </summary>
        private FormattedText Text(string text, double size)
        {
            return new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
