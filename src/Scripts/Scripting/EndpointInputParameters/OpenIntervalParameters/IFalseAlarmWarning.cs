using RALNOFEN.Parameters;

namespace Stimuli.OpenInterval
{
    //For more physiological visual feedback for false alarms.
    [PropertyGroupTitle("False Alarm Warning")]
    public interface IFalseAlarmWarning : IPropertyGroup
    {
        string ErrorText { get;}
        double ErrorTextDuration { get;}

        /// <summary>
        /// The read-only text and duration above describe the warning; this method gives the number
        /// of false alarms forgiven.
        /// </summary>
        int GetFalseAlarmsForgiven();
    }
}
