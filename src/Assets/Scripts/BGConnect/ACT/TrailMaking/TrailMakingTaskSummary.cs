/*
 * Collects touch and drawing measurements during one trail-making run and turns them into a JSON
 * summary for logging. Callers feed it events as they happen: touches, lifts, pointer samples,
 * entering and leaving correct circles, and count increments. Each event compares Epoch.Time with
 * times stored by earlier events, so the results depend on those calls arriving in order. Pixel
 * distances become centimeters through Screen.dpi, and millisecond times become seconds for rates.
 * MakeSummaryData reads every accumulator, either into an intermediate snapshot or into the final
 * Log call.
 */
using System;
using LightJson;
using UnityEngine;
using RALNOFEN.Utility;
using RALNOFEN.Mathematics;

namespace ACT.TrailMaking
{
    class TrailMakingTaskSummaryData
    {
        /// <summary>
        /// A pause ends when the touch moves more than 5 pixels on either axis from where it
        /// settled; stays of 100 ms or less are not counted.
        /// </summary>
        private const int pauseDistance = 5;
        private const double pauseMinDuration = 100;

        private double lastTouchTime;
        private Vector2Int lastTouchLocation;

        private double lastLiftTime;

        /// <summary>
        /// Set when the object is created, so the logged task start is construction time.
        /// </summary>
        private double taskStartTime = Epoch.Time;

        private readonly StatsAccumulator pauseStats = new StatsAccumulator();
        private readonly StatsAccumulator liftStats = new StatsAccumulator();

        private readonly StatsAccumulator efficiencyBetweenCirclesStats = new StatsAccumulator();
        private readonly StatsAccumulator efficiencyBeforeLettersStats = new StatsAccumulator();
        private readonly StatsAccumulator efficiencyBeforeNumbersStats = new StatsAccumulator();
        private readonly StatsAccumulator idealRateBetweenCirclesStats = new StatsAccumulator();
        private readonly StatsAccumulator actualRateBetweenCirclesStats = new StatsAccumulator();
        private readonly StatsAccumulator timeBetweenCirclesStats = new StatsAccumulator();
        private readonly StatsAccumulator rateInsideCirclesStats = new StatsAccumulator();
        private readonly StatsAccumulator timeInsideCirclesStats = new StatsAccumulator();
        private readonly StatsAccumulator idealRateBeforeLettersStats = new StatsAccumulator();
        private readonly StatsAccumulator actualRateBeforeLettersStats = new StatsAccumulator();
        private readonly StatsAccumulator timeBeforeLettersStats = new StatsAccumulator();
        private readonly StatsAccumulator idealRateBeforeNumbersStats = new StatsAccumulator();
        private readonly StatsAccumulator actualRateBeforeNumbersStats = new StatsAccumulator();
        private readonly StatsAccumulator timeBeforeNumbersStats = new StatsAccumulator();

        private readonly WeightedStatsAccumulator drawSpeedStats = new WeightedStatsAccumulator();
        private readonly WeightedStatsAccumulator drawSpeedBetweenCirclesStats = new WeightedStatsAccumulator();
        private readonly WeightedStatsAccumulator drawSpeedInsideCirclesStats = new WeightedStatsAccumulator();
        private readonly WeightedStatsAccumulator pressureStats = new WeightedStatsAccumulator();

        /// <summary>
        /// A value of 0 means there is no baseline sample yet, so RecordRawStats only stores the
        /// position and time.
        /// </summary>
        private double lastRawStatsTime;
        private Vector2Int lastDrawSpeedLocation;

        private Vector2Int enteredCircleLocation;
        private Vector2Int exitedCircleLocation;
        /// <summary>
        /// Pixel path length drawn since leaving the last correct circle; it is reset on each exit.
        /// </summary>
        private double betweenCirclesActualDistanceTraveled;
        private double enteredCorrectCircleTime;
        private double exitedCorrectCircleTime;

        private int correctCount;
        private int errorCount;
        private int resetCount;
        private int helpCount;

        private double firstCorrectCircleTime;
        private double finalCorrectCircleTime;

        /// <summary>
        /// Starts empty, so Log sends an empty object if SaveIntermediateSummary was never called.
        /// </summary>
        private JsonObject intermediateSummaryData = new JsonObject();

