using System.Collections;
using System.Linq;
using RALNOFEN.Utility;
using UnityEngine;


namespace ACT.Utility
{
    /// <summary>
    /// Singleton component that applies resolution and fullscreen changes through a coroutine and
    /// then keeps re-applying them if the window drifts. Every setter does nothing when
    /// IsWindowedPlatform is false.
    /// </summary>
    internal class WindowManager : MonoBehaviour
    {
        /// <summary>
        /// Points at the most recently awoken instance, and stays null until one has awoken.
        /// </summary>
        public static WindowManager Instance { get; private set; }


        public enum RotationSupport
        {
            Unknown,
            Supported,
            Unsupported
        }

        /// <summary>
        /// Awake leaves this Unknown on the WSA players, where support is meant to be detected from
        /// the resulting window size.
        /// </summary>
        public RotationSupport RotationSupported { get; set; } = RotationSupport.Unknown;


        private static Resolution nativeResolution;
        private static Resolution windowedResolution;

        /// <summary>
        /// Fullscreen size last requested through SetResolution. SetNativeResolution sets both to
        /// zero, and Apply then changes only the fullscreen mode.
        /// </summary>
        private int overrideFullscreenWidth;
        private int overrideFullscreenHeight;


        private bool allowFullscreen;

        public bool AllowFullscreen
        {
            get => allowFullscreen;
            set
            {
                // Reassigning the same value returns here, so it does not queue another resolution
                // change.
                if (allowFullscreen == value)
                {
                    return;
                }

                allowFullscreen = value;
                if (!IsWindowedPlatform)
                {
                    return;
                }

                if (value)
                {
                    SetResolutionInternal(overrideFullscreenWidth, overrideFullscreenHeight, true);
                }
                else
                {
                    // Leaving fullscreen restores the windowed size taken at startup, which may
                    // have been reduced to the default.
                    SetResolutionInternal(windowedResolution.width, windowedResolution.height, false);
                }
            }
        }

        public static bool IsWindowedPlatform => Application.platform == RuntimePlatform.WindowsPlayer ||
                                                 Application.platform == RuntimePlatform.OSXPlayer ||
                                                 Application.platform == RuntimePlatform.WSAPlayerX86 ||
                                                 Application.platform == RuntimePlatform.WSAPlayerX64 ||
                                                 Application.platform == RuntimePlatform.WSAPlayerARM;


        // Resolution handling is more complicated than straightforward.  On desktop platforms, fullscreen mode and resolution have to be set
        // simultaneously to get a reliable result, and this won't ever take effect on the very first frame, so we do this via a coroutine in
        // OnBeforeSceneLoadRuntimeMethod.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnBeforeSceneLoadRuntimeMethod()
        {
            if (!IsWindowedPlatform)
            {
                return;
            }

            windowedResolution = Screen.currentResolution;

            // The last listed mode is taken as native, so this relies on the list being ordered
            // ascending. Last() throws if the list is empty. Example: native 2560x1440 gives a
            // 1920x1080 default window. Odd results truncate: 1366 * 3 / 4 = 1024.5 becomes 1024.
            nativeResolution = Screen.resolutions.Last();

            // We want default config to be 3/4 of the native resolution
            // ReSharper disable once PossibleLossOfFraction
            int defaultWidth = (int) (nativeResolution.width * 3.0 / 4),
                // ReSharper disable once PossibleLossOfFraction
                defaultHeight = (int) (nativeResolution.height * 3.0 / 4);

            // If the saved resolution exceeds these, this is a first run and we need to set it
            if (windowedResolution.width > defaultWidth || windowedResolution.height > defaultHeight ||
                Screen.fullScreen)
            {
                // Use the default resolution instead
                windowedResolution.width = defaultWidth;
                windowedResolution.height = defaultHeight;
            }

            // Setting fullScreen explicitly here doesn't do anything (that test needs to be coroutine based
            // for it to work correctly), but we do have to set the window size (at least on Mac) because
            // if we don't and we switch into fullscreen mode by mistake, we can't get out again.
            Screen.SetResolution(windowedResolution.width, windowedResolution.height, false);
        }


        private void Awake()
        {
            Instance = this;

            // Standalone Windows and macOS players do not support rotation
            if (Application.platform == RuntimePlatform.WindowsPlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // Standalone players return here so the windowed-platform check below never
                // overrides this.
                RotationSupported = RotationSupport.Unsupported;
                return;
            }

            if (IsWindowedPlatform)
            {
                // On the remaining windowed platforms, lets us determine if rotation is supported by the window ending up in the correct size
                return;
            }

            // Unrecognised platform, must not be using the window manager, assume rotation is supported
            RotationSupported = RotationSupport.Supported;
        }

        /// <summary>
        /// Once Apply has completed, this re-applies the enforced size and mode each frame the
        /// window differs, so manual resizing is undone after the grace period.
        /// </summary>
        private void Update()
        {
            if (!enforceResolution)
            {
                return;
            }

            // Every SetResolutionInternal call restamps lastResolutionChangeTime, so each request
            // restarts this wait.
            if (Epoch.Time - lastResolutionChangeTime < 500)
            {
                // Give the user time to adjust the window themselves according to the default window size
                return;
            }

            // A zero width or height is never compared, so in that case only the fullscreen flag
            // is enforced.
            if (enforcedWidth > 0 && enforcedHeight > 0 || Screen.fullScreen != enforcedFullscreen)
            {
                var currentWidth = Screen.width;
                var currentHeight = Screen.height;
                var currentFullscreen = Screen.fullScreen;

                if ((enforcedWidth > 0 && currentWidth != enforcedWidth) ||
                    (enforcedHeight > 0 && currentHeight != enforcedHeight) ||
                    currentFullscreen != enforcedFullscreen)
                {
                    // This schedules a new Apply, which turns enforcement off until the end of the
                    // frame, so corrections cannot repeat within one pending cycle.
                    SetResolutionInternal(enforcedWidth, enforcedHeight, enforcedFullscreen);
                }
            }
        }


