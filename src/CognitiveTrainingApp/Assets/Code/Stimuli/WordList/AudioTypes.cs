/*
 * Property group supplying a word list stage's audio as a single IBGCStream, so each
 * implementation decides which audio is played.
 */
using System;
using LightJson;

using RALNOFEN.Utility;
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Study;
using RALNOFEN.Scripting;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace ACT.WordList
{
    [PropertyGroupTitle("Audio Type", "AudioType")]
    [PropertyGroupInfo("The type of audio to play.")]
    public interface IACTAudioType : IPropertyGroup
    {
        IBGCStream AudioStream { get; }
    }
}
