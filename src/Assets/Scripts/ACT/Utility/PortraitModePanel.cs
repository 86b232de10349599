using System.Collections;
using System.Diagnostics;
using RALNOFEN.UI.Panels;
using UnityEngine;


namespace ACT.Utility
{
    /// <summary>
    /// A specialised version of a regular panel which changes the game to portrait mode while it has focus
    /// </summary>
    public abstract class PortraitModePanel : ModePanel
    {
        private bool changedOrientation;
        private bool changedResolution;

        private ScreenOrientation originalOrientation = ScreenOrientation.AutoRotation;
        private ScreenOrientation pendingOrientation = ScreenOrientation.Portrait;
        /// <summary>
        /// Portrait uses the reciprocal of the landscape ratio set in FocusAcquired, so width is
        /// less than height.
        /// </summary>
        private double pendingAspect = 1 / 1.2941176470588236;

        private IEnumerator waitForPortraitCoroutine;

        /// <summary>
        /// Called once the portrait resolution has been acquired, and the implementation should at this point be rendered in portrait.
        /// </summary>
        protected abstract void PortraitAcquired();

        /// <summary>
        /// The panel will not wait for a portrait resolution until this value is set.  Note that the panel will
        /// still force the orientation either way and rotate if possible.
        /// </summary>
        /// <returns></returns>
        protected bool AllowPortraitAcquired { get; set; }

        /// <summary>
        /// Override this and return false if the game should continue in the current orientation without changing to
        /// portrait. Note rotation still might be locked.
        /// </summary>
        protected virtual bool WantPortrait => true;

        /// <summary>
        /// Runs at most two passes. An Unknown platform whose orientation did not take is resized
        /// and marked Unsupported. The repeat pass then only waits on the dimensions.
        /// </summary>
        private IEnumerator WaitForPortraitCoroutine()
        {


            var windowManager = WindowManager.Instance;

            // In some cases, after the orientation change, Unity spontaneously decides
            // to reset the game back to its previous resolution.  Here we check for that
            // condition and reapply the orientation if it happens.
            bool repeat;
            do
            {
                var waitTime = Stopwatch.StartNew();
                var startFrame = Time.frameCount;
                repeat = false;

                var pendingPortrait = pendingOrientation == ScreenOrientation.Portrait;

                if (windowManager != null && windowManager.RotationSupported == WindowManager.RotationSupport.Unsupported)
                {
                    // For platforms which do not support rotation at all, simply wait for the resolution to reflect portrait
                    if (pendingPortrait)
                    {
                        // Gives up after 6 frames even if the dimensions never change.
                        while (Screen.width > Screen.height)
                        {
                            if (Time.frameCount - startFrame >= 6)
                            {
                                break;
                            }

                            yield return null;
                        }
                    }
                    else
                    {
                        while (Screen.height > Screen.width)
                        {
                            if (Time.frameCount - startFrame >= 6)
                            {
                                break;
                            }

                            yield return null;
                        }
                    }
                }
                else
                {
                    // Wait for a few frames to resolve
                    while (Screen.orientation != pendingOrientation &&
                           waitTime.ElapsedMilliseconds < 500)
                    {
                        yield return null;
                    }
                }


                if (windowManager != null)
                {
                    // For desktop platforms, SetOrientation doesn't do anything - instead, unfortunately,
                    // fire the Unity rotation popup box and tell the player to hit OK
                    if (windowManager.RotationSupported == WindowManager.RotationSupport.Unknown)
                    {
                        if (Screen.orientation != pendingOrientation)
                        {
                            windowManager.SetResolution(pendingAspect);
                            // Marked Unsupported so the repeat pass takes the dimension-wait
                            // branch and does not retry rotation.
                            windowManager.RotationSupported = WindowManager.RotationSupport.Unsupported;
                            changedResolution = true;
                            repeat = true;
                            yield return null;
                        }
                        else
                        {
                            windowManager.RotationSupported = WindowManager.RotationSupport.Supported;
                        }
                    }

                    if (windowManager.RotationSupported == WindowManager.RotationSupport.Supported)
                    {
                        windowManager.SetNativeResolution(pendingPortrait);
                        changedResolution = true;
                    }
                }
            } while (repeat);

            // FocusAcquired resets this to false, so PortraitAcquired waits until the subclass
            // sets it again after each focus.
            while (!AllowPortraitAcquired)
            {
                yield return null;
            }


            PortraitAcquired();

            // Cleared here so FocusAcquired can tell whether the first step already finished the
            // coroutine.
            waitForPortraitCoroutine = null;
        }


