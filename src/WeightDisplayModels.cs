/*
 * Holds a row model for listing weights and a drawable that paints weight history as a line chart
 * on a MAUI canvas. The drawable maps the points, in the order given, into the padded chart area,
 * then draws grid lines, a filled area, the line, a dot per point, a larger dot on the last point,
 * and the first and last dates. The dark flag only chooses the colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Graphics;

namespace Calorie_Counter
{
    /// <summary>
    /// Row data for a weight list; nothing here fills DiffText or DiffColor, which start empty and
    /// gray.
    /// </summary>
    public class WeightDisplayEntry
    {
        public DateTime Date { get; set; }
        public double Weight { get; set; }
        public string DiffText { get; set; } = "";
        public Color DiffColor { get; set; } = Colors.Gray;
    }

    public class WeightChartDrawable : IDrawable
    {
        private readonly List<(DateTime Date, double Weight)> _points;
        private readonly bool _isDark;

        public WeightChartDrawable(List<(DateTime Date, double Weight)> points, bool isDark)
        {
            _points = points;
            _isDark = isDark;
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // Fewer than two points draws nothing, which also keeps the division by Count - 1
            // below from dividing by zero.
            if (_points.Count < 2) return;

            float leftPad = 8, rightPad = 8, topPad = 8, bottomPad = 20;
            float chartW = dirtyRect.Width - leftPad - rightPad;
            float chartH = dirtyRect.Height - topPad - bottomPad;

            double minW = _points.Min(p => p.Weight);
            double maxW = _points.Max(p => p.Weight);
            double range = maxW - minW;

            // A spread under 1 is widened to 1, so equal weights still get a nonzero range.
            // Example: all points at 70 give 69.5 to 70.5, and the 15% pad then makes 69.35 to
            // 70.65.
            if (range < 1)
            {
                minW -= 0.5;
                maxW += 0.5;
                range = maxW - minW;
            }

            // Add 15% vertical padding so the line never touches the edges
            double pad = range * 0.15;
            minW -= pad;
            maxW += pad;
            range = maxW - minW;

            var screenPts = new PointF[_points.Count];
            for (int i = 0; i < _points.Count; i++)
            {
                // Points are spaced evenly by index, not by date gap, and y is inverted so heavier
                // weights sit higher. Example: with 69.35 to 70.65, chartH 100 and weight 70, y =
                // 8 + 0.5 × 100 = 58.
                float x = leftPad + (float)i / (_points.Count - 1) * chartW;
                float y = topPad + (float)((maxW - _points[i].Weight) / range) * chartH;
                screenPts[i] = new PointF(x, y);
            }

            // Grid lines
            var gridColor = _isDark
                ? Color.FromArgb("#2C2C2E")
                : Color.FromArgb("#E5E5EA");
            canvas.StrokeColor = gridColor;
            canvas.StrokeSize = 1f;
            // Draws four lines, at 0, 1/3, 2/3 and the full chart height.
            for (int g = 0; g <= 3; g++)
            {
                float y = topPad + (float)g / 3 * chartH;
                canvas.DrawLine(leftPad, y, leftPad + chartW, y);
            }

            // Fill area under the line
            var fillColor = _isDark
                ? Color.FromArgb("#0A84FF").WithAlpha(0.15f)
                : Color.FromArgb("#007AFF").WithAlpha(0.1f);
            var lineColor = _isDark
                ? Color.FromArgb("#0A84FF")
                : Color.FromArgb("#007AFF");

            // The path drops from the first and last points to the chart bottom and closes along
            // it, so the fill covers only the area under the line.
            var fillPath = new PathF();
            fillPath.MoveTo(screenPts[0].X, topPad + chartH);
            fillPath.LineTo(screenPts[0].X, screenPts[0].Y);
            for (int i = 1; i < screenPts.Length; i++)
                fillPath.LineTo(screenPts[i].X, screenPts[i].Y);
            fillPath.LineTo(screenPts[screenPts.Length - 1].X, topPad + chartH);
            fillPath.Close();

            canvas.FillColor = fillColor;
            canvas.FillPath(fillPath);

            // Line
            canvas.StrokeColor = lineColor;
            canvas.StrokeSize = 2f;
            canvas.StrokeLineCap = LineCap.Round;
            canvas.StrokeLineJoin = LineJoin.Round;
            for (int i = 0; i < screenPts.Length - 1; i++)
            {
                canvas.DrawLine(screenPts[i].X, screenPts[i].Y, screenPts[i + 1].X, screenPts[i + 1].Y);
            }

            // Dots on each point
            canvas.FillColor = lineColor;
            foreach (var pt in screenPts)
                canvas.FillCircle(pt.X, pt.Y, 3f);

            // Highlight last point
            var lastColor = _isDark ? Color.FromArgb("#30D158") : Color.FromArgb("#34C759");
            canvas.FillColor = lastColor;
            // Drawn after the blue dots, so this larger green dot covers the last one.
            canvas.FillCircle(screenPts[screenPts.Length - 1].X, screenPts[screenPts.Length - 1].Y, 5f);

            // Date labels (first and last)
            var labelColor = Color.FromArgb("#8E8E93");
            canvas.FontColor = labelColor;
            canvas.FontSize = 10f;
            // Labels sit in the 20-unit bottom padding; the left label shows the first point's
            // date and the right label the last point's, whatever order the list holds.
            canvas.DrawString(_points[0].Date.ToString("dd MMM"), leftPad, dirtyRect.Height - 14, HorizontalAlignment.Left);
            canvas.DrawString(_points[_points.Count - 1].Date.ToString("dd MMM"), leftPad + chartW, dirtyRect.Height - 14, HorizontalAlignment.Right);
        }
    }
}
