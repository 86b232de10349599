using UnityEngine;

/// <summary>
/// The program's scenes in their plainest form: each scene that is loaded by name, with the components on its root
/// object. The first scene holds the MenuManager; every other one holds the panel that MenuManager.GetScene names.
/// </summary>
public static class SceneTable
{
    public const string FirstScene = "MenuScene";

    public static void Register()
    {
        EngineHost.Scenes[FirstScene] = new[] { typeof(MenuManager) };

        // Setup
        EngineHost.Scenes["TitleScene"] = new[] { typeof(TitleScreenUI) };
        EngineHost.Scenes["SettingsMenuScene"] = new[] { typeof(SettingsInnerPanel) };
        EngineHost.Scenes["BatteryEditorScene"] = new[] { typeof(BatteryCustomizationUI) };
        EngineHost.Scenes["AssessmentEditorScene"] = new[] { typeof(AssessmentSettingsUI) };

        // Settings and maintenance
        EngineHost.Scenes["ManageEditorScene"] = new[] { typeof(ManagePanelUI) };
        EngineHost.Scenes["ViewReportsScene"] = new[] { typeof(ViewReportsPanelUI) };

        // Stage panels
        EngineHost.Scenes["InstructionsScene"] = new[] { typeof(InstructionsPanelUI) };
        EngineHost.Scenes["InputScene"] = new[] { typeof(InputPanelUI) };
        EngineHost.Scenes["BreakScene"] = new[] { typeof(BreakPanelUI) };
        EngineHost.Scenes["ReportScene"] = new[] { typeof(ReportPanelUI) };
        EngineHost.Scenes["SurveyScene"] = new[] { typeof(SurveyPanelUI) };
        EngineHost.Scenes["VisualizationScene"] = new[] { typeof(VisualizationPanelUI) };
        EngineHost.Scenes["PodInitializationScene"] = new[] { typeof(Pod.PodInitializationPanelUI) };

        // Auditory tasks
        EngineHost.Scenes["QAAQTaskScene"] = new[] { typeof(QAAQTaskEngine) };
        EngineHost.Scenes["QCCQTaskScene"] = new[] { typeof(QCCQTaskEngine) };
        EngineHost.Scenes["CRMGridTaskScene"] = new[] { typeof(SpatialReleaseEngine) };
        EngineHost.Scenes["PipesScene"] = new[] { typeof(PipesTaskEngine) };
        EngineHost.Scenes["SpaceRaceScene"] = new[] { typeof(SpaceRaceEngine) };
        EngineHost.Scenes["SpaceRaceTutorialScene"] = new[] { typeof(SpaceRaceEngineTutorial) };
        EngineHost.Scenes["SwipeTaskScene"] = new[] { typeof(SwipeTaskEngine) };
        EngineHost.Scenes["DichoticSentencesTaskScene"] = new[] { typeof(DichoticSentencesTaskEngine) };
        EngineHost.Scenes["DigitSequenceTaskScene"] = new[] { typeof(DigitSequenceEngine) };
        EngineHost.Scenes["DialTaskScene"] = new[] { typeof(DialTaskEngine) };
        EngineHost.Scenes["YesNoTaskScene"] = new[] { typeof(YesNoTaskEngine) };
        EngineHost.Scenes["OpenIntervalTaskScene"] = new[] { typeof(OpenIntervalTaskEngine) };
        EngineHost.Scenes["CustomSelectionTaskScene"] = new[] { typeof(CustomSelectionTaskEngine) };

        // Cognitive tasks
        EngineHost.Scenes["MatrixReasoningTaskScene"] = new[] { typeof(Cognitive.MatrixReasoning.MatrixReasoningEngine) };
        EngineHost.Scenes["DogsAndMonkeysTaskScene"] = new[] { typeof(Cognitive.DogsAndMonkeys.DogsAndMonkeysEngine) };
        EngineHost.Scenes["CorsiTaskScene"] = new[] { typeof(Cognitive.CorsiBlocks.NeoCorsiBlocksEngine) };
        EngineHost.Scenes["DrawingScene"] = new[] { typeof(DrawingTaskEngine) };
        EngineHost.Scenes["TrailMakingScene"] = new[] { typeof(TrailMakingTaskEngine) };
        EngineHost.Scenes["WordListScene"] = new[] { typeof(WordListTaskEngine) };
        EngineHost.Scenes["QuestionScene"] = new[] { typeof(QuestionTaskEngine) };
        EngineHost.Scenes["AvdatScene"] = new[] { typeof(AvdatTaskEngine) };
        EngineHost.Scenes["ReadingSpeedScene"] = new[] { typeof(ReadingSpeedTaskEngine) };
    }
}
