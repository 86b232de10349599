/*
 * Runs time-based colour fades and writes the interpolated colour to each fade's target whenever
 * Update is called. FadingBase derives the colour from a stopwatch that starts at construction.
 * FadingPath redraws a pixel path through its client, while FadingImage sets a UI Image's colour.
 * FadingManager applies every fade, then drops finished or invalid ones, and can shorten the fades
 * still running.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace ACT.TrailMaking
{
    public abstract class FadingBase
    {
        /// <summary>
        /// Color.Lerp clamps its factor to 0..1, so once elapsed time passes fadeTime the colour
        /// stays at endColor. For example, 250 ms into a 1000 ms fade gives a colour a quarter of
        /// the way along.
        /// </summary>
        public Color CurrentColor => Color.Lerp(startColor, endColor, (float)fadeTimer.ElapsedMilliseconds / fadeTime);
        public bool IsComplete => fadeTimer.ElapsedMilliseconds >= fadeTime;
        /// <summary>
        /// Goes negative once the fade has finished.
        /// </summary>
        public long TimeRemaining => fadeTime - fadeTimer.ElapsedMilliseconds;
        public abstract bool IsValid { get; }

        public abstract void Apply();


        private readonly Stopwatch fadeTimer = Stopwatch.StartNew();
        private Color startColor;
        private Color endColor;
        private long fadeTime;

        public FadingBase(Color startColor, Color endColor, long fadeTime)
        {
            this.startColor = startColor;
            this.endColor = endColor;
            this.fadeTime = fadeTime;
        }

        /// <summary>
        /// Starts the new fade from the colour shown right now, so there is no jump. Halfway
        /// through a black-to-white fade, StartNewFade(200) fades from grey to white over 200 ms.
        /// </summary>
        public void StartNewFade(long fadeTime)
        {
            this.fadeTime = fadeTime;
            startColor = CurrentColor;
            fadeTimer.Restart();
        }
    }

    public class FadingPath : FadingBase
    {
        private DrawingImageClient drawingImageClient;
        private readonly List<Vector2Int> path;

        public override bool IsValid => drawingImageClient != null;

        /// <summary>
        /// Orders cells row by row: by y first, then by x.
        /// </summary>
        private class PositionCompare : IComparer<Vector2Int>
        {
            public int Compare(Vector2Int vec1, Vector2Int vec2)
            {
                int comp = vec1.y.CompareTo(vec2.y);
                if (comp != 0)
                {
                    return comp;
                }

                return vec1.x.CompareTo(vec2.x);
            }
        }

        public FadingPath(DrawingImageClient drawingImageClient, List<Vector2Int> path, Color startColor, Color endColor, long fadeTime) : base(startColor, endColor, fadeTime)
        {
            this.drawingImageClient = drawingImageClient;
            // The list is copied, so the caller can reuse or change its own list without affecting
            // this fade.
            this.path = new List<Vector2Int>(path);
        }

        public override void Apply()
        {
            if (IsValid)
            {
                drawingImageClient.DrawPathOnImage(path, CurrentColor);
            }
        }
    }

    public class FadingImage : FadingBase
    {
        private readonly Image image;

        /// <summary>
        /// Unity's overloaded == also treats a destroyed Image as null, so a fade whose image was
        /// destroyed becomes invalid and the manager drops it.
        /// </summary>
        public override bool IsValid => image != null;

        public FadingImage(Image image, Color startColor, Color endColor, long fadeTime) : base(startColor, endColor, fadeTime)
        {
            this.image = image;
        }

        public override void Apply()
        {
            if (!IsValid)
            {
                return;
            }

            image.color = CurrentColor;
        }
    }

    public class FadingManager
    {
        private readonly List<FadingBase> fadingList = new List<FadingBase>();

        /// <summary>
        /// Fades are applied before they are removed, so a fade that has already run out is drawn
        /// once more at its end colour before being dropped.
        /// </summary>
        public void Update()
        {
            if (fadingList.Count == 0)
            {
                return;
            }

            // Apply colors or erase things depending on fade
            fadingList.ForEach(item => item.Apply());

            // Remove fades that have ended (and their target images have ended)
            fadingList.RemoveAll(item => !item.IsValid || item.IsComplete);
        }

        public void Add(FadingBase fadingBase)
        {
            fadingList.Add(fadingBase);
        }

        /// <summary>
        /// Only ever shortens fades. One with 800 ms left and newFadeTime 300 restarts from its
        /// current colour over 300 ms, while one with 200 ms left is left as it is.
        /// </summary>
        public void ApplyFasterFadeTime(long newFadeTime)
        {
            foreach (FadingBase item in fadingList)
            {
                if (item.TimeRemaining > newFadeTime)
                {
                    item.StartNewFade(newFadeTime);
                }
            }
        }

        public void Clear()
        {
            fadingList.Clear();
        }
    }
}
