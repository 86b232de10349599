// Working replacement of the RALNOFEN tools library: random orders of element types under the caller's constraints.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Mathematics
{
    // Builds a random order holding each element type its given number of times. Each attempt (numbered from 0) may set
    // looser constraints in InitializeAttempt, which returns false when there are no more attempts; TestElement accepts
    // or refuses an element type as the next one after CurrentSequence.
    public abstract class ElementTypeSequenceGenerator
    {
        private const int TriesPerAttempt = 200;

        private static readonly Random random = new Random();

        private readonly int[] counts;
        private readonly List<int> currentSequence = new List<int>();

        protected ElementTypeSequenceGenerator(int[] counts)
        {
            this.counts = counts.Select(c => Math.Max(0, c)).ToArray();
        }

        protected IReadOnlyList<int> CurrentSequence
        {
            get { return currentSequence; }
        }

        protected virtual bool InitializeAttempt(int attemptNumber)
        {
            currentSequence.Clear();
            return true;
        }

        protected virtual bool TestElement(int elementType)
        {
            return true;
        }

        // The full sequence, or null when no attempt could satisfy the constraints.
        protected List<int> GenerateFullList()
        {
            int total = counts.Sum();
            for (int attempt = 0; InitializeAttempt(attempt); attempt++)
            {
                for (int tries = 0; tries < TriesPerAttempt; tries++)
                {
                    if (TryBuild(total))
                    {
                        return new List<int>(currentSequence);
                    }
                }
            }
            return null;
        }

        private bool TryBuild(int total)
        {
            currentSequence.Clear();
            int[] remaining = (int[])counts.Clone();
            while (currentSequence.Count < total)
            {
                List<int> candidates = Enumerable.Range(0, remaining.Length).Where(t => remaining[t] > 0).ToList();
                bool placed = false;
                while (candidates.Count > 0 && !placed)
                {
                    int pick = PickWeighted(candidates, remaining);
                    if (TestElement(pick))
                    {
                        currentSequence.Add(pick);
                        remaining[pick]--;
                        placed = true;
                    }
                    else
                    {
                        candidates.Remove(pick);
                    }
                }
                if (!placed)
                {
                    return false;
                }
            }
            return true;
        }

        private static int PickWeighted(List<int> candidates, int[] remaining)
        {
            int draw;
            lock (random)
            {
                draw = random.Next(candidates.Sum(t => remaining[t]));
            }
            foreach (int type in candidates)
            {
                draw -= remaining[type];
                if (draw < 0)
                {
                    return type;
                }
            }
            return candidates[candidates.Count - 1];
        }
    }
}
