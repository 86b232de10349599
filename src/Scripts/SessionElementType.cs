// The kinds of study session elements (their JSON "Type" and their number in the session log).
namespace Study
{
    public enum SessionElementType
    {
        Battery,
        Message,
        Script,
        End,
        ScriptedEnd
    }
}
