namespace Stimuli.Pipes
{
    //Temporal properties of each pipe using enumeration for the core generator
    public enum PipeType
    {
        LT, // Left to top
        RT, // Right to top
        RB, // Right to bottom
        LB, // Left to bottom
        LR, // Left to right
        TB, // Top to bottom
        /// <summary>
        /// Max equals six, the count of real pipe types, so it must stay last.
        /// </summary>
        Max //Last pipe, not valid
    }
}
