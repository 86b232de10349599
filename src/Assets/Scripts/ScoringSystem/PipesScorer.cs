/*
 * Turns the player's pipe moves into points and into progress along a race track. TakeInputs
 * records the grid and the correct choice and two incorrect color and number choices, and builds
 * lookup tables from them. Score(index) encodes each cell as a two-digit code (tens digit from
 * color, units from number), asks the current ScoringRule for its points and adds them to a
 * running total. ExpectedMovesNeeded, NeededScore and RChance derive a target score from the grid
 * and cache it until a different grid is assigned. Progress is the score over that target, and
 * CalcMove scales each gain in progress into a distance on the track.
 */
using System.Collections.Generic;
using Stimuli.SpatialRelease;
using Stimuli.Pipes;
using UnityEngine;

public static class PipesScorer {
    static float RaceHeight = 0f;

    public static ScoringRule scoringRule = ScoringRules.Normal;

    public static int score = 0;

    public static float finalboostpoint = .75f;

    static int expectedMoves = 0;

    static int expectedScore = 0;

    static float rotationChance = 0f;

    static float preScore = 0f;

    static SpaceRacePipeGrid grid = null;

    // A new board starts its own figures
    public static SpaceRacePipeGrid pipeGrid
    {
        get { return grid; }
        // Cached figures use 0 to mean "not yet computed", so assigning a different grid clears
        // them; the running score is not reset here.
        set { if (value != grid) { expectedMoves = 0; expectedScore = 0; rotationChance = 0f; preScore = 0f; } grid = value; }
    }

    static SelectionNumber correctNumber;
    static SelectionColor correctColor;

    static SelectionNumber incorrectNumber0;
    static SelectionColor incorrectColor0;

    static SelectionNumber incorrectNumber1;
    static SelectionColor incorrectColor1;

    static Dictionary<int, int> KeyColor;

    static Dictionary<int, int> KeyNumber;

    static Dictionary<int, int> DictColors()
    {
        Dictionary<int, int> dict = new Dictionary<int, int>();

        // The correct color scores 3, the first incorrect color 1 and the second incorrect color
        // 2. A color already in the table is skipped, so Add never throws on a duplicate key.
        dict.Add((int)correctColor, 3);

        if (correctColor != incorrectColor0) {
            dict.Add((int)incorrectColor0, 1);
        }

        if (correctColor != incorrectColor1 && incorrectColor1 != incorrectColor0) {
            dict.Add((int)incorrectColor1, 2);
        }

        return dict;

    }

    /// <summary>
    /// Uses the same 3/1/2 scheme and duplicate skipping as DictColors, applied to numbers.
    /// </summary>
    static Dictionary<int, int> DictNumber()
    {
        Dictionary<int, int> dict = new Dictionary<int, int>();

        dict.Add((int)correctNumber, 3);

        if (correctNumber != incorrectNumber0) {
            dict.Add((int)incorrectNumber0, 1);
        }

        if (correctNumber != incorrectNumber1 && incorrectNumber1 != incorrectNumber0) {
            dict.Add((int)incorrectNumber1, 2);
        }

        return dict;
    }

    public static void TakeInputs(SpaceRacePipeGrid grid,
                                     SelectionNumber cN,
                                     SelectionColor cc,
                                     SelectionNumber iN0,
                                     SelectionColor iC0,
                                     SelectionNumber iN1,
                                     SelectionColor iC1)
    {
        // Assigning through the property resets the cached figures when the grid changes.
        // TakeInputs must run before Score(index), which reads KeyColor and KeyNumber.
        pipeGrid = grid;

        correctColor = cc;
        correctNumber = cN;

        incorrectColor0 = iC0;
        incorrectNumber0 = iN0;

        incorrectColor1 = iC1;
        incorrectNumber1 = iN1;

        KeyColor = DictColors();
        KeyNumber = DictNumber();
    }

