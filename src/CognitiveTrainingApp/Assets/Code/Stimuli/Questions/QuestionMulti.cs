/*
 * Configures a stage that asks several questions sharing one set of answer choices, optionally in
 * a grid layout with its own instructions. Grid layout is on by default. Questions and answers sit
 * together in one mixed list, and the editor can append either element type, so code reading
 * QuestionsAndAnswers must sort items by their type. Each element has a title, bound through
 * PropertyGroupItemTitle, and a text field bound by key through DisplayInputField.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using RALNOFEN.Utility;
using RALNOFEN.Extensions;
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using RALNOFEN.Study;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Information;
using RALNOFEN.Scripting.Parsing;
using RALNOFEN.Scripting.Execution;

using LightJson;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;
using Collections = System.Collections;

namespace ACT.Question
{
    [PropertyChoiceTitle("Question: Multi", "QuestionMulti", ChoiceRenderingModifier.Normal)]
    [PropertyChoiceInfo("Ask multiple questions all with the same answer choices.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Question: Multi")]
    [StringFieldDisplay("GridInstructions", "Grid Instructions", "")]
    [BoolDisplay("GridLayout", "Use Grid Layout", true)]
    public class QuestionMultiStageInfo : QuestionBaseStageInfo
    {
        [DisplayInputField("GridInstructions")]
        public string GridInstructions { get; set; }

        [DisplayInputField("GridLayout")]
        public bool GridLayout { get; set; }

        /// <summary>
        /// Typed as CommonPropertyGroup so that both element classes named in AppendAddition can
        /// share the one list.
        /// </summary>
        [PropertyGroupList("Questions", true), 
            AppendAddition(typeof(MultiQuestionStageElement), typeof(MultiAnswerStageElement))]
        public List<CommonPropertyGroup> QuestionsAndAnswers { get; set; }

        public override string DisplayStageTypeText => "Multiple Question";
    }

    [PropertyGroupTitle("Question Stage Element", "")]
    [PropertyChoiceTitle("Question Choice", "", ChoiceRenderingModifier.Normal)]
    [StringFieldDisplay("QuestionText", "Question Text", "")]
    public class MultiQuestionStageElement : CommonPropertyGroup
    {
        /// <summary>
        /// Marks this string as the element's item title.
        /// </summary>
        [PropertyGroupItemTitle("ItemTitle")]
        public string QuestionTitle { get; set; }

        [DisplayInputField("QuestionText")]
        public string QuestionText { get; set; }
    }

    /// <summary>
    /// Answer elements carry the choices offered for every question in the stage.
    /// </summary>
    [PropertyGroupTitle("Answer Stage Element", "")]
    [PropertyChoiceTitle("Answer Choice", "", ChoiceRenderingModifier.Normal)]
    [StringFieldDisplay("AnswerText", "Answer Text", "")]
    public class MultiAnswerStageElement : CommonPropertyGroup
    {
        /// <summary>
        /// Marks this string as the answer element's item title.
        /// </summary>
        [PropertyGroupItemTitle("ItemTitle")]
        public string AnswerTitle { get; set; }

        [DisplayInputField("AnswerText")]
        public string AnswerText { get; set; }
    }
}
