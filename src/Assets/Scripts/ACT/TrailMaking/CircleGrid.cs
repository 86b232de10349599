/*
 * Holds fixed sets of labelled points and adapts them to the current screen. Every coordinate
 * shown lies between 0 and 1. Each grid is built from a Circle array, with y optionally flipped at
 * construction. FixCircleGridOrientation then does one of two things: it squeezes sample grids
 * into the middle half of the screen's longer axis, or it turns other grids a quarter turn when
 * their stored orientation differs from the screen's. Lookups by label go through a lazily filled
 * dictionary that mirrors the static array, and ModifyCircles lets callers remap every point
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ACT.TrailMaking
{
    /// <summary>
    /// An immutable label and position pair. Every transform returns a new Circle, so a transformed
    /// copy never affects the grid it came from.
    /// </summary>
    public readonly struct Circle
    {
        public readonly string label;
        public readonly Vector2 position;

        public Circle(string label, Vector2 position)
        {
            this.label = label;
            this.position = position;
        }

        /// <summary>
        /// Mirrors vertically within the unit range: y 0.2 becomes 0.8, while x and the label stay
        /// the same. Applying it twice restores the original position.
        /// </summary>
        public Circle InvertedY => new Circle(label, new Vector2(position.x, 1f - position.y));

        /// <summary>
        /// Maps a point from a sub-rectangle that starts at (offsetX, offsetY) with the given sizes
        /// onto 0..1. For example, offsetX 0.25 and sizeX 0.5 send x 0.5 to 0.5 and x 0.75 to 1,
        /// which undoes the 0.5 * x + 0.25 squeeze in FixCircleGridOrientation. A size of zero
        /// gives an infinite or NaN coordinate rather than an exception, because this is float
        /// division.
        /// </summary>
        public Circle Rescaled(float offsetX, float sizeX, float offsetY, float sizeY)
        {
            return new Circle(label, new Vector2((position.x - offsetX) / sizeX, (position.y - offsetY) / sizeY));
        }
    }

    public class CircleGrid
    {
        /// <summary>
        /// The built-in grids, in the order GetGridLabels reports them. The constructor arguments
        /// are label, isSample, isLandscape and invertedY, and each grid lists its circles in label
        /// sequence (1, 2, 3… or 1, A, 2, B…). Labels must stay unique, because
        /// GetCircleGridByLabel keys its cache by label and compares the cache size with this
        /// array's length.
        /// </summary>
        public readonly static CircleGrid[] hardcodedCircleGrids = new CircleGrid[]
        {
            new CircleGrid("Part A - SAMPLE", true, true, true, new Circle[]
            {
                new Circle("1", new Vector2(0.505f, 0.573f)),
                new Circle("2", new Vector2(0.719f, 0.167f)),
                new Circle("3", new Vector2(0.885f, 0.567f)),
                new Circle("4", new Vector2(0.701f, 0.463f)),
                new Circle("5", new Vector2(0.737f, 0.801f)),
                new Circle("6", new Vector2(0.165f, 0.805f)),
                new Circle("7", new Vector2(0.147f, 0.335f)),
                new Circle("8", new Vector2(0.439f, 0.289f))
            }),

            new CircleGrid("Part A", false, false, true, new Circle[]
            {
                new Circle("1", new Vector2(0.715f, 0.567f)),
                new Circle("2", new Vector2(0.490f, 0.674f)),
                new Circle("3", new Vector2(0.775f, 0.730f)),
                new Circle("4", new Vector2(0.766f, 0.368f)),
                new Circle("5", new Vector2(0.434f, 0.390f)),
                new Circle("6", new Vector2(0.610f, 0.475f)),
                new Circle("7", new Vector2(0.420f, 0.566f)),
                new Circle("8", new Vector2(0.270f, 0.706f)),
                new Circle("9", new Vector2(0.313f, 0.817f)),
                new Circle("10", new Vector2(0.391f, 0.695f)),
                new Circle("11", new Vector2(0.647f, 0.842f)),
                new Circle("12", new Vector2(0.158f, 0.871f)),
                new Circle("13", new Vector2(0.262f, 0.472f)),
                new Circle("14", new Vector2(0.148f, 0.598f)),
                new Circle("15", new Vector2(0.130f, 0.111f)),
                new Circle("16", new Vector2(0.273f, 0.259f)),
                new Circle("17", new Vector2(0.556f, 0.095f)),
                new Circle("18", new Vector2(0.509f, 0.294f)),
                new Circle("19", new Vector2(0.808f, 0.182f)),
                new Circle("20", new Vector2(0.648f, 0.172f)),
                new Circle("21", new Vector2(0.890f, 0.096f)),
                new Circle("22", new Vector2(0.895f, 0.362f)),
                new Circle("23", new Vector2(0.909f, 0.873f)),
                new Circle("24", new Vector2(0.843f, 0.546f)),
                new Circle("25", new Vector2(0.802f, 0.845f))
            }),

            new CircleGrid("Part B - SAMPLE", true, true, true, new Circle[]
            {
                new Circle("1", new Vector2(0.455f, 0.629f)),
                new Circle("A", new Vector2(0.705f, 0.171f)),
                new Circle("2", new Vector2(0.887f, 0.575f)),
                new Circle("B", new Vector2(0.675f, 0.487f)),
                new Circle("3", new Vector2(0.735f, 0.837f)),
                new Circle("C", new Vector2(0.179f, 0.795f)),
                new Circle("4", new Vector2(0.103f, 0.223f)),
                new Circle("D", new Vector2(0.411f, 0.231f))
            }),

            new CircleGrid("Part B", false, false, true, new Circle[]
            {
                new Circle("1", new Vector2(0.528f, 0.438f)),
                new Circle("A", new Vector2(0.704f, 0.687f)),
                new Circle("2", new Vector2(0.315f, 0.748f)),
                new Circle("B", new Vector2(0.460f, 0.213f)),
                new Circle("3", new Vector2(0.463f, 0.333f)),
                new Circle("C", new Vector2(0.664f, 0.537f)),
                new Circle("4", new Vector2(0.563f, 0.194f)),
                new Circle("D", new Vector2(0.797f, 0.159f)),
                new Circle("5", new Vector2(0.793f, 0.472f)),
                new Circle("E", new Vector2(0.821f, 0.810f)),
                new Circle("6", new Vector2(0.459f, 0.776f)),
                new Circle("F", new Vector2(0.231f, 0.834f)),
                new Circle("7", new Vector2(0.347f, 0.423f)),
                new Circle("G", new Vector2(0.235f, 0.612f)),
                new Circle("8", new Vector2(0.189f, 0.165f)),
                new Circle("H", new Vector2(0.256f, 0.492f)),
                new Circle("9", new Vector2(0.335f, 0.166f)),
                new Circle("I", new Vector2(0.661f, 0.156f)),
                new Circle("10", new Vector2(0.904f, 0.099f)),
                new Circle("J", new Vector2(0.872f, 0.690f)),
                new Circle("11", new Vector2(0.892f, 0.873f)),
                new Circle("K", new Vector2(0.147f, 0.872f)),
                new Circle("12", new Vector2(0.134f, 0.573f)),
                new Circle("L", new Vector2(0.195f, 0.773f)),
                new Circle("13", new Vector2(0.132f, 0.112f))
            }),

            new CircleGrid("Part A - SAMPLE v2", true, true, false, new Circle[]
            {
                new Circle("1", new Vector2(0.542f, 0.398f)),
                new Circle("2", new Vector2(0.632f, 0.772f)),
                new Circle("3", new Vector2(0.854f, 0.548f)),
                new Circle("4", new Vector2(0.719f, 0.434f)),
                new Circle("5", new Vector2(0.783f, 0.134f)),
                new Circle("6", new Vector2(0.206f, 0.211f)),
                new Circle("7", new Vector2(0.104f, 0.586f)),
                new Circle("8", new Vector2(0.387f, 0.604f))
            }),

            new CircleGrid("Part A v2", false, true, false, new Circle[]
            {
                new Circle("1", new Vector2(0.715f, 0.616f)),
                new Circle("2", new Vector2(0.832f, 0.471f)),
                new Circle("3", new Vector2(0.830f, 0.716f)),
                new Circle("4", new Vector2(0.375f, 0.732f)),
                new Circle("5", new Vector2(0.487f, 0.453f)),
                new Circle("6", new Vector2(0.585f, 0.587f)),
                new Circle("7", new Vector2(0.647f, 0.405f)),
                new Circle("8", new Vector2(0.820f, 0.187f)),
                new Circle("9", new Vector2(0.911f, 0.232f)),
                new Circle("10", new Vector2(0.821f, 0.345f)),
                new Circle("11", new Vector2(0.932f, 0.461f)),
                new Circle("12", new Vector2(0.932f, 0.076f)),
                new Circle("13", new Vector2(0.521f, 0.141f)),
                new Circle("14", new Vector2(0.617f, 0.054f)),
                new Circle("15", new Vector2(0.120f, 0.061f)),
                new Circle("16", new Vector2(0.269f, 0.166f)),
                new Circle("17", new Vector2(0.057f, 0.327f)),
                new Circle("18", new Vector2(0.283f, 0.395f)),
                new Circle("19", new Vector2(0.212f, 0.637f)),
                new Circle("20", new Vector2(0.198f, 0.452f)),
                new Circle("21", new Vector2(0.040f, 0.520f)),
                new Circle("22", new Vector2(0.145f, 0.907f)),
                new Circle("23", new Vector2(0.911f, 0.945f)),
                new Circle("24", new Vector2(0.509f, 0.826f)),
                new Circle("25", new Vector2(0.933f, 0.795f))
            }),

            new CircleGrid("Part B - SAMPLE v2", true, true, false, new Circle[]
            {
                new Circle("1", new Vector2(0.542f, 0.398f)),
                new Circle("A", new Vector2(0.632f, 0.772f)),
                new Circle("2", new Vector2(0.854f, 0.548f)),
                new Circle("B", new Vector2(0.719f, 0.434f)),
                new Circle("3", new Vector2(0.783f, 0.134f)),
                new Circle("C", new Vector2(0.206f, 0.211f)),
                new Circle("4", new Vector2(0.104f, 0.586f)),
                new Circle("D", new Vector2(0.387f, 0.604f))
            }),

            new CircleGrid("Part B v2", false, true, false, new Circle[]
            {
                new Circle("1", new Vector2(0.438f, 0.507f)),
                new Circle("A", new Vector2(0.743f, 0.703f)),
                new Circle("2", new Vector2(0.715f, 0.364f)),
                new Circle("B", new Vector2(0.186f, 0.462f)),
                new Circle("3", new Vector2(0.305f, 0.568f)),
                new Circle("C", new Vector2(0.516f, 0.704f)),
                new Circle("4", new Vector2(0.139f, 0.701f)),
                new Circle("D", new Vector2(0.149f, 0.845f)),
                new Circle("5", new Vector2(0.583f, 0.844f)),
                new Circle("E", new Vector2(0.821f, 0.782f)),
                new Circle("6", new Vector2(0.798f, 0.538f)),
                new Circle("F", new Vector2(0.885f, 0.302f)),
                new Circle("7", new Vector2(0.446f, 0.234f)),
                new Circle("G", new Vector2(0.567f, 0.157f)),
                new Circle("8", new Vector2(0.059f, 0.122f)),
                new Circle("H", new Vector2(0.272f, 0.268f)),
                new Circle("9", new Vector2(0.127f, 0.277f)),
                new Circle("I", new Vector2(0.047f, 0.619f)),
                new Circle("10", new Vector2(0.056f, 0.927f)),
                new Circle("J", new Vector2(0.680f, 0.876f)),
                new Circle("11", new Vector2(0.910f, 0.923f)),
                new Circle("K", new Vector2(0.936f, 0.073f)),
                new Circle("12", new Vector2(0.487f, 0.057f)),
                new Circle("L", new Vector2(0.748f, 0.171f))
            })
        };


        /// <summary>
        /// The key used by GetCircleGridByLabel, and the value GetGridLabels yields.
        /// </summary>
        public string Label { get; private set; }
        public bool IsSample { get; private set; }
        /// <summary>
        /// The orientation the stored coordinates were laid out for. FixCircleGridOrientation
        /// compares it with the screen to decide whether to rotate non-sample grids.
        /// </summary>
        public bool IsLandscape { get; private set; }
        /// <summary>
        /// ModifyCircles replaces this array as a whole, so a reference taken earlier still holds
        /// the points from before the change.
        /// </summary>
        public Circle[] Circles { get; private set; }


        /// <summary>
        /// When invertedY is set, each y is flipped once here (y becomes 1 - y) into a new array.
        /// Otherwise the caller's array is kept by reference, so later writes into it show through.
        /// </summary>
        public CircleGrid(string label, bool isSample, bool isLandscape, bool invertedY, Circle[] circles)
        {
            Label = label;
            IsSample = isSample;
            IsLandscape = isLandscape;
            Circles = invertedY ? circles.Select(c => c.InvertedY).ToArray() : circles;
        }

        /// <summary>
        /// Returns a grid suited to the current Screen size, or null for null input. Sample grids
        /// always get a new, squeezed copy. Other grids are rotated only when their IsLandscape
        /// differs from the screen's; otherwise the very same instance comes back, shared with
        /// every other holder, including the static table if it came from there.
        /// </summary>
        public static CircleGrid FixCircleGridOrientation(CircleGrid circleGrid)
        {
            if (circleGrid == null)
            {
                return null;
            }

            var result = circleGrid;

            // A square screen counts as portrait here.
            var isLandscape = Screen.width > Screen.height;
            // The copy is built with invertedY false, so the empty array it is given is kept by
            // reference and filled in below. The source coordinates were already flipped when the
            // source grid was built, so they must not be flipped again.
            if (circleGrid.IsSample)
            {
                // Sample version
                result = new CircleGrid(circleGrid.Label, circleGrid.IsSample, circleGrid.IsLandscape,
                    false, new Circle[circleGrid.Circles.Length]);

                if (isLandscape)
                {
                    // Squeeze to 25% - 75%
                    for (var i = 0; i < result.Circles.Length; i++)
                    {
                        var circle = circleGrid.Circles[i];
                        // Landscape: x is halved and shifted by 0.25, so 0 maps to 0.25, 1 to 0.75
                        // and 0.505 to 0.5025; y is untouched.
                        result.Circles[i] = new Circle(circle.label,
                            new Vector2(0.5f * circle.position.x + 0.25f, circle.position.y));
                    }
                }
                else
                {
                    // Squeeze to 25% - 75%
                    for (var i = 0; i < result.Circles.Length; i++)
                    {
                        var circle = circleGrid.Circles[i];
                        // Portrait: the same squeeze is applied to y instead, so 0.2 becomes 0.35
                        // and x is untouched.
                        result.Circles[i] = new Circle(circle.label,
                            new Vector2(circle.position.x, 0.5f * circle.position.y + 0.25f));
                    }
                }
            }
            else
            {
                // Rotation happens only on a mismatch. The copy's IsLandscape is set to the
                // opposite of the source's, which now matches the screen, so passing the copy back
                // in returns it unchanged.
                if (isLandscape != circleGrid.IsLandscape)
                {
                    result = new CircleGrid(circleGrid.Label, circleGrid.IsSample, !circleGrid.IsLandscape,
                        false, new Circle[circleGrid.Circles.Length]);
                    for (var i = 0; i < result.Circles.Length; i++)
                    {
                        var circle = circleGrid.Circles[i];
                        // A quarter turn: (x, y) becomes (y, 1 - x), so (0.2, 0.7) goes to (0.7,
                        // 0.8). Distances between points are preserved in normalised coordinates,
                        // so the relative layout keeps its shape.
                        result.Circles[i] = new Circle(circle.label, new Vector2(circle.position.y, 1f - circle.position.x));
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Builds a new array by passing each circle through modifier in order; the old array is
        /// not written to. If modifier throws, Circles stays unchanged, because the assignment
        /// happens only after ToArray completes.
        /// </summary>
        public void ModifyCircles(Func<Circle, Circle> modifier)
        {
            Circles = Circles.Select(modifier).ToArray();
        }

        /// <summary>
        /// A lazy cache of hardcodedCircleGrids keyed by Label, filled by GetCircleGridByLabel.
        /// </summary>
        private readonly static Dictionary<string, CircleGrid> hardcodedCircleGridByLabel =
            new Dictionary<string, CircleGrid>();

        /// <summary>
        /// Yields the labels lazily in array order; nothing is read until the caller enumerates.
        /// </summary>
        public static IEnumerable<string> GetGridLabels()
        {
            for (var i = 0; i < hardcodedCircleGrids.Length; i++)
            {
                yield return hardcodedCircleGrids[i].Label;
            }
        }

        public static CircleGrid GetCircleGridByLabel(string label)
        {
            // Null or empty labels return null instead of throwing.
            if (label == null || label.Length == 0)
            {
                return null;
            }

            lock (hardcodedCircleGridByLabel)
            {
                // The cache is rebuilt whenever its size differs from the array's, which with
                // unique labels happens on the first call only. The lock stops two first callers
                // from filling it at the same time.
                if (hardcodedCircleGridByLabel.Count != hardcodedCircleGrids.Length)
                {
                    hardcodedCircleGridByLabel.Clear();
                    foreach (var circleGrid in hardcodedCircleGrids)
                    {
                        hardcodedCircleGridByLabel[circleGrid.Label] = circleGrid;
                    }
                }
            }

            // An unknown non-empty label throws KeyNotFoundException from the dictionary indexer
            // rather than returning null.
            return hardcodedCircleGridByLabel[label];
        }
    }
}