        /// <summary>
        /// Static, so it is shared by every portrait panel. Only the first landscape orientation
        /// ever seen is kept.
        /// </summary>
        private static ScreenOrientation firstLandscapeOrientationSeen = ScreenOrientation.AutoRotation;

        private static ScreenOrientation lastRestoredOrientation = ScreenOrientation.AutoRotation;
        private static int lastRestoreFrameCount = 0;

        /// <inheritdoc />
        public override void FocusAcquired()
        {
            // Record first landscape orientation seen
            if (firstLandscapeOrientationSeen == ScreenOrientation.AutoRotation)
            {
                var screenOrientation = Screen.orientation;
                if (screenOrientation == ScreenOrientation.Landscape ||
                    screenOrientation == ScreenOrientation.LandscapeLeft ||
                    screenOrientation == ScreenOrientation.LandscapeRight)
                {
                    firstLandscapeOrientationSeen = screenOrientation;
                }
            }

            // Determine outcome orientation
            changedOrientation = false;
            changedResolution = false;
            // Cleared on every focus so each acquisition waits for its own permission.
            AllowPortraitAcquired = false;

            if (WantPortrait)
            {
                pendingOrientation = ScreenOrientation.Portrait;
            }
            else if (firstLandscapeOrientationSeen != ScreenOrientation.AutoRotation)
            {
                pendingOrientation = firstLandscapeOrientationSeen;
            }
            else
            {
                pendingOrientation = ScreenOrientation.LandscapeRight;
            }

            // Landscape uses the ratio itself, portrait its reciprocal.
            pendingAspect = pendingOrientation == ScreenOrientation.Portrait ? 1 / 1.2941176470588236 : 1.2941176470588236;

            // Cancel any earlier coroutine
            if (waitForPortraitCoroutine != null)
            {
                // Stopped first so two coroutines never race on the same pending orientation.
                StopCoroutine(waitForPortraitCoroutine);
            }

            // This might be null for games which ignore the game orientation completely
            // and focus directly on the window
            var windowManager = WindowManager.Instance;
            if (windowManager != null && windowManager.RotationSupported != WindowManager.RotationSupport.Unsupported)
            {
                // There are some cases where a panel change repeatedly triggers the portrait
                // panel to change orientation, eg. because it's going between panels which
                // both restore the orientation.  Ignore the repeat occurrance if so.
                var currentFrame = Time.frameCount;
                originalOrientation = lastRestoreFrameCount == currentFrame ? lastRestoredOrientation : Screen.orientation;

                Screen.orientation = pendingOrientation;
                changedOrientation = true;
            }
            else if (windowManager != null)
            {
                windowManager.SetResolution(pendingAspect);
                changedResolution = true;
            }

            // Wait for resolution to effect
            waitForPortraitCoroutine = WaitForPortraitCoroutine();
            // The first step runs at once, so the checks start this frame. If the coroutine runs
            // to the end here, it nulls the field and StartCoroutine is skipped. Otherwise Unity
            // resumes it from the first yield.
            waitForPortraitCoroutine.MoveNext();
            if (waitForPortraitCoroutine != null)
            {
                StartCoroutine(waitForPortraitCoroutine);
            }
        }

        /// <inheritdoc />
        public override void FocusLost()
        {
            if (changedOrientation)
            {
                // Only undoes an orientation this panel set. The frame number lets a panel gaining
                // focus in the same frame take this restored value as its original.
                Screen.orientation = originalOrientation;
                lastRestoredOrientation = originalOrientation;
                lastRestoreFrameCount = Time.frameCount;
            }

            var windowManager = WindowManager.Instance;
            if (windowManager != null && changedResolution)
            {
                // Run whenever either path above changed the resolution.
                windowManager.SetNativeResolution(false);
            }

            changedOrientation = false;
        }
    }
}
