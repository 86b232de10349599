/*
 * Declares the property group that configures a battery stage. Through it, implementers expose
 * only a read-only stage name.
 */
using System;

using UnityEngine;

using RALNOFEN.Audio;
using RALNOFEN.Study;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Battery Stage Type", "BatteryStageType")]
    [PropertyGroupInfo("The type of battery stage to configure.")]
    public interface IBatteryStageConfiguration : IPropertyGroup
    {
        string BatteryStageName { get; }
    }
}
