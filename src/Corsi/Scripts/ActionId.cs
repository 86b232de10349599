// The kinds of Corsi blocks actions written to the action log.
namespace Cognitive.CorsiBlocks
{
    public enum ActionId
    {
        Selection,
        Clear,
        Submission
    }
}
