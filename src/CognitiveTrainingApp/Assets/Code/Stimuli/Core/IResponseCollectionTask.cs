/*
 * Lets a task output a step value and expose its response-collection algorithm.
 */
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

namespace Stimuli
{
    public interface IResponseCollectionTask
    {
        void SetOutputStepValue(double stepValue);
        IResponseCollectionAlgorithm GetAlgorithm();
    }
}
