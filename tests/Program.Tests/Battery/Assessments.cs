/*
 * Builds the noise assessment shared by the battery tests: a four-interval task on white noise
 * with three fixed trials, plus an optional level regulator transform.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.Synthesized;
using Stimuli.Transforms;

namespace Program.Tests.Battery
{
    internal static class Assessments
    {
        /// <summary>A four-interval assessment of white noise, three fixed trials.</summary>
        public static AssessmentInfo Noise(bool levelRegulated = true)
        {
            var assessment = new AssessmentInfo { Name = "Noise", TaskConfiguration = new FourInterval() };
            // BuildPartialPropertyGroup is called again after each change to the assessment, and
            // once more before returning.
            assessment.BuildPartialPropertyGroup();
            ((FourInterval)assessment.TaskConfiguration).Algorithm = new FixedPresentationAlgorithm { Trials = 3 };
            assessment.BuildPartialPropertyGroup();
            assessment.StimulusCollection.Stimuli.Add(new WhiteNoiseStimulus());
            // Battery tests pass false to leave out the transform and so draw the level-regulation
            // warning.
            if (levelRegulated)
            {
                assessment.StimulusCollection.TransformCollection.Transforms.Add(new LevelRegulatorTransform());
            }
            assessment.BuildPartialPropertyGroup();
            return assessment;
        }
    }
}
