/*
 * Declares the modality property group, which exposes a settable minimum number of correct trials
 * and a read-only total of trials per length.
 */
using System;
using LightJson;

using RALNOFEN.Audio;
using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Types;
using RALNOFEN.Scripting.Information;
using RALNOFEN.Scripting.Execution;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Modality Type", "ModalityType")]
    [PropertyGroupInfo("The modality type.")]
    public interface IAvdatModalityType : IPropertyGroup
    {
        int MinimumCorrectTrials { get; set; }
        int TotalTrialsPerLength { get; }
    }
}
