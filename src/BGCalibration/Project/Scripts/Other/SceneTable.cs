/*
 * Registers, under the name of each scene the program loads, the component types that scene's root
 * object carries. Around those it registers the prefab component lists, array sizes, object names,
 * positions, texts, listener method names and values that EngineHost keeps for the components'
 * members. Those keys take the form type name, dot, member, with "/Child" added for a named child
 * object. Register only writes into EngineHost's static tables, so those tables hold these entries
 * only after it has run. The matrix reasoning zip is built by MatrixReasoningItems on the first
 * call and kept in a static field, so later calls reuse the same bytes.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The program's scenes in their plainest form: each scene that is loaded by name, with the components on its root
/// object. The first scene holds the MenuManager; every other one holds the panel that MenuManager.GetScene names.
/// </summary>
public static class SceneTable
{
    /// <summary>
    /// The menu scene's key; it is used below when registering the menu's components, so the name
    /// is written in one place.
    /// </summary>
    public const string FirstScene = "MenuScene";

    /// <summary>
    /// Every entry is a plain assignment by key and nothing is read back from EngineHost, so the
    /// order of the entries does not matter to this method.
    /// </summary>
    public static void Register()
    {
        // The window manager (orientation and resolution for the portrait panels), the monitor that reports the errors of
        // stimuli built in the background and the unpacking of the matrix reasoning items live beside the menu
        EngineHost.Scenes[FirstScene] = new[] { typeof(MenuManager), typeof(ACT.Utility.WindowManager), typeof(SoundExceptionMonitor), typeof(Cognitive.MatrixReasoning.MRExtraction) };
        // The ??= builds the archive only while the field is still null, so every later call wraps
        // the same byte array, though a new TextAsset is made on each call.
        EngineHost.SceneValues["MRExtraction.mrImageZip"] = new TextAsset(matrixReasoningItems ??= MatrixReasoningItems());

        // Setup
        EngineHost.Scenes["TitleScene"] = new[] { typeof(TitleScreenUI) };
        EngineHost.Scenes["SettingsMenuScene"] = new[] { typeof(SettingsInnerPanel) };
        EngineHost.Scenes["BatteryEditorScene"] = new[] { typeof(BatteryCustomizationUI) };
        // The battery list's stage button carries ListViewButtonControl, which switches its
        // background between the active and inactive colours when its state is set.
        EngineHost.Prefabs["BatteryCustomizationUI.taskTextButton"] = new[] { typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Text), typeof(ListViewButtonControl) };
        EngineHost.Prefabs["BatteryCustomizationUI.batteryStageScrollArea"] = new[] { typeof(UnityEngine.UI.VerticalLayoutGroup), typeof(ScrollViewContent) };
        EngineHost.Scenes["AssessmentEditorScene"] = new[] { typeof(AssessmentSettingsUI) };

        // Settings and maintenance
        EngineHost.Scenes["ManageEditorScene"] = new[] { typeof(ManagePanelUI) };
        EngineHost.Scenes["ViewReportsScene"] = new[] { typeof(ViewReportsPanelUI) };

        // Stage panels
        EngineHost.Scenes["InstructionsScene"] = new[] { typeof(InstructionsPanelUI) };
        EngineHost.Scenes["InputScene"] = new[] { typeof(InputPanelUI) };
        EngineHost.Scenes["BreakScene"] = new[] { typeof(BreakPanelUI) };
        // The break panel's two buttons and its text use the localized components, not plain
        // Button and Text.
        EngineHost.Prefabs["BreakPanelUI.skipBreakButton"] = new[] { typeof(LocalizedButton) };
        EngineHost.Prefabs["BreakPanelUI.quitButton"] = new[] { typeof(LocalizedButton) };
        EngineHost.Prefabs["BreakPanelUI.breakText"] = new[] { typeof(LocalizedText) };
        EngineHost.Scenes["ReportScene"] = new[] { typeof(ReportPanelUI) };
        EngineHost.Scenes["SurveyScene"] = new[] { typeof(SurveyPanelUI) };
        EngineHost.Scenes["VisualizationScene"] = new[] { typeof(VisualizationPanelUI) };
        EngineHost.Scenes["PodInitializationScene"] = new[] { typeof(Pod.PodInitializationPanelUI) };

        // Auditory tasks
        EngineHost.Scenes["QAAQTaskScene"] = new[] { typeof(QAAQTaskEngine), typeof(UnityEngine.UI.Image) };
        EngineHost.Prefabs["QAAQTaskEngine.quitButton"] = new[] { typeof(LocalizedButton) };
        EngineHost.Prefabs["QAAQTaskEngine.ParameterDisplay"] = new[] { typeof(LocalizedText) };
        // Four intervals times two button styles give eight prefab keys, with the interval spliced
        // into the member name. For example, "preCue" gives "QAAQTaskEngine.preCueFunButton" and
        // "QAAQTaskEngine.preCueStylishButton".
        foreach (string interval in new[] { "preCue", "alt1", "alt2", "postCue" })
        {
            EngineHost.Prefabs[$"QAAQTaskEngine.{interval}FunButton"] = new[] { typeof(FunTaskButton) };
            EngineHost.Prefabs[$"QAAQTaskEngine.{interval}StylishButton"] = new[] { typeof(StylishTaskButton) };
        }
        EngineHost.Scenes["QCCQTaskScene"] = new[] { typeof(QCCQTaskEngine) };
        EngineHost.Scenes["CRMGridTaskScene"] = new[] { typeof(SpatialReleaseEngine) };
        // Four colour rows of 8 slots each, 32 in all. The size goes under the row's "buttons"
        // member, e.g. "SpatialReleaseEngine.blueButtons.buttons" = 8.
        foreach (string row in new[] { "blueButtons", "redButtons", "whiteButtons", "greenButtons" })
        {
            EngineHost.SceneArrays["SpatialReleaseEngine." + row + ".buttons"] = 8;
        }
        foreach (string button in new[] { "quitButton", "goButton" })
        {
            EngineHost.Prefabs["SpatialReleaseEngine." + button] = new[] { typeof(LocalizedButton) };
        }
        // One parameter display plus a label for each of the same four colour rows as above.
        foreach (string text in new[] { "parameterDisplay", "blueRowLabelText", "redRowLabelText", "whiteRowLabelText", "greenRowLabelText" })
        {
            EngineHost.Prefabs["SpatialReleaseEngine." + text] = new[] { typeof(LocalizedText) };
        }
        EngineHost.Scenes["PipesScene"] = new[] { typeof(PipesTaskEngine) };
        // Seven pipe names, each with a prefab key and a "/Text" child key, give 14 entries.
        foreach (string pipe in new[] { "ukPipe", "lrPipe", "tbPipe", "ltPipe", "lbPipe", "rtPipe", "rbPipe" })
        {
            // A pipe prefab is a button with its picture and its number label
            EngineHost.Prefabs["PipesTaskEngine." + pipe] = new[] { typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button) };
            EngineHost.Prefabs["PipesTaskEngine." + pipe + "/Text"] = new[] { typeof(UnityEngine.UI.Text) };
        }
        EngineHost.Prefabs["PipesTaskEngine.colorLabel"] = new[] { typeof(UnityEngine.UI.Text) };
        EngineHost.Scenes["SpaceRaceScene"] = new[] { typeof(SpaceRaceEngine) };
        // The same seven names are written out again for the race, so a change to one list does
        // not reach the other.
        foreach (string pipe in new[] { "ukPipe", "lrPipe", "tbPipe", "ltPipe", "lbPipe", "rtPipe", "rbPipe" })
        {
            EngineHost.Prefabs["SpaceRaceEngine." + pipe] = new[] { typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button) };
            EngineHost.Prefabs["SpaceRaceEngine." + pipe + "/Text"] = new[] { typeof(UnityEngine.UI.Text) };
        }
        EngineHost.Prefabs["SpaceRaceEngine.colorLabel"] = new[] { typeof(UnityEngine.UI.Text) };
        // Eight effects, all plain ParticleSystem. The force field below needs a different
        // component type, so it stays outside the loop.
        foreach (string effect in new[] { "streakEffectCharlie", "streakEffectTiger", "streakEffectBaron", "correctCharlieAnswerParticleEffect",
            "incorrectCharlieAnswerParticleEffect", "boostWireCorrectPromptStage1ParticleEffect", "boostWireCorrectPromptStage2ParticleEffect", "boostMeterParticleEffect" })
        {
            EngineHost.Prefabs["SpaceRaceEngine." + effect] = new[] { typeof(ParticleSystem) };
        }
        EngineHost.Prefabs["SpaceRaceEngine.boostMeterForceFieldParticleEffect"] = new[] { typeof(ParticleSystemForceField) };
        // The track: the racers (found by their names) start at the bottom, the finish line is at the top
        EngineHost.SceneNames["SpaceRaceEngine.charlieRacer"] = "Charlie";
        EngineHost.SceneNames["SpaceRaceEngine.tigerRacer"] = "Tiger";
        EngineHost.SceneNames["SpaceRaceEngine.baronRacer"] = "Baron";
        EngineHost.ScenePositions["SpaceRaceEngine.charlieRacer"] = new Vector3(-100f, -300f, 0f);
        EngineHost.ScenePositions["SpaceRaceEngine.tigerRacer"] = new Vector3(0f, -300f, 0f);
        EngineHost.ScenePositions["SpaceRaceEngine.baronRacer"] = new Vector3(100f, -300f, 0f);
        EngineHost.ScenePositions["SpaceRaceEngine.finishLine"] = new Vector3(0f, 300f, 0f);
        // The board level files (short, medium, long path; colocated then separated): JSON arrays of the 32 cells, value-major
        // (cell = value * 4 + color): which cells are on the path, the pipe each path cell needs, the pipe each cell shows (each
        // pipe of the path turned)
        EngineHost.SceneTexts["SpaceRaceEngine.boardLevelsCellCorrect"] = new[]
        {
            "[false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false]",
            "[true,false,false,false,true,false,false,false,true,true,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false]",
            "[false,true,true,true,false,true,false,false,false,true,true,true,false,false,false,true,true,true,true,true,true,false,false,false,true,false,false,false,true,false,false,false]",
            "[false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false]",
            "[false,false,false,true,false,false,false,true,false,true,true,true,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false,false,true,false,false]",
            "[true,true,true,false,false,false,true,false,true,true,true,false,true,false,false,false,true,true,true,true,false,false,false,true,false,false,false,true,false,false,false,true]",
        };
        // Six strings here as under the other two board keys. The same index in each key describes
        // the same level, in the order the comment above gives.
        EngineHost.SceneTexts["SpaceRaceEngine.boardLevelsCorrect"] = new[]
        {
            "[3,4,5,0,2,4,4,1,4,4,0,4,3,4,1,0,2,4,3,1,4,4,2,4,3,4,5,0,2,4,4,1]",
            "[4,4,5,0,4,0,4,1,3,5,1,4,3,3,4,0,2,2,4,1,4,5,4,4,3,4,4,0,2,0,4,1]",
            "[3,2,5,0,2,4,4,1,4,3,5,1,3,3,1,4,2,5,5,0,4,5,2,4,4,4,5,0,4,0,4,1]",
            "[3,5,4,0,2,4,4,1,4,3,4,4,3,2,4,0,2,0,4,1,4,1,4,4,3,5,4,0,2,4,4,1]",
            "[3,5,4,4,2,4,3,4,4,2,5,0,3,4,0,0,2,4,1,1,4,4,5,4,3,4,4,0,2,4,3,1]",
            "[3,5,1,0,2,4,4,1,2,5,0,4,4,2,0,0,3,5,5,1,4,1,5,4,3,5,4,4,2,4,3,4]",
        };
        // The shown pipes of each level; index i matches index i of the two keys above.
        EngineHost.SceneTexts["SpaceRaceEngine.boardLevelsCurrent"] = new[]
        {
            "[3,5,5,0,2,5,4,1,4,5,0,4,3,5,1,0,2,5,3,1,4,5,2,4,3,5,5,0,2,5,4,1]",
            "[5,4,5,0,5,0,4,1,2,4,3,4,3,3,5,0,2,2,5,1,4,5,5,4,3,4,5,0,2,0,5,1]",
            "[3,0,4,1,2,5,4,1,4,0,4,0,3,3,1,5,0,4,4,2,5,5,2,4,5,4,5,0,5,0,4,1]",
            "[3,5,5,0,2,4,5,1,4,3,5,4,3,2,5,0,2,0,5,1,4,1,5,4,3,5,5,0,2,4,5,1]",
            "[3,5,4,5,2,4,3,5,4,0,4,1,3,5,0,0,2,5,1,1,4,5,5,4,3,5,4,0,2,5,3,1]",
            "[2,4,3,0,2,4,5,1,3,4,3,4,5,2,0,0,1,4,4,3,4,1,5,5,3,5,4,5,2,4,3,5]",
        };
        // The distraction panel: two tools to drag onto the pipe of the distraction, their four timer pictures
        EngineHost.SceneArrays["DistractionTaskEngine.toolsArray"] = 2;
        // The same key is given both an array size and a prefab list, as corsiButtonObjects is
        // further on.
        EngineHost.Prefabs["DistractionTaskEngine.toolsArray"] = new[] { typeof(CanvasGroup) };
        EngineHost.SceneArrays["DistractionTaskEngine.toolImageArray"] = 4;
        EngineHost.Prefabs["DistractionTaskEngine.currentPipePosition"] = new[] { typeof(RepairPipe) };
        // Both tools, the wrench and the spray, carry the same Distraction component.
        EngineHost.Prefabs["DistractionTaskEngine.distractionWrench"] = new[] { typeof(Distraction) };
        EngineHost.Prefabs["DistractionTaskEngine.distractionSpray"] = new[] { typeof(Distraction) };
        EngineHost.Scenes["SpaceRaceTutorialScene"] = new[] { typeof(SpaceRaceEngineTutorial) };
        EngineHost.Prefabs["SpaceRaceEngineTutorial.correctAnswerButton1"] = new[] { typeof(UnityEngine.UI.Image) };
        EngineHost.Prefabs["SpaceRaceEngineTutorial.correctAnswerButton2"] = new[] { typeof(UnityEngine.UI.Image) };
        EngineHost.Prefabs["SpaceRaceEngineTutorial.streakEffectCharlieTutorial"] = new[] { typeof(ParticleSystem) };
        // Listener values are method names held as strings, so the compiler does not check them
        // against the tutorial's methods.
        EngineHost.SceneListeners["SpaceRaceEngineTutorial.listenButton"] = "ListenPressed";
        EngineHost.SceneListeners["SpaceRaceEngineTutorial.correctAnswerButton1"] = "CorrectTutorialAnswer1Pressed";
        EngineHost.SceneListeners["SpaceRaceEngineTutorial.correctAnswerButton2"] = "CorrectTutorialAnswer2Pressed";
        EngineHost.SceneListeners["SpaceRaceEngineTutorial.incorrectAnswerButton"] = "IncorrectTutorialAnswerPressed";
        EngineHost.Scenes["SwipeTaskScene"] = new[] { typeof(SwipeTaskEngine) };
        EngineHost.Scenes["DichoticSentencesTaskScene"] = new[] { typeof(DichoticSentencesTaskEngine) };
        // Six answer buttons for the dichotic sentences task.
        EngineHost.SceneArrays["DichoticSentencesTaskEngine.taskButtons"] = 6;
        EngineHost.Scenes["DigitSequenceTaskScene"] = new[] { typeof(DigitSequenceEngine) };
        EngineHost.Scenes["DialTaskScene"] = new[] { typeof(DialTaskEngine) };
        EngineHost.Scenes["YesNoTaskScene"] = new[] { typeof(YesNoTaskEngine) };
        EngineHost.Scenes["OpenIntervalTaskScene"] = new[] { typeof(OpenIntervalTaskEngine) };
        EngineHost.Scenes["CustomSelectionTaskScene"] = new[] { typeof(CustomSelectionTaskEngine) };

        // Cognitive tasks
        EngineHost.Scenes["MatrixReasoningTaskScene"] = new[] { typeof(Cognitive.MatrixReasoning.MatrixReasoningEngine) };
        EngineHost.Prefabs["MatrixReasoningEngine.matrixPanel"] = new[] { typeof(UnityEngine.UI.VerticalLayoutGroup) };
        EngineHost.Prefabs["MatrixReasoningEngine.responsePanel"] = new[] { typeof(UnityEngine.UI.VerticalLayoutGroup) };
        // Each matrix cell and choice is a button whose picture is a MatrixImage and whose press
        // is handled by MatrixReasoningButton.
        EngineHost.Prefabs["MatrixReasoningEngine.matrixButtonPrefab"] = new[]
            { typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Image), typeof(Cognitive.MatrixReasoning.MatrixImage), typeof(Cognitive.MatrixReasoning.MatrixReasoningButton) };
        EngineHost.Scenes["DogsAndMonkeysTaskScene"] = new[] { typeof(Cognitive.DogsAndMonkeys.DogsAndMonkeysEngine) };
        EngineHost.Scenes["CorsiTaskScene"] = new[] { typeof(Cognitive.CorsiBlocks.NeoCorsiBlocksEngine) };
        // Twelve block slots; the prefab key below gives each block its button, picture, label and
        // controller.
        EngineHost.SceneArrays["NeoCorsiBlocksEngine.corsiButtonObjects"] = 12;
        EngineHost.Prefabs["NeoCorsiBlocksEngine.corsiButtonObjects"] = new[]
            { typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Text), typeof(Cognitive.CorsiBlocks.CorsiButtonController) };
        EngineHost.Scenes["DrawingScene"] = new[] { typeof(DrawingTaskEngine) };
        // Seven drawing controls, all localized buttons. The pen and eraser also get an "/Icon"
        // child picture, registered just after the loop.
        foreach (string button in new[] { "penButton", "eraserButton", "clearButton", "leftHandButton", "rightHandButton", "submitButton", "continueButton" })
        {
            EngineHost.Prefabs["DrawingTaskEngine." + button] = new[] { typeof(LocalizedButton) };
        }
        EngineHost.Prefabs["DrawingTaskEngine.penButton/Icon"] = new[] { typeof(UnityEngine.UI.Image) };
        EngineHost.Prefabs["DrawingTaskEngine.eraserButton/Icon"] = new[] { typeof(UnityEngine.UI.Image) };
        EngineHost.Prefabs["DrawingTaskEngine.arrowPrefab"] = new[] { typeof(UnityEngine.UI.Text), typeof(LocalizedText) };
        EngineHost.Prefabs["DrawingTaskEngine.exampleImage"] = new[] { typeof(UnityEngine.UI.AspectRatioFitter) };
        EngineHost.Prefabs["DrawingTaskEngine.previewImagePrefab"] = new[] { typeof(UnityEngine.UI.RawImage) };
        // The copy stage's example pictures, one for each name it offers (blank)
        EngineHost.SceneValues["DrawingTaskEngine.exampleTextures"] = ACT.Drawing.DrawingCopyStageInfo.GetExampleDrawings().Where(name => name != "Custom URL")
            .Select(name => new NamedTexture2D { Name = name, Texture = new Texture2D(4, 4) { name = name } }).ToArray();
        EngineHost.Scenes["TrailMakingScene"] = new[] { typeof(TrailMakingTaskEngine) };
        EngineHost.Prefabs["TrailMakingTaskEngine.continueButton"] = new[] { typeof(LocalizedButton) };
        EngineHost.Prefabs["TrailMakingTaskEngine.replayButton"] = new[] { typeof(LocalizedButton) };
        EngineHost.Prefabs["TrailMakingTaskEngine.title"] = new[] { typeof(LocalizedText) };
        EngineHost.Prefabs["TrailMakingTaskEngine.completeText"] = new[] { typeof(LocalizedText) };
        // A trail circle is an Image with a "Label" child that holds its text.
        EngineHost.Prefabs["TrailMakingTaskEngine.circlePrefab"] = new[] { typeof(UnityEngine.UI.Image) };
        EngineHost.Prefabs["TrailMakingTaskEngine.circlePrefab/Label"] = new[] { typeof(UnityEngine.UI.Text) };
        EngineHost.Prefabs["TrailMakingTaskEngine.arrowPrefab"] = new[] { typeof(UnityEngine.UI.Text), typeof(LocalizedText) };
        EngineHost.Prefabs["TrailMakingTaskEngine.startEndPrefab"] = new[] { typeof(UnityEngine.UI.Text), typeof(LocalizedText) };
        EngineHost.Scenes["WordListScene"] = new[] { typeof(WordListTaskEngine) };
        EngineHost.Prefabs["WordListTaskEngine.continueButton"] = new[] { typeof(LocalizedButton) };
        EngineHost.Prefabs["WordListTaskEngine.recordStatusText"] = new[] { typeof(LocalizedText) };
        EngineHost.Prefabs["WordListTaskEngine.arrowPrefab"] = new[] { typeof(UnityEngine.UI.Text), typeof(LocalizedText) };
        // The multiple choice stage's four answers
        EngineHost.SceneArrays["WordListTaskEngine.answerButtons"] = 4;
        EngineHost.Scenes["QuestionScene"] = new[] { typeof(QuestionTaskEngine) };
        EngineHost.Prefabs["QuestionTaskEngine.continueButton"] = new[] { typeof(LocalizedButton) };
        EngineHost.Prefabs["QuestionTaskEngine.arrowPrefab"] = new[] { typeof(UnityEngine.UI.Text), typeof(LocalizedText) };
        // The answer panel has a Label and two RawImage children, CorrectImage and IncorrectImage.
        // The grid prefabs that follow are a question text, an answer text, and a button with a
        // Label and a CircleImage.
        EngineHost.Prefabs["QuestionTaskEngine.answerPanelPrefab"] = new[] { typeof(UnityEngine.UI.Button) };
        EngineHost.Prefabs["QuestionTaskEngine.answerPanelPrefab/Label"] = new[] { typeof(UnityEngine.UI.Text) };
        EngineHost.Prefabs["QuestionTaskEngine.answerPanelPrefab/CorrectImage"] = new[] { typeof(UnityEngine.UI.RawImage) };
        EngineHost.Prefabs["QuestionTaskEngine.answerPanelPrefab/IncorrectImage"] = new[] { typeof(UnityEngine.UI.RawImage) };
        EngineHost.Prefabs["QuestionTaskEngine.gridAnswerTextPrefab"] = new[] { typeof(UnityEngine.UI.Text) };
        EngineHost.Prefabs["QuestionTaskEngine.gridQuestionTextPrefab"] = new[] { typeof(UnityEngine.UI.Text) };
        EngineHost.Prefabs["QuestionTaskEngine.gridAnswerButtonPrefab"] = new[] { typeof(UnityEngine.UI.Button) };
        EngineHost.Prefabs["QuestionTaskEngine.gridAnswerButtonPrefab/Label"] = new[] { typeof(UnityEngine.UI.Text) };
        EngineHost.Prefabs["QuestionTaskEngine.gridAnswerButtonPrefab/CircleImage"] = new[] { typeof(UnityEngine.UI.Image) };
        EngineHost.Scenes["AvdatScene"] = new[] { typeof(AvdatTaskEngine) };
        EngineHost.SceneTexts["AvdatTaskEngine.numberButtons"] = new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        EngineHost.SceneTexts["AvdatTaskEngine.letterButtons"] = new[] { "A", "B", "C", "D", "E", "F", "G", "H", "J", "K" };
        EngineHost.Prefabs["AvdatTaskEngine.typeCueImage"] = new[] { typeof(UnityEngine.UI.AspectRatioFitter) };
        EngineHost.Scenes["ReadingSpeedScene"] = new[] { typeof(ReadingSpeedTaskEngine) };
    }

    /// <summary>
    /// Null until the first Register call; after that it holds the same zip bytes for the rest of
    /// the process.
    /// </summary>
    private static byte[] matrixReasoningItems;

    // The matrix reasoning items as the zip that MRExtraction unpacks holds them: the list "item,answer" of each form that the
    // stage offers (A, B) and of the two practice sets, a picture per item (a sheet of the 3x3 matrix and the eight choices,
    // squares of 178 pixels 12 apart) and the tutorial's four pictures. The pictures are blank; the answers are placeholders.
    private static byte[] MatrixReasoningItems()
    {
        // One PNG is encoded once and used as the data of every picture entry. 938 = 5 × 178 + 4 ×
        // 12 and 748 = 4 × 178 + 3 × 12, so the sheet fits exactly five columns by four rows of
        // the squares described above.
        byte[] sheet = new Texture2D(938, 748).EncodeToPNG();
        var zip = new System.IO.MemoryStream();
        using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create))
        {
            // Each entry stream is closed before the next CreateEntry, which matters because a
            // ZipArchive in Create mode allows only one open entry at a time.
            void Add(string path, byte[] data)
            {
                using (System.IO.Stream entry = archive.CreateEntry(path).Open())
                {
                    entry.Write(data, 0, data.Length);
                }
            }
            // 23 + 23 + 6 + 6 = 58 items, each with its own PNG. Together with the four list files
            // and the four tutorial pictures, that makes 66 entries.
            foreach ((string list, string prefix, int count) in new[] { ("MSetA.txt", "A", 23), ("MSetB.txt", "B", 23), ("TutSet1.txt", "P", 6), ("TutSet2.txt", "R", 6) })
            {
                // Item names are the prefix, a dot and a three-digit index, e.g. "A.001" through
                // "A.023".
                string[] items = Enumerable.Range(1, count).Select(i => $"{prefix}.{i:000}").ToArray();
                // Lines are joined by "\n" with no trailing newline. The answer cycles through 1
                // to 8 by i % 8 + 1, so "A.001,1" … "A.008,8", and then "A.009,1" again.
                Add("MatrixReasoning/" + list, System.Text.Encoding.UTF8.GetBytes(string.Join("\n", items.Select((item, i) => item + "," + (i % 8 + 1)))));
                foreach (string item in items)
                {
                    // Each item's picture is named after it, e.g. "MatrixReasoning/A.001.png".
                    Add("MatrixReasoning/" + item + ".png", sheet);
                }
            }
            foreach (string picture in new[] { "MR1", "MR2", "MR3", "MR4" })
            {
                Add("MRTutorial/" + picture + ".png", sheet);
            }
        }
        // The archive writes its central directory and closes the stream it owns when the using
        // block ends. MemoryStream.ToArray still returns the bytes after disposal, so it must come
        // after that block.
        return zip.ToArray();
    }
}
