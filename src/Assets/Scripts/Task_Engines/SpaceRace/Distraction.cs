// A distraction shown on a pipe in space race, which knows the tool that repairs it.
using UnityEngine;

public class Distraction : MonoBehaviour
{
    public enum DistractionType
    {
        DistractionWrench,
        DistractionSpray,
        MAX
    }

    private DistractionType currentDistractionType = DistractionType.MAX;

    /// <summary>
    /// Set the distraction type
    /// </summary>
    /// <param name="distractionType"></param>
    public void SetDistractionType(DistractionType distractionType)
    {
        currentDistractionType = distractionType;
    }

    /// <summary>
    /// Get the distraction type
    /// </summary>
    /// <returns></returns>
    public DistractionType GetDistractionType()
    {
        return currentDistractionType;
    }
}
