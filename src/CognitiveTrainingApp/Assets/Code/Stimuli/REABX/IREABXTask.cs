/*
 * Specifies an REABX task. It provides labels and body text for target, standard and stimulus, the
 * inter-stimulus and minimum stimulus intervals, and trials and targets per block with a
 * correct-trial threshold. It also gives the swipe direction for a target, whether target and
 * standard cues are shown, whether cues and the stimulus may be replayed, and its binary-outcome
 * algorithm.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using RALNOFEN.Utility;
using RALNOFEN.Extensions;
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using RALNOFEN.Scripting;
using static RALNOFEN.UI.Panels.Panel;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;
using Collections = System.Collections;

namespace Stimuli
{
    public interface IREABXTask
    {
        String TargetLabel { get; }
        String StandardLabel { get; }
        String StimulusLabel { get; }

        String TargetBody { get; }
        String StandardBody { get; }
        String StimulusBody { get; }

        double InterStimulusInterval { get; }
        double MinimumStimulusInterval { get; }

        int TrialsPerBlock { get; }
        int TargetsPerBlock { get; }

        int CorrectTrialThreshold { get; }

        SwipeTargetDirection SwipeTargetDirection { get; }
        /// <summary>
        /// Cue display uses the PrecursorDisplay type nested in REABXTask, not a plain flag.
        /// </summary>
        Stimuli.REABXTask.PrecursorDisplay ShowTargetCue { get; }
        Stimuli.REABXTask.PrecursorDisplay ShowStandardCue { get; }

        bool AllowTargetCueReplay { get; }
        bool AllowStandardCueReplay { get; }
        bool AllowStimReplay { get; }

        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
