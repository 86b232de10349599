using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Information;
using RALNOFEN.UI.Panels;
using RALNOFEN.Study;
using LightJson;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using DG.Tweening;
using static RALNOFEN.UI.Panels.Panel;
using Stimuli.Synthesized;
using ACT;
using Collections = System.Collections;
using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace Stimuli
{
    /// <summary>
    /// Represents the parameters desired to configure an space race pipes task.
    /// </summary>
    /// <remarks>
    /// May be spread across multiple <c>ScriptElement</c>.
    /// </remarks>
    public interface ISpaceRacePipesTask
    {
        /// <summary>
        /// Gets the results of the execution of the task.
        /// </summary>
        /// <returns>The results of the execution of the task.</returns>
        IBinaryOutcomeAlgorithm GetAlgorithm();
        
        /// <summary>
        /// Gets the number of races in this task.
        /// </summary>
        int GetNumberOfRaces();
        
        /// <summary>
        ///Determines whether the stage is run with co-located boards 
        /// </summary>
        bool loadColocatedBoards();
        
        /// <summary>
        ///Determines whether the stage is run with separated boards 
        /// </summary>
        bool loadSeparatedBoards();
        
        /// <summary>
        ///Determines whether the space race tutorial will be conducted 
        /// </summary>
        bool doTutorialRace();
        
        /// <summary>
        ///Determines whether the participant can listen to the stimuli in the tutorial stage 
        /// </summary>
        bool enableListenButton();
        
        /// <summary>
        ///Determines whether the distractions in race 2 will be enabled 
        /// </summary>
        bool enableDistractors();
        
       /// <summary>
        ///Determines distraction synchronization 
        /// </summary>
        bool enableDistractionSynchronization();
    }
}
