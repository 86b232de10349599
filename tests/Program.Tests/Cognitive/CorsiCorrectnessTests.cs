/*
 * Checks CorrectnessChecker.CheckCorrectness on a shown sequence against a tapped one: whether the
 * answer is correct, and how many taps count as normal hits in place or as thinned hits.
 */
using System.Collections.Generic;
using Cognitive.CorsiBlocks;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class CorsiCorrectnessTests
    {
        [Fact]
        public void ExactSequenceIsCorrectWithAllHitsInPlace()
        {
            var result = CorrectnessChecker.CheckCorrectness(new List<int> { 3, 1, 4 }, new List<int> { 3, 1, 4 });

            Assert.True(result.correct);
            Assert.Equal(3, result.normalHits);
            Assert.Equal(0, result.thinnedHits);
        }

        [Fact]
        public void SwappedBlocksCountAsThinnedHitsAndFail()
        {
            // Swapping 3 and 1 leaves only the 4 in its place, which gives one normal hit, and the
            // two swapped blocks count as thinned hits.
            var result = CorrectnessChecker.CheckCorrectness(new List<int> { 3, 1, 4 }, new List<int> { 1, 3, 4 });

            Assert.False(result.correct);
            Assert.Equal(1, result.normalHits);
            Assert.Equal(2, result.thinnedHits);
        }

        [Fact]
        public void ShortAnswerIsNeverCorrect()
        {
            // The two taps match the first two positions and still count as normal hits, even
            // though the answer fails for being short.
            var result = CorrectnessChecker.CheckCorrectness(new List<int> { 3, 1, 4 }, new List<int> { 3, 1 });

            Assert.False(result.correct);
            Assert.Equal(2, result.normalHits);
        }
    }
}
