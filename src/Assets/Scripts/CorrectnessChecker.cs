/*
 * Scores a recalled integer sequence against a target sequence, returning whether it matched
 * exactly plus two hit counts. Matches at the same position are counted first as normal hits and
 * removed from working copies, then equal values left over anywhere are paired off as thinned
 * hits.
 */
using System.Collections.Generic;

namespace Cognitive.CorsiBlocks {
    public static class CorrectnessChecker
    {
        /// <summary>
        /// Example: target [1,2,3] and input [1,3,2] give one normal hit at index 0; the leftover 2
        /// and 3 then pair across positions for two thinned hits, so the result is (false, 1, 2).
        /// </summary>
        public static (bool correct, int normalHits, int thinnedHits) CheckCorrectness(List<int> targetSequence, List<int> inputSequence)
        {
            bool correct = false;
            int normalHits = 0;
            int thinnedHits = 0;

            // Get deep copies of lists so that removing elements as we iterate doesn't impact the other sequences
            var tempTargetSequence = new List<int>();
            foreach (var value in targetSequence) { tempTargetSequence.Add(value); }
            var tempInputSequence = new List<int>();
            foreach (var value in inputSequence) { tempInputSequence.Add(value); }

            // Iterate to find hits from the ends
            int minCount = 0;
            // Only indices present in both lists are compared in place; trailing items of the
            // longer list can still become thinned hits.
            if (tempInputSequence.Count < tempTargetSequence.Count)
            {
                minCount = tempInputSequence.Count;
            } else
            {
                minCount = tempTargetSequence.Count;
            }

            // Walking backward means RemoveAt(i) never shifts the lower indices still to be
            // visited.
            for (int i = minCount - 1; i >= 0; i--)
            {
                if (tempInputSequence[i] == tempTargetSequence[i])
                {
                    tempInputSequence.RemoveAt(i);
                    tempTargetSequence.RemoveAt(i);
                    normalHits += 1;
                }
            }

            // Iterate to find thinned hits from the ends
            int inputIndex = tempInputSequence.Count - 1;
            int targetIndex = tempTargetSequence.Count - 1;
            // Each remaining input value, taken from the end, pairs with the first equal target
            // value found scanning from the end, and each target value can be used only once.
            while (inputIndex >= 0)
            {
                while (targetIndex >= 0)
                {
                    if (tempInputSequence[inputIndex] == tempTargetSequence[targetIndex])
                    {
                        tempInputSequence.RemoveAt(inputIndex);
                        tempTargetSequence.RemoveAt(targetIndex);
                        thinnedHits += 1;
                        // After a pair is removed, the target scan restarts from the new last
                        // element and the next input value is tried within the same inner loop.
                        targetIndex = tempTargetSequence.Count - 1;
                        inputIndex--;
                        if (inputIndex >= 0)
                        {
                            continue;
                        }
                        break;
                    }
                    else
                    {
                        targetIndex--;
                    }
                }
                inputIndex--;
                targetIndex = tempTargetSequence.Count - 1;
            }

            // Check if complete match is above criteria
            if (normalHits == targetSequence.Count && inputSequence.Count == targetSequence.Count)
            {
                // Needs equal lengths and every position matching; thinned hits never make an
                // answer correct.
                correct = true;
            }

            return (correct, normalHits, thinnedHits);
        }
    }
}
