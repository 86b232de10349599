/// <summary>
/// Maps each TaskType to the name shown to users. A value with no case, such as an unnamed enum
/// number, logs an error to the Unity console and yields an empty string instead of throwing.
/// </summary>
public static class TaskTypeExtensions
{
    public static string ToPresentationName(this TaskType taskType)
    {
        switch (taskType)
        {
            case TaskType._3I2A: return "Three Interval";
            case TaskType._4I2A: return "Four Interval";
            case TaskType._4I2C: return "Four Interval Discrimination";
            case TaskType.CRMGrid: return "CRM Grid";
            case TaskType.CRMPipes: return "CRM Pipes";
            case TaskType.SpaceRacePipes: return "Space Race Pipes";
            case TaskType.DigitSequence: return "Digit Sequence";
            case TaskType.REABX: return "REABX";
            case TaskType.DSI: return "Dichotic Sentences";
            case TaskType.DialTask: return "Dial";
            case TaskType.YesNo: return "Yes/No";
            case TaskType.OpenInterval: return "Open Interval";
            case TaskType.CustomSelection: return "Custom Selection";
            // Callers get "" here, so a blank label means a TaskType value with no case above.
            default:
                UnityEngine.Debug.LogError($"Unexpected TaskType: {taskType}");
                return "";
        }
    }
}
