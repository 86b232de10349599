// Working replacement of the RALNOFEN tools library: collection and UI extension methods.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace RALNOFEN.Extensions
{
    public static class CollectionExtensions
    {
        private static readonly Random shared = new Random();

        private static Random Shared()
        {
            lock (shared)
            {
                return new Random(shared.Next());
            }
        }

        // Fisher-Yates shuffle in place.
        public static void Shuffle<T>(this IList<T> list, Random randomizer = null)
        {
            randomizer = randomizer ?? Shared();
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = randomizer.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static T[] Shuffled<T>(this IEnumerable<T> values, Random randomizer = null)
        {
            T[] array = values.ToArray();
            array.Shuffle(randomizer);
            return array;
        }

        public static T RandomValue<T>(this IList<T> list, Random randomizer = null)
        {
            if (list.Count == 0)
            {
                throw new InvalidOperationException("No values to choose from");
            }
            return list[(randomizer ?? Shared()).Next(list.Count)];
        }
    }

    public static class RectTransformExtensions
    {
        // Whether the child's corners all lie inside the parent's rectangle (in world space).
        public static bool IsChildFullyVisible(this RectTransform parent, RectTransform child)
        {
            Vector3[] parentCorners = new Vector3[4];
            Vector3[] childCorners = new Vector3[4];
            parent.GetWorldCorners(parentCorners);
            child.GetWorldCorners(childCorners);
            float minX = Math.Min(parentCorners[0].x, parentCorners[2].x);
            float maxX = Math.Max(parentCorners[0].x, parentCorners[2].x);
            float minY = Math.Min(parentCorners[0].y, parentCorners[2].y);
            float maxY = Math.Max(parentCorners[0].y, parentCorners[2].y);
            return childCorners.All(c => c.x >= minX && c.x <= maxX && c.y >= minY && c.y <= maxY);
        }
    }
}

namespace RALNOFEN.Extensions.Linq
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> ToSingleItemEnumberable<T>(this T item)
        {
            yield return item;
        }
    }
}