        /// <summary>
        /// havePending latches one coroutine per frame. Several requests in the same frame
        /// overwrite the pending values, and the last one wins.
        /// </summary>
        private bool havePending;
        private int pendingWidth;
        private int pendingHeight;
        private bool pendingFullscreen;

        private int enforcedWidth;
        private int enforcedHeight;
        private bool enforcedFullscreen;
        private bool enforceResolution;
        private double lastResolutionChangeTime;


        /// <summary>
        /// Starts the coroutine that applies the pending resolution and fullscreen mode
        /// 
        /// This call is latched until the next frame completes
        /// </summary>
        protected void BeginCoroutine()
        {
            // We will need to begin a co-routine to address the new values
            if (!havePending)
            {
                StartCoroutine(Apply());
                havePending = true;
            }
        }


        /// <summary>
        /// Enforcement is cleared before the yield, so Update cannot fight a change while it is
        /// pending.
        /// </summary>
        protected IEnumerator Apply()
        {
            enforcedWidth = 0;
            enforcedHeight = 0;
            enforcedFullscreen = false;
            enforceResolution = false;
            // Waiting to the end of the frame lets every request made this frame land in the
            // pending fields first.
            yield return new WaitForEndOfFrame();

            if (havePending)
            {
                // A zero width or height means keep the current size and switch only the
                // fullscreen mode.
                if (pendingWidth > 0 && pendingHeight > 0)
                {
                    if (Screen.width != pendingWidth ||
                        Screen.height != pendingHeight ||
                        Screen.fullScreen != pendingFullscreen)
                    {
                        Screen.SetResolution(pendingWidth, pendingHeight, pendingFullscreen);
                    }
                }
                else if (Screen.fullScreen != pendingFullscreen)
                {
                    Screen.fullScreen = pendingFullscreen;
                }

                enforcedWidth = pendingWidth;
                enforcedHeight = pendingHeight;
                enforcedFullscreen = pendingFullscreen;
                enforceResolution = true;
            }

            // havePending is cleared last, so a request made after this point starts a fresh
            // coroutine.
            pendingWidth = 0;
            pendingHeight = 0;
            pendingFullscreen = false;
            havePending = false;
        }

        protected void SetResolutionInternal(int width, int height, bool fullscreen)
        {
            if (!IsWindowedPlatform)
            {
                return;
            }

            // StartCoroutine runs Apply only up to its yield, and Apply reads the pending fields
            // after the yield. So the writes below, made after this call, are still seen.
            BeginCoroutine();
            pendingWidth = width;
            pendingHeight = height;
            pendingFullscreen = fullscreen;
            lastResolutionChangeTime = Epoch.Time;
        }


        /// <summary>
        /// Imposes a fixed resolution
        /// 
        /// This call is latched until the next frame completes
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetResolution(int width, int height)
        {
            if (!IsWindowedPlatform)
            {
                return;
            }

            // The size is stored even while fullscreen is disallowed, so enabling AllowFullscreen
            // later applies it.
            overrideFullscreenWidth = width;
            overrideFullscreenHeight = height;

            if (AllowFullscreen)
            {
                SetResolutionInternal(width, height, true);
            }
        }

        /// <summary>
        /// Set the game window to a particular aspect ratio
        /// </summary>
        /// <param name="aspectRatio"></param>
        public void SetResolution(double aspectRatio)
        {
            if (!IsWindowedPlatform)
            {
                return;
            }

            var aspectRatioNative = (double) nativeResolution.width / nativeResolution.height;

            int width, height;
            // Fits the largest size of this ratio inside the native resolution and rounds the
            // derived side. Example: native 1920x1080 with 4:3 is height-bound and gives
            // 1440x1080. With 21:9 it is width-bound and gives 1920x823.
            if (aspectRatio > aspectRatioNative)
            {
                // We are bound by width
                width = nativeResolution.width;
                height = (int) (1 / aspectRatio * width + 0.5);
            }
            else
            {
                // We are bound by Height
                height = nativeResolution.height;
                width = (int) (aspectRatio * height + 0.5);
            }
            
            SetResolution(width, height);
        }

        /// <summary>
        /// Set the game to the largest resolution possible while in fullscreen.
        /// Additionally adjust based on orientation.
        /// 
        /// This call is latched until the next frame completes
        /// </summary>
        /// <param name="portrait"></param>
        public void SetNativeResolution(bool portrait)
        {
            if (!IsWindowedPlatform)
            {
                return;
            }

            // Zero overrides make a later AllowFullscreen toggle switch only the mode, without a
            // size.
            overrideFullscreenWidth = 0;
            overrideFullscreenHeight = 0;

            if (AllowFullscreen)
            {
                var width = nativeResolution.width;
                var height = nativeResolution.height;
                // Swaps so the long side matches the orientation. For example, 1920x1080 with
                // portrait becomes 1080x1920.
                if ((portrait && width > height) ||
                    (!portrait && width < height))
                {
                    (height, width) = (width, height);
                }

                SetResolutionInternal(width, height, AllowFullscreen);
            }
        }
    }
}
