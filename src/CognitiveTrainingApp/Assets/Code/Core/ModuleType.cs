/// <summary>
/// Lists the seven training modules; MAX follows them, so its value, 7, counts them.
/// </summary>
public enum ModuleType
{
    CoordinateResponse_EN,
    CoordinateResponse_SP,
    DichoticSentences,
    TENoise,
    Digits,
    ACT,
    AVDAT,

    MAX
}