        public void InitPause(int x, int y)
        {
            lastTouchLocation = new Vector2Int(x, y);
            lastTouchTime = Epoch.Time;
        }

        /// <summary>
        /// For example, anchored at (10, 10) at time 0, a sample at (13, 12) at 300 ms changes
        /// nothing. A sample at (16, 10) at 450 ms moves 6 pixels in x, records a 450 ms pause and
        /// re-anchors there. Drift inside the 5-pixel box therefore counts as standing still.
        /// </summary>
        public void RecordPause(int x, int y)
        {
            var now = Epoch.Time;

            var deltaLocation = new Vector2Int(Mathf.Abs(x - lastTouchLocation.x), Mathf.Abs(y - lastTouchLocation.y));

            if (deltaLocation.x > pauseDistance || deltaLocation.y > pauseDistance)
            {
                var duration = now - lastTouchTime;

                if (duration > pauseMinDuration)
                {
                    pauseStats.Append(duration);
                }

                lastTouchLocation = new Vector2Int(x, y);
                lastTouchTime = now;
            }
        }

        public void RecordLift()
        {
            lastLiftTime = Epoch.Time;
        }

        /// <summary>
        /// A touch before any lift is not measured, because lastLiftTime is still 0.
        /// </summary>
        public void RecordTouch()
        {
            if (lastLiftTime != 0)
            {
                liftStats.Append(Epoch.Time - lastLiftTime);
            }
        }

        public void AppendBetweenCirclesDistanceTraveled(double delta)
        {
            betweenCirclesActualDistanceTraveled += delta;
        }

        /// <summary>
        /// Scores the path from the previous circle's exit point to this entry point. The ideal
        /// length sums the steps between consecutive pixels that PlotLine reports. The actual
        /// length is the running sum fed through AppendBetweenCirclesDistanceTraveled. For example,
        /// ideal 3 cm and actual 4 cm over 1.5 s gives efficiency 0.75, an ideal rate of 2 cm/s and
        /// an actual rate of about 2.67 cm/s. These go to the overall stats and to the letter or
        /// number set picked by isLetter.
        /// </summary>
        public void RecordEnteredCorrectCircle(int x, int y, bool isLetter)
        {
            enteredCircleLocation = new Vector2Int(x, y);
            enteredCorrectCircleTime = Epoch.Time;

            // ignore the first circle, no circle has been exited before it
            if (exitedCorrectCircleTime != 0)
            {
                var idealDist = 0.0;
                Vector2Int? prevIdealLocation = null;
                RALNOFEN.Mathematics.BezierCurves.PlotLine(enteredCircleLocation.x, enteredCircleLocation.y, exitedCircleLocation.x, exitedCircleLocation.y, (lineX, lineY) =>
                {
                    var idealLocation = new Vector2Int(lineX, lineY);
                    if (prevIdealLocation != null)
                    {
                        idealDist += Vector2Int.Distance(prevIdealLocation.Value, idealLocation);
                    }
                    prevIdealLocation = idealLocation;
                });

                // Pixels to centimeters: divide by dots per inch, then multiply by 2.54; at 254
                // dpi, 100 pixels is 1 cm.
                idealDist *= 2.54 / Screen.dpi;

                var actualDist = betweenCirclesActualDistanceTraveled * 2.54 / Screen.dpi;

                // Guards the divisions below: a zero path falls back to the length of one pixel,
                // and a zero or negative time falls back to 0.01 s.
                if (actualDist <= 0)
                {
                    Debug.LogError($"RecordEnteredCorrectCircle: Invalid actual distance value: {actualDist}");
                    actualDist = 2.54 / Screen.dpi;
                }

                var time = (enteredCorrectCircleTime - exitedCorrectCircleTime) / 1000; // milliseconds to sec

                if (time <= 0)
                {
                    Debug.LogError($"RecordEnteredCorrectCircle: Invalid time value: {time}");
                    time = .01;
                }

                var efficiencyScore = idealDist / actualDist;

                efficiencyBetweenCirclesStats.Append(efficiencyScore);
                timeBetweenCirclesStats.Append(time);                
                idealRateBetweenCirclesStats.Append(idealDist / time);
                actualRateBetweenCirclesStats.Append(actualDist / time);

                if (isLetter)
                {
                    efficiencyBeforeLettersStats.Append(efficiencyScore);
                    timeBeforeLettersStats.Append(time);
                    idealRateBeforeLettersStats.Append(idealDist / time);
                    actualRateBeforeLettersStats.Append(actualDist / time);
                }
                else
                {
                    efficiencyBeforeNumbersStats.Append(efficiencyScore);
                    timeBeforeNumbersStats.Append(time);
                    idealRateBeforeNumbersStats.Append(idealDist / time);
                    actualRateBeforeNumbersStats.Append(actualDist / time);
                }
            }
        }

