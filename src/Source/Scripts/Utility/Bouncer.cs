/*
 * Moves a UI element's RectTransform up and down between its starting anchored position and a
 * point bounceLength above it, paced by elapsed wall-clock time. Update must be called repeatedly.
 * Each call turns the time since the previous call into a distance and walks that distance along
 * the path, reversing at either end. While the GameObject is inactive, Update calls Reset, which
 * puts the element back at its start and stops the timer. The first active Update afterwards only
 * restarts timing.
 */
using System.Diagnostics;
using UnityEngine;

namespace ACT.Utility
{
    public class Bouncer
    {
        private readonly GameObject gameObject;
        private readonly RectTransform rectTransform;
        private readonly float bounceLength;
        private readonly float bounceSpeed;
        /// <summary>
        /// Captured once, in the constructor. It stays at zero when there is no RectTransform, but
        /// then every method returns early.
        /// </summary>
        private readonly Vector2 initialPos;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// The direction is kept between Update calls so that a bounce resumes where it left off.
        /// </summary>
        private bool movingUp = true;

        public Bouncer(GameObject gameObject, float bounceLength, float bounceSpeed)
        {
            this.gameObject = gameObject;
            this.bounceLength = bounceLength;
            this.bounceSpeed = bounceSpeed;

            rectTransform = gameObject.GetComponent<RectTransform>();

            if (rectTransform != null)
            {
                initialPos = rectTransform.anchoredPosition;
            }
        }

        public void Reset()
        {
            if (rectTransform == null)
            {
                return;
            }

            // Stopwatch.Reset also stops the timer, so the next active Update takes the !IsRunning
            // branch and moves nothing. Time spent inactive therefore never becomes a jump.
            stopwatch.Reset();
            rectTransform.anchoredPosition = initialPos;
            movingUp = true;
        }

        public void Update()
        {
            if (rectTransform == null)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                Reset();
                return;
            }

            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
                return;
            }

            float offset = rectTransform.anchoredPosition.y - initialPos.y;
            // Distance is seconds × bounceLength × bounceSpeed, so bounceSpeed counts bounce
            // lengths per second. For example, 0.5 s with length 20 and speed 2 gives 20 units.
            float move = (float)(stopwatch.Elapsed.TotalSeconds * bounceLength * bounceSpeed);

            stopwatch.Restart();

            // Leftover distance is reflected at each end. For example, with length 20, offset 15
            // moving up and a move of 20: 5 units are spent reaching 20, and the remaining 15 are
            // spent going down, leaving offset 5.
            while (move > 0)
            {
                if (movingUp)
                {
                    if (offset + move <= bounceLength)
                    {
                        offset += move;
                        move = 0;
                    }
                    else
                    {
                        move -= (bounceLength - offset);
                        offset = bounceLength;
                        movingUp = false;
                    }
                }
                else
                {
                    if (offset - move >= 0)
                    {
                        offset -= move;
                        move = 0;
                    }
                    else
                    {
                        move -= offset;
                        offset = 0;
                        movingUp = true;
                    }
                }
            }

            // X is pinned to the starting x, so only the vertical position ever changes.
            rectTransform.anchoredPosition = new Vector2(initialPos.x, (initialPos.y + offset));
        }
    }
}
