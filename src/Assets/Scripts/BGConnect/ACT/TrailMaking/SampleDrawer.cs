/*
 * Animates a sample trail across a circle grid by plotting pixel lines onto a drawing image as
 * time passes. Callers poll Update, which reads a stopwatch and extends the line from the last
 * drawn point. It can first show a wrong stroke from the first circle toward the fourth, hold it,
 * and then restart at the first circle. Reset restarts the whole animation, and OnPointChanged
 * receives every plotted pixel.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using RALNOFEN.Mathematics;

namespace ACT.TrailMaking
{
    public class SampleDrawer
    {
        private readonly DrawingImageClient drawingImageClient;
        private readonly CircleGrid circleGrid;

        private readonly long timeBetweenPoints;
        private readonly int numDemoPoints;
        private readonly bool demonstrateError;
        private Stopwatch watch;
        private Vector2 lastPoint;
        private long lastTime;
        private int lastCircle = -1;
        private DemoErrorState demoErrorState;

        public Action<int, int> OnPointChanged { get; set; }

        /// <summary>
        /// Clamps the demo count to the number of circles, so 8 points on a 5-circle grid draws
        /// through 5 circles. The error stroke reads index 3, so it is only enabled when there are
        /// more than three circles. A null grid or circle array counts as zero circles.
        /// </summary>
        public SampleDrawer(DrawingImageClient drawingImageClient, CircleGrid circleGrid, long timeBetweenPoints, int numDemoPoints, bool demonstrateError)
        {
            var numCircles = circleGrid?.Circles?.Length ?? 0;

            this.drawingImageClient = drawingImageClient;
            this.circleGrid = circleGrid;
            this.timeBetweenPoints = timeBetweenPoints;

            this.numDemoPoints = numDemoPoints > numCircles ? numCircles : numDemoPoints;

            this.demonstrateError = demonstrateError && numCircles > 3;
            demoErrorState = this.demonstrateError ? DemoErrorState.Drawing : DemoErrorState.Done;
        }

        public void Reset()
        {
            watch = Stopwatch.StartNew();
            lastCircle = 0;
            lastPoint = circleGrid.Circles[0].position;
            lastTime = 0;
            demoErrorState = demonstrateError ? DemoErrorState.Drawing : DemoErrorState.Done;
        }

        /// <summary>
        /// Returns false once the last demo circle has been reached and true while there is
        /// animation left. With numDemoPoints of 1 or less, it returns false at once and draws
        /// nothing.
        /// </summary>
        public bool Update()
        {
            if (lastCircle >= numDemoPoints - 1)
                return false;

            if (watch == null || lastCircle < 0)
            {
                watch = Stopwatch.StartNew();
                lastCircle = 0;
                lastPoint = circleGrid.Circles[0].position;
                lastTime = 0;
            }

            var now = watch.ElapsedMilliseconds;

            // Holds the wrong stroke for twice the point interval, then restarts the clock and
            // begins the real trail at circle 0 without drawing on this call.
            if (demoErrorState == DemoErrorState.Waiting)
            {
                if (now > timeBetweenPoints * 2)
                {
                    demoErrorState = DemoErrorState.Done;
                    watch.Restart();
                    lastCircle = 0;
                    lastPoint = circleGrid.Circles[0].position;
                    lastTime = 0;
                }
            }
            else if (demoErrorState == DemoErrorState.Drawing)
            {
                var nextPoint = circleGrid.Circles[3].position;

                // Moves along the line from circle 0 to circle 3 in proportion to elapsed time.
                // Once the interval has passed, circle 3 itself is drawn and the state switches to
                // waiting.
                if (now < timeBetweenPoints)
                {
                    var p = circleGrid.Circles[0].position;
                    var percent = Mathf.Clamp01((float)now / timeBetweenPoints);
                    nextPoint = Vector2.Lerp(p, nextPoint, percent);
                }
                else
                {
                    demoErrorState = DemoErrorState.Waiting;
                    watch.Restart();
                }

                Draw(nextPoint);
            }
            else
            {
                // Catches up on every circle whose time has passed, then draws part of the way to
                // the next one. For example, with a 500 ms interval, lastCircle 0 and now 1200,
                // circles 1 and 2 are reached at 500 and 1000. Then the point 40% of the way to
                // circle 3 ((1200-1000)/500) is drawn, and lastTime becomes 1200.
                while (lastTime < now && lastCircle < numDemoPoints - 1)
                {
                    var nextTime = (lastCircle + 1) * timeBetweenPoints;
                    var nextPoint = circleGrid.Circles[lastCircle + 1].position;

                    if (nextTime > now)
                    {
                        var prevTime = lastCircle * timeBetweenPoints;
                        var prevPoint = circleGrid.Circles[lastCircle].position;
                        var percent = Mathf.Clamp01((float)(now - prevTime) / timeBetweenPoints);
                        nextPoint = Vector2.Lerp(prevPoint, nextPoint, percent);
                        nextTime = now;
                    }
                    else
                    {
                        lastCircle++;
                    }

                    Draw(nextPoint);

                    lastTime = nextTime;
                }
            }

            return true;
        }

        /// <summary>
        /// Positions are scaled by the image size, so (0.25, 0.5) on a 400 by 200 image becomes
        /// pixel (100, 100). A repeated point is skipped.
        /// </summary>
        private void Draw(Vector2 nextPoint)
        {
            if (lastPoint != nextPoint)
            {
                var width = drawingImageClient.ImageWidth;
                var height = drawingImageClient.ImageHeight;

                var p1x = Mathf.RoundToInt(lastPoint.x * width);
                var p1y = Mathf.RoundToInt(lastPoint.y * height);
                var p2x = Mathf.RoundToInt(nextPoint.x * width);
                var p2y = Mathf.RoundToInt(nextPoint.y * height);

                BezierCurves.PlotLine(p1x, p1y, p2x, p2y, (x, y) => {
                    drawingImageClient.DrawOnImage(x, y);
                    OnPointChanged?.Invoke(x, y);
                });

                lastPoint = nextPoint;
            }
        }

        private enum DemoErrorState
        {
            Drawing,
            Waiting,
            Done
        }
    }
}
