namespace Stimuli.Pod
{
    /// <summary>
    /// Used to choose the input to send to the PODs.
    /// </summary>
	public enum PodAudioSource
	{
        AudioInput, //External
        Oscillator, //Internal
        /// <summary>
        /// MAX counts the two sources and is not a valid selection.
        /// </summary>
        MAX
	}
}
