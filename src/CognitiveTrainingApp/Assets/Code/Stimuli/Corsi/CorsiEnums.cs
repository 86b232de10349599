/*
 * Enumerations that configure a Corsi blocks task: stimulus art, task variant, stage, mode, state
 * triggers and boolean state flags. Each ends with MAX, whose value equals its count of real
 * entries.
 */
namespace Cognitive.CorsiBlocks
{
    public enum CorsiStimulusType
    {
        Blocks,
        Gophers,
        DogsAndMonkeys,
        DogsAndGophers,

        MAX,
    }

    public enum CorsiTask
    {
        SimpleCorsi,
        ComplexCorsi,
        SequencingCorsi,

        MAX,
    }

    public enum CorsiStage
    {
        ForwardPractice,
        ForwardSequence,
        ReversePractice,
        ReverseSequence,

        MAX,
    }

    public enum CorsiMode
    {
        Full,
        Basic,
        BasicBackwards,

        MAX,
    }

    public enum CorsiStateTrigger
    {
        Init,
        Explanation,
        ITI,
        PreCue,
        Cue,
        Selection,
        SplitSelect1,
        SplitSelect2,
        Distractor,
        End,

        MAX,
    }

    /// <summary>
    /// SplitActive is the only flag, so MAX here is 1.
    /// </summary>
    public enum CorsiStateBool
    {
        SplitActive,

        MAX,
    }
}
