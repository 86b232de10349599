using LightJson;

using RALNOFEN;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

/// <summary>
/// The task types available.
/// </summary>
public enum TaskType
{
    /// <summary>
    /// The leading underscore is there because identifiers cannot start with a digit.
    /// </summary>
    _3I2A,
    
    _4I2A,
    
    _4I2C,
    
    CRMGrid,
    
    CRMPipes,

    SpaceRacePipes,
    
    DigitSequence,
    
    REABX,

    DSI,
    
    DialTask,
    
    YesNo,
    
    OpenInterval,
    
    CustomSelection,

    
    /// <summary>
    /// MAX stays last and equals the number of task types.
    /// </summary>
    MAX
}

namespace Stimuli
{
    [PropertyGroupTitle("Task Configuration", "")]
    public interface ITaskConfiguration : IPropertyGroup
    {
        /// <summary>
        /// retrieves the type of TE noise task this element represents
        /// </summary>
        TaskType GetTaskType();

        /// <summary>
        /// retrieves the execution results of the task
        /// </summary>
        IAlgorithm GetAlgorithm();
    }
}
