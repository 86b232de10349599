/*
 * Maps a two-digit scoring code to points and estimates the average points per move. The public
 * fields hold the points for each category and stay 0 when a rule leaves them unset. GetScore
 * builds its code table from these fields on first use, and Average caches its first non-zero
 * result, so later changes to the fields are not reflected.
 */
using System.Collections.Generic;

public class ScoringRule {
    float average = 0f;
    public Dictionary<int, int> ScoreTable;

    bool gened = false;

    public int PureCorrect,
               PureMask,
               MixedMask,
               MaskNumberCorrectColor,
               MaskColorCorrectNumber,
               RandColorCorrectNumber,
               RandNumberCorrectColor,
               MaskColorRandNumber,
               MaskNumberRandColor,
               FullRandom;

    public int GetScore(int code)
    {
        if (!gened) {
            GenDictionary();
            gened = true;
        }

        // Codes missing from the table score 0.
        ScoreTable.TryGetValue(code, out int score);
                
        return score;
    }

    public void GenDictionary()
    {
        // Each key is 10 × color score + number score, where 3 means the correct choice, 1 or 2
        // one of the incorrect choices, and 0 anything else; all sixteen combinations are listed.
        Dictionary<int, int> scoreTable = new Dictionary<int, int>{
                    {0,FullRandom},//RND
                    {33, PureCorrect},//CCC
                    {3, RandColorCorrectNumber},//RNC
                    {13, MaskColorCorrectNumber},//MNC
                    {23, MaskColorCorrectNumber},//MCC
                    {30,RandNumberCorrectColor},//CNR
                    {31, MaskNumberCorrectColor},//MNC
                    {32, MaskNumberCorrectColor},//C M C
                    {11, PureMask},//M M M
                    {22, PureMask},//M M M
                    {12, MixedMask},//M C M
                    {21, MixedMask},//M M C
                    {1, MaskNumberRandColor},//N R M
                    {2, MaskNumberRandColor},//N R M
                    {10,MaskColorRandNumber},//R N M
                    {20,MaskColorRandNumber}//R N M
                            };

        ScoreTable = scoreTable;

    }

    public float Average()
    {
        if (average != 0f) return average;

        float correctChance = .5f;

        // Half of all moves are assumed fully correct, and the other half split by weights that
        // sum to 1. For Normal this is 5 + 0.5 × 3.66 = 6.83. An average of exactly 0 is
        // recomputed on every call.
        average = correctChance * PureCorrect;

        float otherAverage = 0.12f * RandColorCorrectNumber +
                        0.115f * RandNumberCorrectColor +
                        0.12f * MaskColorCorrectNumber +
                        0.115f * MaskNumberCorrectColor +
                        0.11f * PureMask +
                        0.11f * MixedMask +
                        0.10f * MaskNumberRandColor +
                        0.10f * MaskColorRandNumber +
                        0.11f * FullRandom;

        average += otherAverage * (1 - correctChance);

       return average;
    }
}
