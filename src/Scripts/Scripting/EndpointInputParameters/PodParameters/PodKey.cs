namespace Stimuli.Pod
{
    /// <summary>
    /// Used to decipher POD values side- and message-wise.
    /// </summary>
    public enum PodKey
    {
        /// <summary>
        /// Values are implicit from zero, so MAX equals the key count used during message parsing.
        /// Add any new key before MAX.
        /// </summary>
        FirmwareVersion,

        /// <summary>
        /// In each paired key, Right is declared before Left.
        /// </summary>
        RightMute,
        LeftMute,
        RightPulsing,
        LeftPulsing,
        RightSource,
        LeftSource,
        RightAttenuation,
        LeftAttenuation,

        RightFilterType,
        LeftFilterType,
        RightPreampGain,
        LeftPreampGain,
        RightFilterFreq,
        LeftFilterFreq,

        SineFreq,
        MicSelect,
        MemoryStoreIndex,
        MemoryStoreValue,
        MemoryAutoIndex,
        SetSync,

        PulsePresentTime,
        PulseMuteTime,

        LowerAttenuationLimit,
        UpperAttenuationLimit,
        SineFreqCal,
        RightFreqCal,
        LeftFreqCal,

        RightVUMeter,
        LeftVUMeter,

        DialCount,
        KeysRead,
        DialReset,
        /// <summary>
        /// Used to specify the total count of enum values during message parse.
        /// </summary>
        MAX
    }
}
