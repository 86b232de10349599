namespace Stimuli.REABXTask
{
    public enum PrecursorDisplay
    {
        Always,     // Display target label for all blocks
        FirstBlock, // Display target label for first block only
        Never,      // Do not display target label during task
        /// <summary>
        /// MAX counts the three display modes and is not a mode itself.
        /// </summary>
        MAX
    }
}
