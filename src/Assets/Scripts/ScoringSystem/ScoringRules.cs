/// <summary>
/// Provides shared, ready-made ScoringRule instances. Normal gives partial credit for each
/// category. NineXNine awards 10 for any mix of correct and incorrect choices but 0 whenever either
/// part is unmatched, and SevenTiles is the same except that a purely incorrect match costs 5.
/// FlatOnes gives 1 for every category, while DraconianPunishment gives 1 only for a fully correct
/// move and −1 otherwise. Each instance caches its table and average, and these persist wherever
/// the rule is reused.
/// </summary>
public static class ScoringRules {
    public static ScoringRule Normal = new ScoringRule() {
        PureCorrect = 10,
        RandColorCorrectNumber = 6,
        RandNumberCorrectColor = 6,
        MaskColorCorrectNumber = 6,
        MaskNumberCorrectColor = 6,
        PureMask = 0,
        MixedMask = 0,
        MaskNumberRandColor = 2,
        MaskColorRandNumber = 2,
        FullRandom = 4,
    };

    public static ScoringRule NineXNine = new ScoringRule() {
        PureCorrect = 10,
        PureMask = 10,
        MaskColorCorrectNumber = 10,
        MaskNumberCorrectColor = 10,
        MixedMask = 10,
    };

    public static ScoringRule SevenTiles = new ScoringRule() {
        PureCorrect = 10,
        PureMask = -5,
        MaskColorCorrectNumber = 10,
        MaskNumberCorrectColor = 10,
        MixedMask = 10,
    };

    public static ScoringRule FlatOnes = new ScoringRule() {
        PureCorrect = 1,
        MaskColorCorrectNumber = 1,
        MaskNumberCorrectColor = 1,
        PureMask = 1,
        MixedMask = 1,
        MaskNumberRandColor = 1,
        MaskColorRandNumber = 1,
        RandColorCorrectNumber = 1,
        RandNumberCorrectColor = 1,
        FullRandom = 1,
    };

    public static ScoringRule DraconianPunishment = new ScoringRule() {
        PureCorrect = 1,
        MaskColorCorrectNumber = -1,
        MaskNumberCorrectColor = -1,
        PureMask = -1,
        MixedMask = -1,
        MaskNumberRandColor = -1,
        MaskColorRandNumber = -1,
        RandColorCorrectNumber = -1,
        RandNumberCorrectColor = -1,
        FullRandom = -1,
    };
}
