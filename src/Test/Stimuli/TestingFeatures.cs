/*
 * Three testing switches, shown as checkboxes that default to off, on and off, and read back
 * through ITestingFeatures getters. The values are returned exactly as stored, with no logic of
 * their own.
 */
using UnityEngine;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.UI;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.Progressive;

namespace Stimuli
{
    [BoolDisplay("DisplayParams", "Display Parameters", false)]
    [BoolDisplay("DisplayFeedback", "Display Feedback", true)]
    [BoolDisplay("NoTransition", "No Starting Transition", false)]
    public class TestingFeatures : StimulusPropertyGroup, ITestingFeatures
    {
        [DisplayInputField("DisplayParams")]
        public bool DisplayParameters {get;set;}
        [DisplayInputField("DisplayFeedback")]
        public bool DisplayFeedback {get;set;}
        [DisplayInputField("NoTransition")]
        public bool NoTransition { get; set; }

        bool ITestingFeatures.GetDisplayParameters()
        {
            return DisplayParameters;
        }

        bool ITestingFeatures.GetDisplayFeedback()
        {
            return DisplayFeedback;
        }

        /// <summary>
        /// The interface asks whether to hide the incoming transition, and it is answered by the
        /// NoTransition checkbox, labelled "No Starting Transition", which defaults to false.
        /// </summary>
        bool ITestingFeatures.GetHideIncomingTransition()
        {
            return NoTransition;
        }


    }
}
