/// <summary>
/// Note step patterns are chromatic, scale or arpeggio; MAX equals 3.
/// </summary>
public enum NoteProgression
{
    Chromatic,
    Scale,
    Arpeggio,

    MAX
}
