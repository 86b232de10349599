/*
 * Configures a stage that asks one question with a list of answer choices. Editor fields cover the
 * question text, a condition variable name and value, and an answer variable. AnswerCheckType
 * selects either no checking or a correct-answer check. The correct-answer check stores the right
 * answer as a title string entered in its Correct Answer field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using RALNOFEN.Utility;
using RALNOFEN.Extensions;
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Information;
using RALNOFEN.Scripting.Types;
using RALNOFEN.Scripting.Execution;
using RALNOFEN.Study;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using LightJson;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;
using Collections = System.Collections;

namespace ACT.Question
{
    [PropertyChoiceTitle("Question: Single", "QuestionSingle", ChoiceRenderingModifier.Normal)]
    [PropertyChoiceInfo("Ask a single question with multiple answer choices.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Question: Single")]
    [StringFieldDisplay("ConditionVariableName", "Condition Variable Name", "")]
    [StringFieldDisplay("ConditionVariableValue", "Condition Variable Value", "")]
    [StringFieldDisplay("QuestionText", "Question", "")]
    [StringFieldDisplay("AnswerVariable", "Answer Variable", "")]
    public class QuestionSingleStageInfo : QuestionBaseStageInfo
    {
        [DisplayInputField("QuestionText")]
        public string QuestionText { get; set; }

        /// <summary>
        /// This property and AnswerVariableKey both bind to the AnswerVariable key, one as the
        /// output field and the other as its display key.
        /// </summary>
        [OutputField("AnswerVariable")]
        public string AnswerVariable { get; set; }

        [DisplayOutputFieldKey("AnswerVariable")]
        public string AnswerVariableKey { get; set; }

        /// <summary>
        /// Only AnswerStageElement can be appended here, unlike the mixed list of the
        /// multi-question stage.
        /// </summary>
        [PropertyGroupList("Answers", true), 
            AppendAddition(typeof(AnswerStageElement))]
        public List<AnswerStageElement> Answers { get; set; }

        /// <summary>
        /// AppendSelection offers exactly these two implementations of the marker interface in the
        /// editor.
        /// </summary>
        [AppendSelection(typeof(NoAnswerCheckType), typeof(CorrectAnswerCheckType))]
        public IAnswerCheckType AnswerCheckType { get; set; }

        public override string DisplayStageTypeText => "Single Question";
    }

    [PropertyGroupTitle("Answer Stage Element", "")]
    [PropertyChoiceTitle("Answer Choice", "", ChoiceRenderingModifier.Normal)]
    [StringFieldDisplay("AnswerText", "Answer Text", "")]
    public class AnswerStageElement : CommonPropertyGroup
    {
        /// <summary>
        /// Marks this string as the answer's item title.
        /// </summary>
        [PropertyGroupItemTitle("ItemTitle")]
        public string AnswerTitle { get; set; }

        [DisplayInputField("AnswerText")]
        public string AnswerText { get; set; }
    }

    /// <summary>
    /// Marker interfaces that represents which type of answer
    /// checking should be done.
    /// </summary>
    public interface IAnswerCheckType { }

    /// <summary>
    /// Represents that no answer checking should occur.
    /// </summary>
    [PropertyChoiceTitle("No answer check", "NoAnswerCheck", ChoiceRenderingModifier.Normal)]
    public class NoAnswerCheckType : CommonPropertyGroup,
        IAnswerCheckType { }

    /// <summary>
    /// Represents that the correct answer should highlight green
    /// once it is selected.
    /// </summary>
    [PropertyChoiceTitle("Correct answer check", "CorrectAnswerCheck", ChoiceRenderingModifier.Normal)]
    [StringFieldDisplay("CorrectAnswerTitle", "Correct Answer", "")]
    public class CorrectAnswerCheckType : CommonPropertyGroup,
        IAnswerCheckType
    {
        /// <summary>
        /// Holds the correct answer as a title string rather than as a reference to an answer
        /// element.
        /// </summary>
        [DisplayInputField("CorrectAnswerTitle")]
        public string CorrectAnswerTitle { get; set; }
    }
}
