/*
 * Holds the masker settings the renderer reads through IMaskerProperties: an interval mirroring
 * mode picked from a dropdown, and a masker distribution that splits the tone columns into bands.
 * The explicit interface methods just return the two properties.
 */
using System.Collections.Generic;

using UnityEngine;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst {
  [EnumDropdownDisplay("IntervalMirroring", "Interval Mirroring", 0, "GetIntervalMirroringChoices")]
  public class MaskerProperties : StimulusPropertyGroup, IMaskerProperties {
    /// <summary>
    /// Feeds the dropdown that the class attribute names, pairing each mirroring value, cast to
    /// int, with its display label.
    /// </summary>
    public static List<ValueNamePair> GetIntervalMirroringChoices() {
      return new List<ValueNamePair>() {
        new ValueNamePair((int)IntervalMirroring.None, IntervalMirroring.None.ToDisplayName()),
          new ValueNamePair((int)IntervalMirroring.TargetExclusion, IntervalMirroring.TargetExclusion.ToDisplayName()),
          new ValueNamePair((int)IntervalMirroring.MaskerSelection, IntervalMirroring.MaskerSelection.ToDisplayName())
      };
    }

    IntervalMirroring IMaskerProperties.GetIntervalMirroring() {
      return this.MirrorTargetExclusion;
    }

    IMaskerDistribution IMaskerProperties.GetMaskerDistribution() {
      return this.MaskerDistribution;
    }

    [DisplayInputField("IntervalMirroring")]
    public IntervalMirroring MirrorTargetExclusion { get; set; }

    [AppendSelection(
        typeof(UnregulatedMaskerDistribution),
        typeof(EvenPartitionMaskerDistribution)
    )]
    public IMaskerDistribution MaskerDistribution { get; set; }
  }
}