    static List<int> AssignCodes()
    {
        List<int> scoringCodes = new List<int>();

        for (int i = 0; i < pipeGrid.CurrentGrid.Length; i++) {
            (var number, var color) = pipeGrid.SeparateIndex(i);

            // A value absent from a table leaves 0, so each code is 10 × color score + number
            // score. For example, the correct color with the first incorrect number gives 31, and
            // a cell matching neither gives 0.
            KeyColor.TryGetValue(color, out var cs);
            KeyNumber.TryGetValue(number, out var ns);

            scoringCodes.Add(10 * cs + ns);
        }

        return scoringCodes;
    }

    

    public static int Score()
    {
        return score;
    }

    public static int Score(int index)
    {
        // Rebuilds the codes for every cell on each call, then picks the code at index.
        int rScore = scoringRule.GetScore(AssignCodes()[index]);

        score += rScore;

        return rScore;
    }

    public static int ExpectedMovesNeeded()
    {
        if (expectedMoves != 0) return expectedMoves;

        int pathLength = pipeGrid.CorrectPathLength;

        //percentage of moves expected to be wrong
        float pWrong = .5f;

        float correctRatio = .63f;

        //(SurveyPath+WrongColorMoves*TimesPathIsUsed)/NormalMoves
        float pRotate = RChance();

        // Example: path length 10 and pRotate 0.4 give 10 × 1.4 × 0.75 / (0.5 + 0.63 × 0.5 =
        // 0.815) ≈ 12.88, which is truncated to 12. A result of 0 is recomputed on the next call.
        expectedMoves = (int)(pathLength * (1 + pRotate) * finalboostpoint / (pWrong + correctRatio * (1f - pWrong)));

        return expectedMoves;
    }

    public static int NeededScore()
    {
        if (expectedScore == 0) {
            //1.05 is a buffer for a standard hit rate of ~95%
            float winBuffer = 1.05f;

            // With Normal (average 6.83) and 12 moves, this gives 12 × 6.83 × 1.05 ≈ 86. The next
            // line adds full-correct points for the quarter of the path past finalboostpoint, 10 ×
            // 10 × 0.25 = 25, for a total of 111.
            expectedScore = (int)(ExpectedMovesNeeded() * scoringRule.Average() * winBuffer);

            expectedScore += (int)(scoringRule.PureCorrect * pipeGrid.CorrectPathLength * (1 - finalboostpoint));
        }

        return expectedScore;
    }

    public static bool Blastoff(int m)
    {
        return m >= ExpectedMovesNeeded();
    }

    public static float ProggressTotal()
    {
        return (float)score / NeededScore();
    }

    public static float ProgressChange()
    {
        // Returns only the gain since the previous call and raises preScore to the current total,
        // so each gain is handed out once. For example, a score of 20 out of 111 first returns
        // about 0.18.
        float change = ProggressTotal() - preScore;

        preScore += change;

        return change;
    }

    public static float DistractorChange(float variance = 0)
    {
        // The random factor lies between 1 − variance/2 and 1 + variance/2. With variance 0 the
        // result is exactly one average move's share of the needed score.
        return scoringRule.Average() *
             (1f + Random.Range(-.5f * variance, .5f * variance)) / NeededScore();
    }

    public static void CalcMove(float Top, float Bottom)
    {
        // Must be called before the parameterless CalcMove, which otherwise multiplies by 0.
        RaceHeight = Top - Bottom;
    }

    public static float CalcMove(float delta)
    {
        return delta * RaceHeight;
    }

    public static float CalcMove()
    {
        // Consumes progress through ProgressChange, so a second call with no score change in
        // between returns 0.
        return CalcMove(ProgressChange());
    }


    static float RChance()
    {
        if (rotationChance == 0) {
            // Counts the cells on the correct path (CellCorrect set) whose current state differs
            // from the correct one, then divides by the path length; 4 mismatches on a 10-cell
            // path give 0.4. A zero result is recomputed on the next call.
            for (int i = 0; i < pipeGrid.CellCorrect.Length; i++) {
                if (pipeGrid.CellCorrect[i]) {
                    rotationChance += pipeGrid.CorrectGrid[i] == pipeGrid.CurrentGrid[i] ? 0 : 1;
                }
            }

            rotationChance /= pipeGrid.CorrectPathLength;
        }

        return rotationChance;
    }
}
