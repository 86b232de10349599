// Working replacement of the RALNOFEN tools library: rasterizing lines and curves.
using System;

namespace RALNOFEN.Mathematics
{
    public static class BezierCurves
    {
        // Calls plot for every pixel of the line from (x0, y0) to (x1, y1) (Bresenham).
        public static void PlotLine(int x0, int y0, int x1, int y1, Action<int, int> plot)
        {
            int dx = Math.Abs(x1 - x0);
            int dy = -Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1;
            int sy = y0 < y1 ? 1 : -1;
            int error = dx + dy;
            while (true)
            {
                plot(x0, y0);
                if (x0 == x1 && y0 == y1)
                {
                    return;
                }
                int e2 = 2 * error;
                if (e2 >= dy)
                {
                    error += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {
                    error += dx;
                    y0 += sy;
                }
            }
        }

        // Quadratic Bezier curve from p0 to p2 with control point p1, as joined line segments.
        public static void PlotQuadBezier(int x0, int y0, int x1, int y1, int x2, int y2, Action<int, int> plot, int segments = 16)
        {
            int lastX = x0;
            int lastY = y0;
            for (int i = 1; i <= segments; i++)
            {
                double t = i / (double)segments;
                double u = 1 - t;
                int x = (int)Math.Round(u * u * x0 + 2 * u * t * x1 + t * t * x2);
                int y = (int)Math.Round(u * u * y0 + 2 * u * t * y1 + t * t * y2);
                PlotLine(lastX, lastY, x, y, plot);
                lastX = x;
                lastY = y;
            }
        }
    }
}
