/*
 * Runs one battery input stage. It builds a labelled widget for each element of the stage, writes
 * a default value for each element's key into the shared GlobalRuntimeContext, and updates that
 * value as the user edits. StartInput must run first, because it fills inputElements and
 * runtimeContext, which every callback indexes into. The widget callbacks route through OnEndEdit
 * or OnValueChanged by element index. Pressing Continue reads each key back from the context, logs
 * the values as a JsonObject together with the stage title and start time, and advances the
 * battery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.UI.Panels;
using RALNOFEN.Parameters.View;
using LightJson;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using RALNOFEN.UI.Dialogs;
using Theme;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Audio.Visualization;
using Stimuli;

/// <summary>
/// Serves as the UI code to run the InputStage.
/// </summary>
public class InputPanelUI : ModePanel
{
    /// <summary>
    /// Builds every container, label, toggle and input field placed under widgetArea.
    /// </summary>
    [Header("Engine References")]
    [SerializeField]
    private WidgetFactory widgetFactory;

    [Header("Input UI Elements")]
    [SerializeField]
    private Text titleText;

    [SerializeField]
    private GameObject widgetArea;

    [SerializeField]
    private Button quitButton;

    [SerializeField]
    private Button continueButton;


    /// <summary>
    /// Set by StartInput and cleared by FocusLost, so widget callbacks only work between those two
    /// calls.
    /// </summary>
    private GlobalRuntimeContext runtimeContext;
    /// <summary>
    /// Indexed by the position captured in each widget callback, so its order must match the order
    /// in which widgets were created.
    /// </summary>
    private List<InputStageElement> inputElements;
    /// <summary>
    /// Epoch time taken when the stage is shown and passed to the log on Continue, so it marks when
    /// this input screen began.
    /// </summary>
    private double startTime;

    /// <summary>
    /// Listeners are attached once here. The quit button starts hidden and nothing in this class
    /// shows it again.
    /// </summary>
    private void Awake()
    {
        quitButton.onClick.AddListener(QuitButtonPressed);
        continueButton.onClick.AddListener(ContinueButtonPressed);
        quitButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resolves the stage's parameters against the context first, so the header, body text and
    /// elements are read after initialization.
    /// </summary>
    public void StartInput(InputStageInfo inputStageInfo, GlobalRuntimeContext runtimeContext)
    {
        inputStageInfo.InitializeParameters(runtimeContext);

        titleText.text = inputStageInfo.HeaderText;

        this.inputElements = inputStageInfo.Elements;
        this.runtimeContext = runtimeContext;

        // Clears the widgets of any earlier stage before rebuilding, so this panel can be reused
        // for one stage after another.
        foreach (Transform child in widgetArea.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        CreateExplanation(inputStageInfo.BodyText);
        CreateInputWidgets(inputElements);

        // Re-enables Continue, which the previous press disabled.
        continueButton.interactable = true;

        startTime = Epoch.Time;
    }

    /// <summary>
    /// Adds a full-width centered text row for the body, followed by an empty container that acts
    /// as a spacer before the input rows.
    /// </summary>
    private void CreateExplanation(string explanation)
    {
        // Create container for the explanation
        GameObject explanationBox = widgetFactory.GetContainerWidget(WidgetFactory.ContainerConfig.HorizontalFitContent | WidgetFactory.ContainerConfig.ControlChildWidth | WidgetFactory.ContainerConfig.ExpandHeight | WidgetFactory.ContainerConfig.Horizontal,
                                                                     flexibleLayoutScale: 1,
                                                                     parent: widgetArea);

        // insert the explanation text
        widgetFactory.CreateLabelWidget(explanationBox,
                                        explanation,
                                        itemOptions: WidgetFactory.TextItemFormattingOptions.None,
                                        alignment: TextAnchor.MiddleCenter);

        // have a larger gap between the sections
        widgetFactory.GetContainerWidget(WidgetFactory.ContainerConfig.HorizontalFitContent | WidgetFactory.ContainerConfig.ExpandHeight,
                                         flexibleLayoutScale: 1,
                                         parent: widgetArea);
    }

    /// <summary>
    /// Adds one row for each element, with a right-aligned "Label:" and a widget chosen by the
    /// element's type. Each supported type also writes its default into the context, so Continue
    /// finds a value even for a field the user never touched.
    /// </summary>
    private void CreateInputWidgets(List<InputStageElement> inputElements)
    {
        for (int i = 0; i < inputElements.Count; ++i)
        {
            InputStageElement inputElement = inputElements[i];

            // The flexible layout scale of 2 gives input rows more weight than the explanation
            // rows, which use 1.
            var inputContainer = widgetFactory.GetContainerWidget(WidgetFactory.ContainerConfig.HorizontalFitContent | WidgetFactory.ContainerConfig.ControlChildWidth | WidgetFactory.ContainerConfig.Horizontal,
                                                                  flexibleLayoutScale: 2,
                                                                  parent: widgetArea);

            widgetFactory.CreateLabelWidget(inputContainer,
                                            inputElement.LabelText + ":",
                                            itemOptions: WidgetFactory.TextItemFormattingOptions.None,
                                            alignment: TextAnchor.MiddleRight);


            // Copies the loop counter because a C# for loop has a single shared variable. Without
            // the copy, every lambda would see the final value of i, which equals
            // inputElements.Count.
            var tempIndex = i;
            if (inputElement.type == typeof(bool))
            {
                widgetFactory.CreateToggleWidget(inputContainer,
                                                 defaultValue: false,
                                                 displayOptions: WidgetFactory.ButtonFormattingOptions.None,
                                                 customCallback: b =>
                                                 {
                                                     OnValueChanged(b, tempIndex);
                                                 });

                // A toggle starts false both on screen and in the context, so Continue records
                // "False" if the user never changes it.
                runtimeContext.AddOrSetValue(inputElement.Key, typeof(bool), false);
            }
            else if (inputElement.type == typeof(double))
            {
                widgetFactory.CreateInputFieldWidget(inputContainer,
                                                     defaultValue: 0.0,
                                                     displayOptions: WidgetFactory.EditorWidgetFormattingOptions.None,
                                                     contentType: InputField.ContentType.DecimalNumber,
                                                     onEndEdit: s =>
                                                     {
                                                         OnEndEdit(s, tempIndex);
                                                     });

                // The context default of 0.0 matches the field's default, so the two stay in step
                // until the first successful edit.
                runtimeContext.AddOrSetValue(inputElement.Key, typeof(double), 0.0);
            }
            else if (inputElement.type == typeof(int))
            {
                widgetFactory.CreateInputFieldWidget(inputContainer,
                                                     defaultValue: 0,
                                                     displayOptions: WidgetFactory.EditorWidgetFormattingOptions.None,
                                                     contentType: InputField.ContentType.IntegerNumber,
                                                     onEndEdit: s =>
                                                     {
                                                         OnEndEdit(s, tempIndex);
                                                     });

                runtimeContext.AddOrSetValue(inputElement.Key, typeof(int), 0);
            }
            else if (inputElement.type == typeof(string))
            {
                widgetFactory.CreateInputFieldWidget(inputContainer,
                                                     defaultValue: "",
                                                     displayOptions: WidgetFactory.EditorWidgetFormattingOptions.None,
                                                     contentType: InputField.ContentType.Alphanumeric,
                                                     onEndEdit: s =>
                                                     {
                                                         OnEndEdit(s, tempIndex);
                                                     });

                runtimeContext.AddOrSetValue(inputElement.Key, typeof(string), "");
            }
            else if (inputElement.type == typeof(List<double>))
            {
                // A list of numbers is typed as free text, such as "1.5, 2, 3", which is why the
                // field uses Standard content rather than a numeric type. OnEndEdit parses it.
                widgetFactory.CreateInputFieldWidget(inputContainer,
                                                     defaultValue: "",
                                                     displayOptions: WidgetFactory.EditorWidgetFormattingOptions.None,
                                                     contentType: InputField.ContentType.Standard,
                                                     onEndEdit: s =>
                                                     {
                                                         OnEndEdit(s, tempIndex);
                                                     });

                runtimeContext.AddOrSetValue(inputElement.Key, typeof(List<double>), new List<double>());
            }
            else if (inputElement.type == typeof(List<PlotPoint>))
            {
                // Plot-point lists get no widget and no default value, only this error.
                Debug.LogError($"Unexpected Type: {inputElement.type}");
            }
            else
            {
                // Any other type also gets no widget and no context value.
                Debug.LogError($"Unimplemented Type: {inputElement.type}");
            }
        }
    }

    /// <summary>
    /// Runs when editing ends in a text field and converts the text to the element's type before
    /// storing it. A value that fails to parse is ignored, so the context keeps the last good value
    /// or the default, and the field keeps showing the rejected text.
    /// </summary>
    private void OnEndEdit(string input, int index)
    {
        if (inputElements[index].type == typeof(double))
        {
            // For example, "abc" fails TryParse and nothing is written, while "2.5" stores 2.5.
            if (double.TryParse(input, out double res))
            {
                runtimeContext.AddOrSetValue(inputElements[index].Key, typeof(double), res);
            }
        }
        else if (inputElements[index].type == typeof(int))
        {
            if (int.TryParse(input, out int res))
            {
                runtimeContext.AddOrSetValue(inputElements[index].Key, typeof(int), res);
            }
        }
        else if (inputElements[index].type == typeof(string))
        {
            // Strings are stored as typed, including an empty string.
            runtimeContext.AddOrSetValue(inputElements[index].Key, typeof(string), input);
        }
        else if (inputElements[index].type == typeof(List<double>))
        {
            // Blank pieces are dropped before validation. For example, "1.5, ,2" splits into
            // "1.5", " " and "2", and keeps "1.5" and "2".
            string[] parts = input.Split(',').Where(part => !string.IsNullOrWhiteSpace(part)).ToArray();
            // All-or-nothing: "1,x" stores nothing. An empty input leaves no parts, All is true
            // for an empty sequence, and an empty list is stored.
            if (parts.All(part => double.TryParse(part, out _)))
            {
                runtimeContext.AddOrSetValue(inputElements[index].Key,
                                             typeof(List<double>),
                                             parts.Select(double.Parse).ToList());
            }
        }
        else
        {
            Debug.LogError($"Unsupported inputElementType: {inputElements[index].type}");
        }

    }

    /// <summary>
    /// Toggle callback. It writes the new bool straight into the context under the element's key.
    /// </summary>
    private void OnValueChanged(bool b, int index)
    {
        runtimeContext.AddOrSetValue(inputElements[index].Key, typeof(bool), b);
    }

    /// <summary>
    /// Asks for confirmation first. Only Yes aborts the battery, and No closes the dialog with
    /// nothing else happening.
    /// </summary>
    private void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo,
                                    "Confirm Quit", "Are you sure you want to quit this battery?",
                                    response =>
                                    {
                                        switch (response)
                                        {
                                            case ModalDialog.Response.Yes:
                                                BatteryManager.AbortBattery();
                                                break;

                                            case ModalDialog.Response.No:
                                                break;

                                            default:
                                                Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                                                break;
                                        }
                                    });
    }

    /// <summary>
    /// Turns the values currently in the context into one JSON object keyed by element key, logs
    /// it, and moves on to the next stage.
    /// </summary>
    private void ContinueButtonPressed()
    {
        // Disabled at once so repeated clicks cannot log and advance more than once. StartInput
        // turns it back on.
        continueButton.interactable = false;
        var data = new JsonObject();
        foreach (var element in inputElements)
        {
            object rawValue = runtimeContext.GetRawValue(element.Key);
            // Lists are flattened back to comma-separated text, so [1.5, 2] is logged as "1.5,2".
            // Every other value uses ToString, so a bool is logged as "True" or "False".
            data.Add(element.Key, rawValue is List<double> listValue ? string.Join(",", listValue) : rawValue.ToString());
        }

        // The header text doubles as the log's stage name.
        LogManager.LogInput(titleText.text, startTime, data);

        BatteryManager.AdvanceBatteryStage();
    }

    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// Dropping the context reference means the next stage must call StartInput again to provide a
    /// fresh one.
    /// </summary>
    public override void FocusLost()
    {
        this.runtimeContext = null;
    }
}
