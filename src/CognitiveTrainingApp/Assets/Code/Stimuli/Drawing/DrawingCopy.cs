/*
 * Configures a stage that shows a picture for the user to copy. The picture comes from a fixed
 * list that the dropdown obtains by calling GetExampleDrawings by name. Choosing "Custom URL" and
 * entering a non-blank address switches the stage to that address. DirectDownloadURLs then yields
 * only that address; otherwise it yields whatever the base stage returns. The time limit defaults
 * to 120 s.
 */
using System.Collections;
using System.Collections.Generic;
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
using RALNOFEN.Parameters;
using RALNOFEN.Extensions.Linq;
using static ACT.Drawing.DrawingBaseStageInfo;
using Collections = System.Collections;

// Drawing Copy Stage
namespace ACT.Drawing
{
    /// <summary>
    /// Display an image for the user to copy.
    /// </summary>
    [PropertyChoiceTitle("ACT: Drawing Copy", "DrawingCopy", ChoiceRenderingModifier.Normal)]
    [PropertyChoiceInfo("Displays an image and allows the user to draw a copy of it.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Drawing Copy Task")]
    [StringDropdownDisplay("ExampleDrawing", "Example Drawing", null, false, "GetExampleDrawings", false)]
    [StringFieldDisplay("CustomURL", "Custom URL", "")]
    [IntFieldDisplay("TimeLimit", "Time Limit", 120, 0, Int32.MaxValue, "s")]
    public class DrawingCopyStageInfo : DrawingBaseStageInfo
    {
        /// <summary>
        /// The final entry must stay identical to the literal compared in IsCustomURL, or selecting
        /// it will no longer enable the custom address.
        /// </summary>
        private static readonly List<string> exampleDrawings = new List<string>()
        {
            "Circle",
            "Diamond",
            "Rectangles",
            "Cube",
            "Pentagons",
            "Custom URL",
        };

        #region Stage Properties
        [DisplayInputField("ExampleDrawing")]
        public string ExampleDrawing { get; set; }

        [DisplayInputField("CustomURL")]
        public string CustomURL { get; set; }

        [DisplayInputField("TimeLimit")]
        public int TimeLimit { get; set; }

        public override string DisplayStageTypeText => "Drawing Copy";
        #endregion

        #region Dynamic Input Providers
        /// <summary>
        /// The StringDropdownDisplay attribute refers to this method by name, so renaming it breaks
        /// the dropdown. It returns the shared static list itself, so changes to that list affect
        /// every stage.
        /// </summary>
        public static List<string> GetExampleDrawings()
        {
            return exampleDrawings;
        }
        #endregion

        #region Miscellaneous Properties
        public bool IsCustomURL
        {
            get
            {
                // Both parts must hold. For example, ExampleDrawing "Custom URL" with CustomURL "
                // " gives false, so the base URLs are used.
                return ExampleDrawing == "Custom URL" && !string.IsNullOrWhiteSpace(CustomURL);
            }
        }
        #endregion

        #region Helper Methods
        public override IEnumerable<string> DirectDownloadURLs()
        {
            if (!IsCustomURL)
            {
                return base.DirectDownloadURLs();
            }
            // Wraps the single custom address in a one-item sequence, replacing the base list.
            return CustomURL.ToSingleItemEnumberable();
        }
        #endregion
    }
}
