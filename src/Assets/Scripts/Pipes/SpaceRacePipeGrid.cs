/*
 * Builds and checks a grid of pipe tiles for a path puzzle. Cells are stored column by column in
 * flat arrays: one array holds the intended pipes and another holds the pipes currently placed.
 * GenerateGrid walks a random path from the left edge to the right edge, using HasPathToEnd and
 * AdjacentIndices so that each step can still reach the right edge. It then fills every other cell
 * with a random pipe that doesn't point off the top or bottom. The second constructor restores the
 * arrays from saved text instead. IsGridComplete traces flow through the current layout from each
 * left-edge row, and the static RotatePipe overloads turn one pipe into another.
 */
using RALNOFEN.Extensions;
using LightJson;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Stimuli.Pipes
{
    public class SpaceRacePipeGrid
    {
        /// <summary>
        /// Text names for pipe values, indexed by the value's integer. The JSON properties write
        /// these names and ParsePipeType reads them back, so this order must match the order of the
        /// pipe enumeration.
        /// </summary>
        private readonly string[] pipeTypeStrings = {"LT", "RT", "RB", "LB", "LR", "TB", "Max"};

        private readonly int width;
        private readonly int height;
        private readonly int numCells;
        /// <summary>
        /// One state per cell. GenerateGrid sets every entry to Unrevealed, and the second
        /// RotatePipe overload turns a state into a rotation count.
        /// </summary>
        public SpaceRacePipeState[] CellState { get; private set; }
        /// <summary>
        /// True for each cell on the intended path; CorrectPathLength equals the number of true
        /// entries.
        /// </summary>
        public bool[] CellCorrect { get; private set; }
        /// <summary>
        /// Intended pipe per cell. Path cells hold the pipe joining their path neighbours; other
        /// cells hold random filler when generated, or a copy of CurrentGrid when loaded.
        /// </summary>
        public SpaceRacePipeType[] CorrectGrid { get; private set; }
        /// <summary>
        /// Pipes currently placed, which is the layout IsGridComplete traces. GenerateGrid leaves
        /// every entry at Max.
        /// </summary>
        public SpaceRacePipeType[] CurrentGrid { get; private set; }
        public int CorrectPathLength { get; private set; }


        /// <summary>
        /// Written as JSON booleans; LoadGrid reads this form back with bool.Parse.
        /// </summary>
        public JsonArray CellCorrectJson =>
            new JsonArray(CellCorrect.Select(v => new JsonValue(v)).ToArray());

        /// <summary>
        /// Written as pipe names, so an LR cell becomes "LR". LoadGrid accepts these names or plain
        /// integers.
        /// </summary>
        public JsonArray CorrectGridJson =>
            new JsonArray(CorrectGrid.Select(v => new JsonValue(pipeTypeStrings[(int) v])).ToArray());

        public JsonArray CurrentGridJson =>
            new JsonArray(CurrentGrid.Select(v => new JsonValue(pipeTypeStrings[(int) v])).ToArray());

        /// <summary>
        /// Sizes the per-cell arrays before GenerateGrid runs, because GenerateGrid writes into
        /// CellState and CellCorrect.
        /// </summary>
        public SpaceRacePipeGrid(int width, int height)
        {
            this.width = width;
            this.height = height;
            numCells = width * height;
            CellState = new SpaceRacePipeState[numCells];
            CellCorrect = new bool[numCells];
            GenerateGrid();
        }

        /// <summary>
        /// Uses the same sizing, then restores state from three bracketed, comma-separated array
        /// strings.
        /// </summary>
        public SpaceRacePipeGrid(int width, int height, string gridJsonCellCorrect, string gridJsonCorrect,
            string gridJsonCurrent)
        {
            this.width = width;
            this.height = height;
            numCells = width * height;
            CellState = new SpaceRacePipeState[numCells];
            CellCorrect = new bool[numCells];
            LoadGrid(gridJsonCellCorrect, gridJsonCorrect, gridJsonCurrent);
        }

        /// <summary>
        /// Column-major index: with height 4, cell (2, 1) maps to 2*4+1 = 9.
        /// </summary>
        public int FlatIndex(int i, int j)
        {
            return i * height + j;
        }

        /// <summary>
        /// Inverse of FlatIndex: with height 4, 9 gives (9/4, 9%4) = (2, 1).
        /// </summary>
        public (int i, int j) SeparateIndex(int flatIndex)
        {
            return (flatIndex / height, flatIndex % height);
        }

        /// <summary>
        /// Yields in-grid neighbours in this order: right, left, up (j-1), down (j+1). The left
        /// neighbour is withheld for cells in the last column, so from there a path can only move
        /// vertically or leave to the right.
        /// </summary>
        private IEnumerable<(int, int)> AdjacentIndices(int i, int j)
        {
            if (i + 1 < width) yield return (i + 1, j);
            if (i - 1 >= 0 && i != width - 1) yield return (i - 1, j);
            if (j - 1 >= 0) yield return (i, j - 1);
            if (j + 1 < height) yield return (i, j + 1);
        }

        /// <summary>
        /// Depth-first search over blank (Max) cells. It returns true when a chain of blank
        /// neighbours leads from startIndex to the last column, and false at once for a non-blank
        /// start.
        /// </summary>
        private bool HasPathToEnd(SpaceRacePipeType[] grid, int startIndex)
        {
            if (grid[startIndex] != SpaceRacePipeType.Max) return false;

            var (i, j) = SeparateIndex(startIndex);
            if (i == width - 1) return true;

            // The start is marked LR in a fresh copy so deeper calls can't step back onto it.
            // Because each call makes its own copy, one branch's marks never block its sibling
            // branches.
            var newGrid = (SpaceRacePipeType[]) grid.Clone();
            newGrid[startIndex] = SpaceRacePipeType.LR;
            foreach (var (adjI, adjJ) in AdjacentIndices(i, j))
            {
                var adjIndex = FlatIndex(adjI, adjJ);
                if (grid[adjIndex] != SpaceRacePipeType.Max) continue;
                if (HasPathToEnd(newGrid, adjIndex)) return true;
            }

            return false;
        }

        /// <summary>
        /// Tries each left-edge row from top to bottom, starting with flow entering column 0 while
        /// moving right. It returns true for the first row whose trace leaves through the right
        /// edge, with path listing every cell visited. Each pipe joins exactly two sides, so a
        /// trace can't loop. It ends by leaving the grid, reaching a blank cell, or meeting a pipe
        /// with no open side facing it.
        /// </summary>
        public bool IsGridComplete(out List<int> path)
        {
            for (var j = 0; j < height; j++)
            {
                path = new List<int>();
                var i = 0;
                var startingJ = j;

                // Starting on left side is always a Right flow direction
                var flowDir = PipeDir.Right;

                while (true)
                {
                    path.Add(FlatIndex(i, startingJ));
                    var currPipe = CurrentGrid[FlatIndex(i, startingJ)];
                    if (currPipe == SpaceRacePipeType.Max)
                    {
                        break;
                    }

                    var flowOut = false;
                    var nextFlowDir = PipeDir.Left; // Filler value; if no matching pipe, inner loop will be broken
                    // flowDir is the direction of travel, so the pipe must be open on the opposite
                    // side. For example, moving Right means entering through the left side: LR, LB
                    // and LT accept the flow, and LB turns it down.
                    switch (flowDir)
                    {
                        case PipeDir.Left:
                            if (currPipe == SpaceRacePipeType.LR)
                            {
                                nextFlowDir = PipeDir.Left;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.RB)
                            {
                                nextFlowDir = PipeDir.Bottom;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.RT)
                            {
                                nextFlowDir = PipeDir.Top;
                                flowOut = true;
                            }

                            break;
                        case PipeDir.Right:
                            if (currPipe == SpaceRacePipeType.LR)
                            {
                                nextFlowDir = PipeDir.Right;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.LB)
                            {
                                nextFlowDir = PipeDir.Bottom;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.LT)
                            {
                                nextFlowDir = PipeDir.Top;
                                flowOut = true;
                            }

                            break;
                        case PipeDir.Top:
                            if (currPipe == SpaceRacePipeType.TB)
                            {
                                nextFlowDir = PipeDir.Top;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.RB)
                            {
                                nextFlowDir = PipeDir.Right;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.LB)
                            {
                                nextFlowDir = PipeDir.Left;
                                flowOut = true;
                            }

                            break;
                        case PipeDir.Bottom:
                            if (currPipe == SpaceRacePipeType.TB)
                            {
                                nextFlowDir = PipeDir.Bottom;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.RT)
                            {
                                nextFlowDir = PipeDir.Right;
                                flowOut = true;
                            }
                            else if (currPipe == SpaceRacePipeType.LT)
                            {
                                nextFlowDir = PipeDir.Left;
                                flowOut = true;
                            }

                            break;
                    }

                    if (!flowOut)
                    {
                        break;
                    }

                    // Top decreases j, so row 0 is the top edge.
                    switch (nextFlowDir)
                    {
                        case PipeDir.Left:
                            --i;
                            break;
                        case PipeDir.Right:
                            ++i;
                            break;
                        case PipeDir.Top:
                            --startingJ;
                            break;
                        case PipeDir.Bottom:
                            ++startingJ;
                            break;
                    }

                    // Leaving through the left, top or bottom edge fails this row. Only stepping
                    // past the last column (i == width) counts as success.
                    if (i < 0 || startingJ < 0 || startingJ >= height) break;
                    if (i == width) return true;
                    flowDir = nextFlowDir;
                }
            }

            // Reached only when no row reaches the right edge.
            path = null;
            return false;
        }

        /// <summary>
        /// Each entry lands at its flat index. A string with more than width*height entries throws
        /// IndexOutOfRangeException, and cells beyond a shorter string keep their default values.
        /// </summary>
        private void LoadGrid(string gridJsonCellCorrect, string gridJsonCorrect, string gridJsonCurrent)
        {
            CorrectGrid = new SpaceRacePipeType[numCells];
            CurrentGrid = new SpaceRacePipeType[numCells];

            // JsonArray toStringed, then parsed is not a JsonArray.
            var currentValues =
                gridJsonCurrent.Trim(new[] {'[', ']'}).Split(new[] {','});
            var i = 0;
            for (; i < currentValues.Length; i++)
            {
                CurrentGrid[i] = ParsePipeType(currentValues[i]);
            }

            var cellCorrectValues =
                gridJsonCellCorrect.Trim(new[] {'[', ']'}).Split(new[] {','});
            int u;
            for (u = 0; u < cellCorrectValues.Length; u++)
            {
                CellCorrect[u] = bool.Parse(cellCorrectValues[u]);
            }

            var correctValues =
                gridJsonCorrect.Trim(new[] {'[', ']'}).Split(new[] {','});
            for (var v = 0; v < correctValues.Length; v++)
            {
                // Cells off the intended path copy the current pipe, so only path cells can differ
                // between CorrectGrid and CurrentGrid. This step reads CellCorrect, so the
                // cell-correct string has to be parsed first.
                CorrectGrid[v] = CellCorrect[v]
                    ? ParsePipeType(correctValues[v])
                    : CurrentGrid[v];
            }

            // Counts the true entries, starting from the property's initial 0; LoadGrid runs only
            // from the constructor.
            foreach (var t in CellCorrect)
            {
                CorrectPathLength += t ? 1 : 0;
            }
        }

        /// <summary>
        /// Accepts either an integer, which is cast directly, or a name with surrounding spaces and
        /// quotes removed. A quoted name such as "TB" is looked up by its position in
        /// pipeTypeStrings.
        /// </summary>
        private SpaceRacePipeType ParsePipeType(string value)
        {
            var s = value.Trim().Trim('"');
            return int.TryParse(s, out var n)
                ? (SpaceRacePipeType) n
                : (SpaceRacePipeType) System.Array.IndexOf(pipeTypeStrings, s);
        }

        private void GenerateGrid()
        {
            CorrectGrid = new SpaceRacePipeType[numCells];
            CurrentGrid = new SpaceRacePipeType[numCells];
            CorrectPathLength = 0;

            // Initialize array
            for (var i = 0; i < numCells; i++)
            {
                CorrectGrid[i] = SpaceRacePipeType.Max;
                CurrentGrid[i] = SpaceRacePipeType.Max;
                CellState[i] = SpaceRacePipeState.Unrevealed;
                CellCorrect[i] = false;
            }

            // The correct path starts on the left edge at a random row
            // and continues until it leaves the grid.
            var rowRand = Random.Range(0, height);

            // prevI starts one column left of the grid, so the first cell counts as entered from
            // the left edge (dI = 1).
            int i1 = 0, j1 = rowRand;
            int prevI = i1 - 1, prevJ = j1;

            while (i1 >= 0 && i1 < width && j1 >= 0 && j1 < height)
            {
                // Marking the cell non-blank (LR for now) stops HasPathToEnd from routing the rest
                // of the path back through it. The real pipe is chosen below.
                var flatIndex = i1 * height + j1;
                // This cell is part of the correct path.
                CorrectGrid[flatIndex] = SpaceRacePipeType.LR;
                CellCorrect[flatIndex] = true;
                ++CorrectPathLength;

                // Picks a random neighbour from which blank cells still reach the right edge. The
                // current cell was chosen because it could reach the edge, so such a neighbour
                // exists everywhere except the last column. There, the fallback (i1 + 1, j1) steps
                // past the right edge and ends the loop.
                var adjacentCellsWithPath = AdjacentIndices(i1, j1)
                    .Where(adjIndex => HasPathToEnd(CorrectGrid, FlatIndex(adjIndex.Item1, adjIndex.Item2))).ToList();
                (int i, int j) nextIndex =
                    adjacentCellsWithPath.Count > 0 ? adjacentCellsWithPath.RandomValue() : (i1 + 1, j1);

                // (dI, dJ) is the step into this cell and (deltaI, deltaJ) the step out; together
                // they select the pipe joining the entry side to the exit side. Entering from the
                // left (dI = 1) and leaving upward (deltaJ = -1) gives LT. Entering while moving
                // down (dJ = 1) and leaving left (deltaI = -1) also gives LT, since both use the
                // left and top sides.
                var dI = i1 - prevI;
                var dJ = j1 - prevJ;
                // next cell is in right
                var deltaI = nextIndex.i - i1;
                // next cell is in bottom
                var deltaJ = nextIndex.j - j1;
                if (dI == 1 && deltaI == 1 || dI == -1 && deltaI == -1)
                {
                    // next pipe is Left Right
                    CorrectGrid[flatIndex] = SpaceRacePipeType.LR;
                }
                else if ((dI == 1 && deltaJ == -1) || (dJ == 1 && deltaI == -1))
                {
                    CorrectGrid[flatIndex] = SpaceRacePipeType.LT;
                }
                else if ((dI == 1 && deltaJ == 1) || (dJ == -1 && deltaI == -1))
                {
                    CorrectGrid[flatIndex] = SpaceRacePipeType.LB;
                }
                else if ((dI == -1 && deltaJ == -1) || (dJ == 1 && deltaI == 1))
                {
                    CorrectGrid[flatIndex] = SpaceRacePipeType.RT;
                }
                else if ((dI == -1 && deltaJ == 1) || (dJ == -1 && deltaI == 1))
                {
                    CorrectGrid[flatIndex] = SpaceRacePipeType.RB;
                }
                else if ((dJ == 1 && deltaJ == 1) || (dJ == -1 && deltaJ == -1))
                {
                    CorrectGrid[flatIndex] = SpaceRacePipeType.TB;
                }
                else
                {
                    // Logged when the two steps form no pipe; the cell then keeps LR.
                    Debug.LogError($"Cannot connect {dI},{dJ} to {deltaI},{deltaJ}");
                }

                (prevI, prevJ) = (i1, j1);
                (i1, j1) = nextIndex;
            }

            // Go back and fill in other blank cells.
            var blankFillOptions = new List<SpaceRacePipeType>(6);
            // Every cell still at Max is off the path and gets a random pipe.
            for (var flatIndex = 0; flatIndex < numCells; flatIndex++)
            {
                if (CorrectGrid[flatIndex] != SpaceRacePipeType.Max) continue;

                var j = SeparateIndex(flatIndex).j;

                blankFillOptions.Clear();
                blankFillOptions.Add(SpaceRacePipeType.LR);
                // Pipes opening to the top are allowed only below row 0, and pipes opening to the
                // bottom only above the last row, so filler never points off the grid vertically.
                // With height 1, only LR remains.
                if (j > 0)
                {
                    blankFillOptions.Add(SpaceRacePipeType.LT);
                    blankFillOptions.Add(SpaceRacePipeType.RT);
                }

                if (j < height - 1)
                {
                    blankFillOptions.Add(SpaceRacePipeType.LB);
                    blankFillOptions.Add(SpaceRacePipeType.RB);
                }

                if (j > 0 && j < height - 1)
                {
                    blankFillOptions.Add(SpaceRacePipeType.TB);
                }

                CorrectGrid[flatIndex] = blankFillOptions.RandomValue();
            }
        }

        /// <summary>
        /// Values below 4 cycle around a four-step ring, so a value of 3 turned twice gives (3 + 2)
        /// % 4 = 1. Straight pipes swap on an odd count, and any other value, such as Max, comes
        /// back unchanged.
        /// </summary>
        public static SpaceRacePipeType RotatePipe(SpaceRacePipeType currentSpaceRacePipeType, int numRotates = 1)
        {
            if (numRotates == 0) return currentSpaceRacePipeType;

            var s = (int) currentSpaceRacePipeType;
            if (s < 4) return (SpaceRacePipeType) ((s + numRotates) % 4);

            // Straight Pipes: Even numbered rotations don't change the pipe.
            if (numRotates % 2 == 1)
            {
                if (currentSpaceRacePipeType == SpaceRacePipeType.LR) return SpaceRacePipeType.TB;
                if (currentSpaceRacePipeType == SpaceRacePipeType.TB) return SpaceRacePipeType.LR;
            }

            return currentSpaceRacePipeType;
        }

        /// <summary>
        /// Turns a displayed rotation into forward steps applied to the correct pipe: Rotated90
        /// uses 3, Rotated180 uses 2 and Rotated270 uses 1. Any other state uses 0 and returns the
        /// pipe unchanged. Three forward steps equal one step back in the four-step ring, and since
        /// 3 is odd a straight pipe flips.
        /// </summary>
        public static SpaceRacePipeType RotatePipe(SpaceRacePipeType correctSpaceRacePipeType,
            SpaceRacePipeState desiredSpaceRacePipeState)
        {
            var rotations = 0;
            switch (desiredSpaceRacePipeState)
            {
                case SpaceRacePipeState.Rotated90:
                    rotations = 3;
                    break;
                case SpaceRacePipeState.Rotated180:
                    rotations = 2;
                    break;
                case SpaceRacePipeState.Rotated270:
                    rotations = 1;
                    break;
            }

            return RotatePipe(correctSpaceRacePipeType, rotations);
        }
    }
}
