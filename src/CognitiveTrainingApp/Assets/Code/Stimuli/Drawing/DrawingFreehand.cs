/*
 * Configures a freehand drawing stage. To the shared drawing settings it adds a time limit, 600 s
 * by default with a minimum of 0, and whether several drawings may be submitted, which is on by
 * default. Each property reaches its editor field through the key in DisplayInputField, and that
 * key must match the key in the class attributes.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN;
using RALNOFEN.Scripting;
using System;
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

// Drawing Freehand Stage
namespace ACT.Drawing
{
    /// <summary>
    /// Let the user draw freely and submit the drawing.
    /// </summary>
    [PropertyChoiceTitle("ACT: Drawing Freehand Task", "DrawingFreehandTask", ChoiceRenderingModifier.Normal)]
    [PropertyChoiceInfo("Allows the user to draw anything and submit it.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Drawing Freehand Task")]
    [IntFieldDisplay("TimeLimit", "Time Limit", 600, 0, Int32.MaxValue, "s")]
    [BoolDisplay("SubmitMultiple", "Submit Multiple Drawings", true)]
    public class DrawingFreehandStageInfo : DrawingBaseStageInfo
    {
        [DisplayInputField("TimeLimit")]
        public int TimeLimit { get; set; }

        [DisplayInputField("SubmitMultiple")]
        public bool SubmitMultiple { get; set; }

        public override string DisplayStageTypeText => "Drawing Freehand";
    }
}
