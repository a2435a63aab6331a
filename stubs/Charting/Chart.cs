// Stand-in for the WinForms chart control (System.Windows.Forms.DataVisualization.Charting), whose
// Mono build throws from ChartAreas.Add. Only what Form1 and its designer call: chart areas,
// legends, line series of points (an empty point leaves a gap), painted with GDI+ with axes and a
// legend.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Line
    }

    public class ChartArea
    {
        public string Name { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public double XValue { get; set; }
        public double YValue { get; set; }
        public bool IsEmpty { get; set; }
    }

    /// <summary>
    /// A list that tells its owner chart to repaint when it changes.
    /// </summary>
    public class ChartCollection<T> : Collection<T>
    {
        internal Action Changed;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke();
        }
    }

    public class DataPointCollection : ChartCollection<DataPoint>
    {
    }

    public class Series
    {
        public Series()
        {
            Points = new DataPointCollection();
            ChartType = SeriesChartType.Line;
        }

        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public SeriesChartType ChartType { get; set; }
        public DataPointCollection Points { get; }
    }

    public class SeriesCollection : ChartCollection<Series>
    {
        /// <summary>
        /// The series with this name, or an exception when there is none.
        /// </summary>
        public Series this[string name]
        {
            get
            {
                Series s = this.FirstOrDefault(x => x.Name == name);
                if (s == null)
                {
                    throw new ArgumentException($"A chart element with the name '{name}' could not be found in the 'SeriesCollection'.");
                }
                return s;
            }
        }

        protected override void InsertItem(int index, Series item)
        {
            // Points added to a series later also repaint the chart.
            item.Points.Changed = Changed;
            base.InsertItem(index, item);
        }
    }

    public class ChartAreaCollection : ChartCollection<ChartArea>
    {
    }

    public class LegendCollection : ChartCollection<Legend>
    {
    }

    public class Chart : Control, ISupportInitialize
    {
        private static readonly Color[] palette =
        {
            Color.RoyalBlue, Color.OrangeRed, Color.ForestGreen, Color.DarkViolet, Color.Goldenrod,
            Color.DeepSkyBlue, Color.Crimson, Color.Olive, Color.SaddleBrown, Color.Teal
        };

        private bool initializing;

        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White;
            ChartAreas = new ChartAreaCollection { Changed = changed };
            Legends = new LegendCollection { Changed = changed };
            Series = new SeriesCollection { Changed = changed };
        }

        public ChartAreaCollection ChartAreas { get; }
        public LegendCollection Legends { get; }
        public SeriesCollection Series { get; }

        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
            Invalidate();
        }

        private void changed()
        {
            if (!initializing)
            {
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.Clear(BackColor);

            var shown = Series.Where(s => ChartAreas.Any(a => a.Name == s.ChartArea) || s.ChartArea == null).ToList();
            var points = shown.SelectMany(s => s.Points).Where(p => !p.IsEmpty).ToList();

            // Legend on the right, one row per series that names a legend.
            var legendSeries = shown.Where(s => Legends.Count > 0 && (s.Legend == null || Legends.Any(l => l.Name == s.Legend))).ToList();
            float legendWidth = 0;
            foreach (var s in legendSeries)
            {
                legendWidth = Math.Max(legendWidth, g.MeasureString(s.Name ?? "", Font).Width + 30);
            }

            RectangleF plot = new RectangleF(60, 10, Width - 80 - legendWidth, Height - 40);
            if (plot.Width <= 10 || plot.Height <= 10)
            {
                return;
            }

            double minX = 0, maxX = 1, minY = 0, maxY = 1;
            if (points.Count > 0)
            {
                minX = points.Min(p => p.XValue);
                maxX = points.Max(p => p.XValue);
                minY = Math.Min(0, points.Min(p => p.YValue));
                maxY = points.Max(p => p.YValue);
            }
            if (maxX <= minX)
            {
                maxX = minX + 1;
            }
            if (maxY <= minY)
            {
                maxY = minY + 1;
            }

            Func<double, float> px = x => (float)(plot.Left + (x - minX) / (maxX - minX) * plot.Width);
            Func<double, float> py = y => (float)(plot.Bottom - (y - minY) / (maxY - minY) * plot.Height);

            // Axes with five labelled ticks each.
            using (var axisPen = new Pen(Color.Black))
            using (var gridPen = new Pen(Color.Gainsboro))
            {
                for (int i = 0; i <= 4; i++)
                {
                    double xv = minX + (maxX - minX) * i / 4;
                    double yv = minY + (maxY - minY) * i / 4;
                    g.DrawLine(gridPen, px(xv), plot.Top, px(xv), plot.Bottom);
                    g.DrawLine(gridPen, plot.Left, py(yv), plot.Right, py(yv));
                    string xs = xv.ToString("G4");
                    string ys = yv.ToString("G4");
                    SizeF xsz = g.MeasureString(xs, Font);
                    SizeF ysz = g.MeasureString(ys, Font);
                    g.DrawString(xs, Font, Brushes.Black, px(xv) - xsz.Width / 2, plot.Bottom + 3);
                    g.DrawString(ys, Font, Brushes.Black, plot.Left - ysz.Width - 3, py(yv) - ysz.Height / 2);
                }
                g.DrawLine(axisPen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                g.DrawLine(axisPen, plot.Left, plot.Top, plot.Left, plot.Bottom);
            }

            for (int i = 0; i < shown.Count; i++)
            {
                using (var pen = new Pen(palette[i % palette.Length], 2))
                {
                    PointF? prev = null;
                    foreach (DataPoint p in shown[i].Points)
                    {
                        if (p.IsEmpty)
                        {
                            // An empty point breaks the line.
                            prev = null;
                            continue;
                        }
                        var pt = new PointF(px(p.XValue), py(p.YValue));
                        if (prev != null && shown[i].ChartType == SeriesChartType.Line)
                        {
                            g.DrawLine(pen, prev.Value, pt);
                        }
                        else
                        {
                            g.FillRectangle(pen.Brush, pt.X - 1.5f, pt.Y - 1.5f, 3, 3);
                        }
                        prev = pt;
                    }
                }
            }

            float ly = plot.Top;
            foreach (var s in legendSeries)
            {
                int index = shown.IndexOf(s);
                using (var brush = new SolidBrush(palette[index % palette.Length]))
                {
                    g.FillRectangle(brush, plot.Right + 15, ly + 4, 12, 8);
                }
                g.DrawString(s.Name ?? "", Font, Brushes.Black, plot.Right + 30, ly);
                ly += Font.Height + 4;
            }
        }
    }
}
