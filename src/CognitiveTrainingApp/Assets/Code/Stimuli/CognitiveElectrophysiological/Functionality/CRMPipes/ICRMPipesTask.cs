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
    /// Represents the parameters desired to configure a CRM Pipes task.
    /// </summary>
    /// <remarks>
    /// May be spread across multiple <c>ScriptElement</c>.
    /// </remarks>
    public interface ICRMPipesTask
    {
        /// <summary>
        /// Gets the results of the execution of the task.
        /// </summary>
        /// <returns>The results of the execution of the task.</returns>
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