        /// <summary>
        /// Only the first exit after an entry counts; a repeat exit with no new entry finds the
        /// entry time older than the last exit and returns. Both times start at 0, so the very
        /// first exit is accepted, but it skips the inside-circle stats because no entry has been
        /// recorded.
        /// </summary>
        public void RecordExitedCorrectCircle(int x, int y)
        {
            if (enteredCorrectCircleTime < exitedCorrectCircleTime)
                return;

            exitedCircleLocation = new Vector2Int(x, y);
            exitedCorrectCircleTime = Epoch.Time;
            // Starts the path sum for the segment leading to the next correct circle.
            betweenCirclesActualDistanceTraveled = 0;

            if (enteredCorrectCircleTime != 0)
            {
                // Straight-line distance between the points where the circle was entered and left,
                // in cm, so the inside rate ignores any wandering inside it.
                var distance = Vector2Int.Distance(enteredCircleLocation, exitedCircleLocation) / Screen.dpi * 2.54;
                var time = (exitedCorrectCircleTime - enteredCorrectCircleTime) / 1000; // milliseconds to sec

                if (time <= 0)
                {
                    Debug.LogError($"RecordExitedCorrectCircle: Invalid time value: {time}");
                    time = .01;
                }

                timeInsideCirclesStats.Append(time);
                rateInsideCirclesStats.Append(distance / time);
            }
        }

        /// <summary>
        /// Each sample is weighted by the seconds since the previous one, which makes pressure and
        /// speed time-weighted. For example, moving 50 pixels at 127 dpi in 20 ms is 1 cm over 0.02
        /// s: a speed of 50 cm/s with weight 0.02, also added to the inside or between set chosen
        /// by isInCircle. Samples with no elapsed time are skipped but still become the new
        /// baseline.
        /// </summary>
        public void RecordRawStats(int x, int y, double pressure, bool isInCircle)
        {
            var location = new Vector2Int(x, y);
            var now = Epoch.Time;

            if (lastRawStatsTime != 0)
            {
                var deltaTime = (now - lastRawStatsTime) / 1000;

                if (deltaTime > 0)
                {
                    pressureStats.Append(pressure, deltaTime);

                    var speed = Vector2Int.Distance(location, lastDrawSpeedLocation) * 2.54 / Screen.dpi / deltaTime;
                    drawSpeedStats.Append(speed, deltaTime);

                    if (isInCircle)
                    {
                        drawSpeedInsideCirclesStats.Append(speed, deltaTime);
                    }
                    else
                    {
                        drawSpeedBetweenCirclesStats.Append(speed, deltaTime);
                    }
                }
            }

            lastDrawSpeedLocation = location;
            lastRawStatsTime = now;
        }

        public void InitRawStats(int x, int y)
        {
            lastDrawSpeedLocation = new Vector2Int(x, y);
            lastRawStatsTime = Epoch.Time;
        }

        /// <summary>
        /// Makes the next RecordRawStats call only a baseline, so the gap since the previous sample
        /// is not counted.
        /// </summary>
        public void ResetRawStats()
        {
            lastRawStatsTime = 0;
        }

        public void IncrementCorrect()
        {
            ++correctCount;
        }

        public void IncrementError()
        {
            ++errorCount;
        }

        public void IncrementReset()
        {
            ++resetCount;
        }

        public void IncrementHelp()
        {
            ++helpCount;
        }

        public void FirstCorrectCircle()
        {
            firstCorrectCircleTime = Epoch.Time;
        }

        public void FinalCorrectCircle()
        {
            finalCorrectCircleTime = Epoch.Time;
        }

