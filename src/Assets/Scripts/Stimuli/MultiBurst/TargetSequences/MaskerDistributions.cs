/*
 * Two masker distributions for IMaskerDistribution; neither uses targets, and each returns
 * partition boundaries over a chord's tone count.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Unregulated", "")]
    public class UnregulatedMaskerDistribution : StimulusPropertyGroup, IMaskerDistribution
    {
        bool IMaskerDistribution.GetUsesTargets() => false;
        /// <summary>
        /// A single partition that spans all tones.
        /// </summary>
        IEnumerable<int> IMaskerDistribution.GetPartitions(int toneCount) {
            return new []{toneCount};
        }
    }

    [PropertyChoiceTitle("Even Partitions", "")]
    [IntFieldDisplay("Value", "Frequency Partitions", 1, 0, 1000, "partitions")]
    public class EvenPartitionMaskerDistribution: SimpleValueStore<int>, IMaskerDistribution
    {
        bool IMaskerDistribution.GetUsesTargets() => false;

        /// <summary>
        /// Returns Value + 1 increasing boundaries, floored by integer division and always ending
        /// at toneCount. For toneCount 10 and Value 2 this gives 10/3 = 3, 20/3 = 6 and 30/3 = 10.
        /// Value 0 gives just {toneCount}, the same as the unregulated choice.
        /// </summary>
        IEnumerable<int> IMaskerDistribution.GetPartitions(int toneCount)
        {
            // Evaluate n evenly spaced partitions
            var partitions = new int[Value + 1];
            for (var i = 0; i <= Value; i++)
            {
                partitions[i] = (i + 1) * toneCount / (Value + 1);
            }

            return partitions;
        }
    }
}
