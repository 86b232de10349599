/*
 * Configures a drawing stage that only shows instructions. It adds nothing to the shared drawing
 * settings except its default label and its type name, so its instruction text, erase option and
 * continue button settings all come from the base stage.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN;
using RALNOFEN.Scripting;
using RALNOFEN.Audio;
using RALNOFEN.Drawing;
using LightJson;
using RALNOFEN.Mathematics;
using RALNOFEN.Utility;
using RALNOFEN.Study;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using Collections = System.Collections;
using static ACT.Drawing.DrawingBaseStageInfo;

// Drawing Instructions Stage
namespace ACT.Drawing
{
    /// <summary>
    /// Display drawing instructions.
    /// </summary>
    [PropertyChoiceTitle("ACT: Drawing Instructions", "DrawingInstructions", ChoiceRenderingModifier.Normal)]
    [PropertyChoiceInfo("Display Instructions to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Drawing Instructions")]
    public class DrawingInstructionsStageInfo : DrawingBaseStageInfo 
    {
        public override string DisplayStageTypeText => "Drawing Instructions";
    }
}
