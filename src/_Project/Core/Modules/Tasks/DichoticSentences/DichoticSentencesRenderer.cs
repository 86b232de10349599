/*
 * Builds each dichotic trial by drawing an ordered pair of different sentence indices from 0 to 5
 * and mixing the two transformed tracks. Pairs come from an auto-refilling bag of the 30
 * combinations. A draw is rejected while it repeats the previous trial's first or second index,
 * and rejected pairs are put back into the bag. lastTrial holds the pair used last, which
 * GetTargets reports and VerifyTargets checks.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.DataStructures.Generic;

namespace Stimuli.DichoticSentences
{
	public class DichoticSentencesRenderer : SoundBase
	{
		private DichoticSentencesStimulus Stimulus => stimBase as DichoticSentencesStimulus;
		private (int, int) lastTrial = (-1,-1);
		private readonly DepletableBag<(int, int)> trialCollection;

		public DichoticSentencesRenderer(DichoticSentencesStimulus stimulus) : base(stimulus)
		{
			trialCollection = new DepletableBag<(int, int)>(Randomizer);
			for (var i = 0;i < 6;++i)
			{
				for (var j = 0;j < 6;++j)
				{
					if(i==j) continue;
					trialCollection.Add((i,j));
				}
			}
			trialCollection.AutoRefill = true;
		}

		/// <summary>
		/// True only when the responses contain both indices of the last trial; extra responses do
		/// not make it fail.
		/// </summary>
		public bool VerifyTargets(IEnumerable<int> responses) => responses.Contains(lastTrial.Item1) && responses.Contains(lastTrial.Item2);

		public IEnumerable<int> GetTargets()
		{
			yield return lastTrial.Item1;
			yield return lastTrial.Item2;
		}

		private readonly List<(int, int)> rejects = new List<(int, int)>();
		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			rejects.Clear();
			var nextIndices = trialCollection.PopNext();
			// The loop also stops once the bag reports a count of zero, keeping the last pair
			// drawn even if it shares an index with the previous trial.
			while (trialCollection.Count > 0 && (nextIndices.Item1 == lastTrial.Item1 || nextIndices.Item2 == lastTrial.Item2))
			{
				rejects.Add(nextIndices);
				nextIndices = trialCollection.PopNext();
			}

			lastTrial = nextIndices;

			if (rejects.Count > 0)
			{
				foreach (var tuple in rejects)
				{
					trialCollection.ReplenishValue(tuple);
				}
				rejects.Clear();
			}

			var trackA = Stimulus.TrackAProperties.ApplyTransforms(DichoticSentencesLibrary.GetSentenceTrack(nextIndices.Item1),
														   target);
			var trackB = Stimulus.TrackBProperties.ApplyTransforms(DichoticSentencesLibrary.GetSentenceTrack(nextIndices.Item2),
														   target);
			return new StreamAdder(trackA, trackB);
		}
	}
}
