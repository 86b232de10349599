using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using RALNOFEN.UI.Dialogs;
using Stimuli;
using UnityEngine.UI;

namespace Program.Tests.Cognitive
{
    /// <summary>What the cognitive task tests share: a battery of one stage, presses on the panels' buttons, the logs.</summary>
    internal static class CognitiveRun
    {
        /// <summary>From the start: the settings window's continue leads to the title window, where a battery of these stages runs.</summary>
        public static void RunBattery(ProgramRun run, params BatteryStageInfo[] stages)
        {
            // The start's own dialogs (recalibration notice) are answered first.
            while (ModalDialog.Instance != null && ModalDialog.Instance.IsShowing)
            {
                // Each dialog is answered OK until none shows. A dialog that stays showing after
                // OK would keep this loop going.
                ModalDialog.Instance.Respond(ModalDialog.Response.OK);
            }
            ProgramRun.Click(run.Find<SettingsInnerPanel>(), "continueButton");
            WaitFor(run, () => run.Find<TitleScreenUI>() != null, 600, "the title window");
            run.Frames(30);
            BatteryManager.RunBattery(new BatteryInfo("Cognitive Test", "", stages), run.Menu);
            run.Frames(60);
        }

        public static void RunStage(ProgramRun run, BatteryStageInfo stage) => RunBattery(run, stage);

        /// <summary>Runs frames until the condition holds; fails with the program's logged errors otherwise. Some waits of the
        /// program are on the clock (Epoch.Time): it gives up only after both the frames and five seconds have gone by.</summary>
        public static void WaitFor(ProgramRun run, Func<bool> condition, int maxFrames, string what)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int frame = 0; !condition(); frame++)
            {
                // It gives up only when both limits are past. With maxFrames 600 and quick frames,
                // the 600 frames can end in well under a second, and the loop then keeps stepping
                // until 5000 ms have gone by.
                if (frame >= maxFrames && clock.ElapsedMilliseconds > 5000)
                {
                    Xunit.Assert.Fail("Never came: " + what + "\n" + string.Join("\n", run.Errors));
                }
                run.Frames(1);
            }
        }

        /// <summary>A finger on a drawing canvas: down at the first point, one move a frame through the others, up at the last
        /// (points in the canvas's pixels, as the canvas reports them).</summary>
        public static void Draw(ProgramRun run, DrawingImageClient canvas, params Vector2[] pixels)
        {
            RectTransform rt = canvas.GetComponent<RectTransform>();
            Vector2 half = rt.rect.size * 0.5f;
            // Subtracting half the size takes a pixel counted from the lower-left corner to a
            // point about the rect's centre, which is the local origin only for a centred pivot.
            // On a 100 by 100 rect, (20, 20) becomes (-30, -30) before TransformPoint.
            Vector2 Screen(Vector2 p) => rt.TransformPoint(new Vector3(p.x - half.x, p.y - half.y, 0f));
            ((IPointerDownHandler)canvas).OnPointerDown(new PointerEventData(EventSystem.current) { pointerId = 0, position = Screen(pixels[0]) });
            for (int i = 1; i < pixels.Length; i++)
            {
                // Moves go in through Input.touches with finger 0, the same id as the down event,
                // one move per frame.
                Input.touches = new[] { new Touch { fingerId = 0, position = Screen(pixels[i]), phase = TouchPhase.Moved, pressure = 1f } };
                run.Frames(1);
            }
            // The touches are cleared before the up. Left set, the last move would still be
            // reported in the frames that follow.
            Input.touches = new Touch[0];
            ((IPointerUpHandler)canvas).OnPointerUp(new PointerEventData(EventSystem.current) { pointerId = 0, position = Screen(pixels[pixels.Length - 1]) });
            run.Frames(2);
        }

        public static void AnswerDialog(int button) => ProgramRun.Click(ModalDialog.Instance, "button" + button);

        /// <summary>The records of the logs named <paramref name="logName"/> (header line left out).</summary>
        public static string[] LogLines(ProgramRun run, string logName)
        {
            string logs = Path.Combine(run.DataFolder, "PersistentData", "Logs");
            if (!Directory.Exists(logs))
            {
                // With no Logs folder yet, this returns an empty array rather than throwing.
                return new string[0];
            }
            // The name must be followed directly by an underscore, so "CorsiBlock" does not pick
            // up "CorsiBlocks_" files. Records of every matching file are joined, and each file
            // loses its own header.
            return Directory.GetFiles(logs, "*" + logName + "_*.log", SearchOption.AllDirectories)
                .SelectMany(f => File.ReadAllLines(f).Skip(1)).ToArray();
        }

        public static string[] Events(ProgramRun run, string stageEvent)
            => LogLines(run, "BatteryEvents").Where(l => l.StartsWith(stageEvent + "|")).ToArray();
    }
}