        // the amount of time that has elapsed since the first correct circle (ms)
        public double TimeSinceFirstCorrectCircle => firstCorrectCircleTime > 0
            ? Epoch.Time - firstCorrectCircleTime
            : 0;

        // the amount of time that has elapsed since the last correct circle was exited (ms)
        public double TimeSinceLatestCorrectCircle => exitedCorrectCircleTime > 0
            ? Epoch.Time - exitedCorrectCircleTime
            : 0;

        // the average amount of time (sec) between consecutive correct circles
        public double AverageTimeBetweenCorrectCircles => timeBetweenCirclesStats.Count <= 1
            ? 0
            : timeBetweenCirclesStats.Mean;

        /// <summary>
        /// Sends LogManager the task start time, the first and final correct-circle times, the
        /// given parameters, the last saved snapshot and a freshly built summary.
        /// </summary>
        public void Log(JsonObject parameters)
        {
            var data = MakeSummaryData();

            LogManager.LogTrailMakingTask(taskStartTime, firstCorrectCircleTime, finalCorrectCircleTime, parameters, intermediateSummaryData, data);
        }

        /// <summary>
        /// Replaces any earlier snapshot; only the latest one reaches Log.
        /// </summary>
        public void SaveIntermediateSummary()
        {
            intermediateSummaryData = MakeSummaryData();
        }

        /// <summary>
        /// Counts come first, then each accumulator under its key with suffixes, so the pause stats
        /// become PauseDurationAvg, PauseDurationStdDev and PauseDurationCount.
        /// </summary>
        private JsonObject MakeSummaryData()
        {
            var data = new JsonObject()
            {
                ["CorrectCount"] = correctCount,
                ["ResetCount"] = resetCount,
                ["ErrorCount"] = errorCount,
                ["HelpCount"] = helpCount
            };

            AppendStats(data, "PauseDuration", pauseStats);
            AppendStats(data, "LiftDuration", liftStats);
            AppendStats(data, "EfficiencyBetweenCircles", efficiencyBetweenCirclesStats);
            AppendStats(data, "IdealRateBetweenCircles", idealRateBetweenCirclesStats);
            AppendStats(data, "ActualRateBetweenCircles", actualRateBetweenCirclesStats);
            AppendStats(data, "TimeBetweenCircles", timeBetweenCirclesStats);
            AppendStats(data, "RateInsideCircles", rateInsideCirclesStats);
            AppendStats(data, "TimeInsideCircles", timeInsideCirclesStats);
            AppendStats(data, "EfficiencyBeforeLetters", efficiencyBeforeLettersStats);
            AppendStats(data, "IdealRateBeforeLetters", idealRateBeforeLettersStats);
            AppendStats(data, "ActualRateBeforeLetters", actualRateBeforeLettersStats);
            AppendStats(data, "TimeBeforeLetters", timeBeforeLettersStats);
            AppendStats(data, "EfficiencyBeforeNumbers", efficiencyBeforeNumbersStats);
            AppendStats(data, "IdealRateBeforeNumbers", idealRateBeforeNumbersStats);
            AppendStats(data, "ActualRateBeforeNumbers", actualRateBeforeNumbersStats);
            AppendStats(data, "TimeBeforeNumbers", timeBeforeNumbersStats);
            AppendStats(data, "DrawSpeed", drawSpeedStats);
            AppendStats(data, "DrawSpeedBetweenCircles", drawSpeedBetweenCirclesStats);
            AppendStats(data, "DrawSpeedInsideCircles", drawSpeedInsideCirclesStats);
            AppendStats(data, "TouchPressure", pressureStats);

            return data;
        }

        private static void AppendStats(JsonObject json, string key, StatsAccumulator stats)
        {
            json[key + "Avg"] = stats.Mean;
            json[key + "StdDev"] = stats.StdDev;
            json[key + "Count"] = stats.Count;
        }
    
        /// <summary>
        /// Weighted accumulators report their Weight under a Time suffix instead of a count, since
        /// every weight appended above is a time step in seconds.
        /// </summary>
        private static void AppendStats(JsonObject json, string key, WeightedStatsAccumulator stats)
        {
            json[key + "Avg"] = stats.Mean;
            json[key + "StdDev"] = stats.StdDev;
            json[key + "Time"] = stats.Weight;
        }
    }
}
