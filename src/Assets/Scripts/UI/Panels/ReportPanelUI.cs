/*
 * Shows a report stage: a title, a body text, and one widget group for each requested element,
 * with values read from the script context. ShowReport clears the widget area, rebuilds it top to
 * bottom in a fixed order and unlocks Continue. Old children are removed with Destroy, which in
 * Unity takes effect at the end of the frame. Scalar elements become a "label: value" row.
 * Plot-point lists become a captioned point-and-line plot sized from the scroll area. Any other
 * type is logged and skipped. Continue locks itself and advances the battery stage.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.View;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using Stimuli;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays patient feedback upon the completion of various stages.
/// </summary>
public class ReportPanelUI : ModePanel
{
    //*************************************************************//
    // INSPECTOR LINKED REFERENCES
    //*************************************************************//

    [Header("Engine References")]
    [SerializeField]
    private WidgetFactory widgetFactory;

    [Header("Report UI Elements")]
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private GameObject widgetArea;
    [SerializeField]
    private Button continueButton;
    /// <summary>
    /// The plot containers take their preferred height from this rect's current height.
    /// </summary>
    [SerializeField]
    private RectTransform scrollRect;
    //*************************************************************//
    // METHODS
    //*************************************************************//

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        // Events
        continueButton.onClick.AddListener(ContinueButtonPressed);
    }

    /// <summary>
    /// Shows the report title, body text and report elements.
    /// </summary>
    public void ShowReport(ReportStageInfo reportStageInfo, GlobalRuntimeContext scriptContext)
    {
        // Parameters are initialized from the context before the header, body and elements are
        // read.
        reportStageInfo.InitializeParameters(scriptContext);
        
        // Set Title Text
        titleText.text = reportStageInfo.HeaderText;

        // Clear WidgetArea
        foreach (Transform child in widgetArea.transform)
            GameObject.Destroy(child.gameObject);

        // Create Body Text
        CreateExplanation(reportStageInfo.BodyText);

        // Create Report Widgets
        CreateReportWidgets(reportStageInfo.Elements, scriptContext);

        // Enable Continue Button
        continueButton.interactable = true;
    }

    /// <summary>
    /// Creates the body text label followed by spacing.
    /// </summary>
    private void CreateExplanation(string explanation)
    {
        // Explanation
        GameObject container = widgetFactory.GetContainerWidget(
            widgetArea,
            WidgetFactory.ContainerConfig.Expand |
            WidgetFactory.ContainerConfig.AddHorizontalLayout |
            WidgetFactory.ContainerConfig.ChildControlWidth |
            WidgetFactory.ContainerConfig.ChildForceExpandWidth,
            spacing: 1);
        // A single centered label fills the horizontally expanded container, followed by a
        // one-unit spacer.
        widgetFactory.CreateLabelWidget(container,
            explanation,
            WidgetFactory.TextItemFormattingOptions.Normal,
            TextAnchor.MiddleCenter);

        // Spacing
        widgetFactory.GetContainerWidget(
            widgetArea,
            WidgetFactory.ContainerConfig.Expand |
            WidgetFactory.ContainerConfig.Height1 |
            WidgetFactory.ContainerConfig.AddVerticalLayout,
            spacing: 1);
    }

    /// <summary>
    /// Creates Report Widget containers based on what elements are requested.
    /// Each Report Widget element is comprised of a horizontal layout group with
    /// a key Text and a value Text.
    /// </summary>
    private void CreateReportWidgets(List<ReportStageElement> reportElements, GlobalRuntimeContext scriptContext)
    {
        // Elements are handled in list order, so the widgets stack down the area in that same
        // order.
        for (int i = 0; i < reportElements.Count; i++)
        {
            ReportStageElement element = reportElements[i];
            // int, double, bool and string share one row layout. The value text comes from
            // GetValue, which does not check the stored type.
            if (element.type == typeof(int) || 
                element.type == typeof(double) ||
                element.type == typeof(bool) ||
                element.type == typeof(string))
            {
                // Create Report Element Container
                GameObject container = widgetFactory.GetContainerWidget(
                    widgetArea,
                    WidgetFactory.ContainerConfig.AddVerticalLayout |
                    WidgetFactory.ContainerConfig.AddHorizontalLayout |
                    WidgetFactory.ContainerConfig.Height2,
                    spacing: 2);

                // Left label
                widgetFactory.CreateLabelWidget(container,
                    element.LabelText + ":",
                    WidgetFactory.TextItemFormattingOptions.Normal,
                    TextAnchor.MiddleRight);

                // Right label
                widgetFactory.CreateLabelWidget(container,
                    GetValue(element.Key, scriptContext),   // Look up key in script context
                    WidgetFactory.TextItemFormattingOptions.Normal,
                    TextAnchor.MiddleLeft);

            }
            else if (element.type == typeof(List<RALNOFEN.Audio.Visualization.PlotPoint>))
            {
                // Make sure key exists
                if (!scriptContext.VariableExists(element.Key))
                {
                    // A missing key is logged and the element is skipped before any of its widgets
                    // are created.
                    Debug.LogError("Key not found: " + element.Key);
                    continue;
                }

                // Make sure correct value type
                if (scriptContext.GetValueType(element.Key) != typeof(List<RALNOFEN.Audio.Visualization.PlotPoint>))
                {
                    // A key holding another type is also skipped, so the "as" cast below cannot
                    // yield null because of a type mismatch.
                    Debug.LogError(string.Format("Key wrong type. Expected {0}, Found {1}", element.type, scriptContext.GetValueType(element.Key)));
                    continue;
                }

                // Spacing
                widgetFactory.GetContainerWidget(
                    widgetArea,
                    WidgetFactory.ContainerConfig.Expand |
                    WidgetFactory.ContainerConfig.Height1 |
                    WidgetFactory.ContainerConfig.AddVerticalLayout,
                    spacing: 1);

                // Text
                GameObject widgetContainer = widgetFactory.GetContainerWidget(
                    widgetArea,
                    WidgetFactory.ContainerConfig.AddVerticalLayout |
                    WidgetFactory.ContainerConfig.AddHorizontalLayout |
                    WidgetFactory.ContainerConfig.Height2,
                    spacing: 1);
                // The caption is centered above the plot rather than placed in a key/value row.
                widgetFactory.CreateLabelWidget(widgetContainer,
                    element.LabelText + ":",
                    WidgetFactory.TextItemFormattingOptions.Normal,
                    TextAnchor.MiddleCenter);

                // Spacing
                widgetContainer = widgetFactory.GetContainerWidget(
                    widgetArea,
                    WidgetFactory.ContainerConfig.AddVerticalLayout |
                    WidgetFactory.ContainerConfig.AddHorizontalLayout |
                    WidgetFactory.ContainerConfig.Height0,
                    spacing: 1);

                // Plot
                widgetContainer = widgetFactory.GetContainerWidget(
                    widgetArea,
                    WidgetFactory.ContainerConfig.AddVerticalLayout |
                    WidgetFactory.ContainerConfig.AddHorizontalLayout |
                    WidgetFactory.ContainerConfig.Height2,
                    spacing: 1);
                // Example: a scroll area 600 units high gives a plot container with a preferred
                // height of 480.
                widgetContainer.GetComponent<LayoutElement>().preferredHeight = 0.8f * scrollRect.rect.height;
                RALNOFEN.Audio.Visualization.PlotUtility.GetPointAndLinePlot(scriptContext.GetRawValue(element.Key) as List<RALNOFEN.Audio.Visualization.PlotPoint>, 
                    lineThickness: 3)
                    .PopulateWidget(widgetContainer);

                // Spacing
                widgetFactory.GetContainerWidget(
                    widgetArea,
                    WidgetFactory.ContainerConfig.Expand |
                    WidgetFactory.ContainerConfig.Height4 |
                    WidgetFactory.ContainerConfig.AddVerticalLayout,
                    spacing: 1);
            }
            else
            {
                // Elements of any other type produce no widgets and are only logged.
                Debug.LogError(string.Format("KeyType unsupported: {0}", element.type));
                continue;
            }
        }
    }

    /// <summary>
    ///  Finish Advance Report stage and proceed to next stage
    /// </summary>
    private void ContinueButtonPressed()
    {
        // Locking the button first means repeat clicks do nothing until the next ShowReport
        // unlocks it.
        continueButton.interactable = false;

        BatteryManager.AdvanceBatteryStage();
    }

    /// <summary>
    /// Looks up key in the script context and returns the corresponding value.
    /// </summary>
    private string GetValue(string key, GlobalRuntimeContext scriptContext)
    {
        if (scriptContext.VariableExists(key))
        {
            // The raw value is shown through ToString; a bool true, for example, appears as
            // "True".
            return scriptContext.GetRawValue(key).ToString();
        }
        else
        {
            // A missing key shows this text in the value label instead of stopping the report.
            return "Value not found";
        }
    }

    //
    // ModePanel FocusAcquired and FocusLost
    //

    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// No focus handling is needed; all setup happens in ShowReport.
    /// </summary>
    public override void FocusLost()
    {
    }
}
