/*
 * Accumulates drawing statistics from touch events and turns them into a JSON summary. A pause is
 * the stillness between moves of more than 5 pixels on either axis. A lift runs from the last
 * RecordLift to the next RecordTouch. Speed and pressure are weighted by the seconds between raw
 * samples. InitPause and InitRawStats set the baselines the matching Record methods measure from.
 * ResetRawStats makes the next raw sample only a new baseline, so separate strokes are not joined.
 * Epoch.Time values are treated as milliseconds, since raw-sample intervals are divided by 1000 to
 * get seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN;
using RALNOFEN.Scripting;
using RALNOFEN.Audio;
using RALNOFEN.Drawing;
using LightJson;
using RALNOFEN.Mathematics;
using RALNOFEN.Utility;
using RALNOFEN.Study;
using RALNOFEN.Extensions;
using Collections = System.Collections;
using System.Linq;

// Drawing Utility
namespace ACT.Drawing
{
    internal class DrawingTaskSummaryData
    {
        /// <summary>
        /// Pixel movement on either axis, checked per axis rather than as a Euclidean distance.
        /// Smaller jitter keeps the current pause running.
        /// </summary>
        private const int pauseDistance = 5;
        
        /// <summary>
        /// Stillness of 100 Epoch.Time units or less is not recorded as a pause.
        /// </summary>
        private const double pauseMinDuration = 100.0;

        private readonly StatsAccumulator pauseStats = new StatsAccumulator();

        private readonly StatsAccumulator liftStats = new StatsAccumulator();

        private readonly WeightedStatsAccumulator drawSpeedStats = new WeightedStatsAccumulator();

        private readonly WeightedStatsAccumulator pressureStats = new WeightedStatsAccumulator();

        /// <summary>
        /// Start time of the current pause; it moves forward only when the pen leaves the 5-pixel
        /// box.
        /// </summary>
        private double lastTouchTime;

        private Vector2Int lastTouchLocation;

        /// <summary>
        /// Stays 0 until the first RecordLift; RecordTouch uses that to skip touches before any
        /// lift.
        /// </summary>
        private double lastLiftTime;

        private Vector2Int lastDrawSpeedLocation;

        /// <summary>
        /// A value of 0 means no previous raw sample. ResetRawStats sets that state, and the next
        /// sample then only records a baseline.
        /// </summary>
        private double lastRawStatsTime;

        /// <summary>
        /// Built anew on every read. Unweighted stats give Avg, StdDev and Count; weighted ones
        /// give Avg, StdDev and Time, the summed weight in seconds.
        /// </summary>
        public JsonObject Summary
        {
            get
            {
                var json = new JsonObject();
                AppendStats(json, "PauseDuration", pauseStats);
                AppendStats(json, "LiftDuration", liftStats);
                AppendStats(json, "DrawSpeed", drawSpeedStats);
                AppendStats(json, "TouchPressure", pressureStats);
                return json;
            }
        }

        public void InitPause(int x, int y)
        {
            lastTouchLocation = new Vector2Int(x, y);
            lastTouchTime = Epoch.Time;
        }

        /// <summary>
        /// Example: the pause started at (10,10) at time 1000, and a call arrives with (13,16) at
        /// time 1250. Since dy=6&gt;5, a pause of 250 is recorded and the baseline moves to (13,16)
        /// at 1250. A move to (13,14) changes nothing and the pause keeps growing.
        /// </summary>
        public void RecordPause(int x, int y)
        {
            var currentTime = Epoch.Time;

            var distance = new Vector2Int(
                Mathf.Abs(x - lastTouchLocation.x),
                Mathf.Abs(y - lastTouchLocation.y));
            if (distance.x > pauseDistance || distance.y > pauseDistance)
            {
                var pauseTime = currentTime - lastTouchTime;
                if (pauseTime > pauseMinDuration)
                {
                    pauseStats.Append(pauseTime);
                }

                lastTouchLocation = new Vector2Int(x, y);
                lastTouchTime = currentTime;
            }
        }

        public void RecordLift()
        {
            lastLiftTime = Epoch.Time;
        }

        public void RecordTouch()
        {
            // Before any lift nothing is recorded. lastLiftTime is never cleared, so every later
            // touch measures from the most recent lift.
            if (lastLiftTime != 0.0)
            {
                liftStats.Append(Epoch.Time - lastLiftTime);
            }
        }

        public void RecordRawStats(int x, int y, double pressure)
        {
            var position = new Vector2Int(x, y);

            var currentTime = Epoch.Time;
            // The first sample after InitRawStats is measured against the init baseline; the first
            // after ResetRawStats only sets the baseline.
            if (lastRawStatsTime != 0.0)
            {
                var elapsed = (currentTime - lastRawStatsTime) / 1000.0;

                // Equal timestamps give zero elapsed and are skipped, which avoids division by
                // zero; the baseline still moves to this sample below.
                if (elapsed > 0.0)
                {
                    // Weighting by the interval makes the mean a time-weighted average pressure.
                    pressureStats.Append(pressure, elapsed);
                    var distance = Vector2Int.Distance(position, lastDrawSpeedLocation);
                    // Converts pixels to centimeters at 2.54 cm per inch over screen dots per
                    // inch. For example, 160 pixels at 320 dpi is 1.27 cm, and over 0.05 s that is
                    // 25.4 cm/s.
                    var centimeters = distance * 2.54 / Screen.dpi;
                    var speed = centimeters / elapsed;
                    drawSpeedStats.Append(speed, elapsed);
                }
            }

            // Updated even when no stats were added, so the next interval always starts from the
            // latest sample.
            lastDrawSpeedLocation = position;
            lastRawStatsTime = currentTime;
        }

        public void InitRawStats(int x, int y)
        {
            lastDrawSpeedLocation = new Vector2Int(x, y);
            lastRawStatsTime = Epoch.Time;
        }

        public void ResetRawStats()
        {
            lastRawStatsTime = 0.0;
        }

        /// <summary>
        /// Overload for unweighted stats, which writes a count.
        /// </summary>
        private static void AppendStats(JsonObject json, string key, StatsAccumulator stats)
        {
            json[$"{key}Avg"] = stats.Mean;
            json[$"{key}StdDev"] = stats.StdDev;
            json[$"{key}Count"] = stats.Count;
        }

        /// <summary>
        /// Overload for weighted stats, which writes the total weight under the Time suffix instead
        /// of a count.
        /// </summary>
        private static void AppendStats(JsonObject json, string key, WeightedStatsAccumulator stats)
        {
            json[$"{key}Avg"] = stats.Mean;
            json[$"{key}StdDev"] = stats.StdDev;
            json[$"{key}Time"] = stats.Weight;
        }
    }
}
