/*
 * Runs a battery, which is a tree of stages in which sub-battery stages nest other batteries.
 * RunBattery first rejects empty or circular batteries and gathers script variables. It then
 * prepends warning and input stages and builds a BatteryStageRunner. The runner keeps a stack of
 * stage enumerators with the innermost running battery on top. Each RunNextStage call handles
 * stages that finish at once and recurses, or hands one stage to the MenuManager and returns true;
 * the battery then moves on only through AdvanceBatteryStage, AbortSubBattery or AbortBattery. A
 * single runner lives in a static field, and configurations registered by configuration stages are
 * looked up from the innermost battery outward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using ACT.Drawing;
using ACT.Question;
using ACT.TrailMaking;
using ACT.Utility;
using ACT.WordList;
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Reports;
using RALNOFEN.Scripting;
using RALNOFEN.Study;
using RALNOFEN.UI;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using Stimuli;
using Stimuli.Pod;
using Stimuli.Transforms;
using Study;

public static class BatteryManager
    {
        #region Static Methods
        /// <summary>
        /// When preprocessing fails it returns before touching window state or counters, because
        /// PreprocessAndVerifyBattery has already shown its own dialog. On success the prepended
        /// stages run before the battery's own stages.
        /// </summary>
        public static void RunBattery(BatteryInfo info, MenuManager menuManager)
        {
            //Verify the battery and reset state vars
            if (!PreprocessAndVerifyBattery(info)) return;

            // The pushed window state is popped again in BatteryStageRunner.Abort, unless a
            // protocol session is in progress at that point.
            menuManager.PushCurrentWindowState();
            // Concat is lazy, so prependedStages is read only as the runner's enumerator reaches
            // it; the list must not be cleared or changed before those stages have been taken. The
            // report element travels in the global context and is saved at the start of each
            // RunNextStage call.
            batteryStageRunner = new BatteryStageRunner(prependedStages?.Concat(info.Stages) ?? info.Stages, new GlobalRuntimeContext {batteryReport = new ReportElement(PlayerData.UserName, info.Name, DateTime.Now)}, menuManager);

            //Use custom assessment logs in battery
            LogManager.ClearBatteryLogs();
            SettingsMenu.BatteryNumber++;
            // RunNumber starts at -1 because NextBatteryPhase increments it before every stage, so
            // the first stage runs as 0, the second as 1, and so on.
            SettingsMenu.RunNumber = -1;
            PlayerData.Save();

            NextBatteryPhase();
        }

        public static void RunBreak(MessageSessionElement messageSessionElement, MenuManager menuManager)
        {
            // Wraps a single break in a one-stage battery, so a message session goes through the
            // same verification, window handling and abort path as a full battery; preventSkip is
            // inverted into AllowSkipBreak.
            RunBattery(new BatteryInfo
                       ("Temp Break Battery",
                        new BreakStageInfo
                        {
                            BreakDuration = (int) messageSessionElement.timeLimit,
                            BreakText = messageSessionElement.message,
                            AutomaticallyEndBreak = messageSessionElement.autoProgress,
                            AllowSkipBreak = !messageSessionElement.preventSkip
                        }
                       ),
                       menuManager);
        }

        /// <summary>
        /// Runs an ad-hoc list of stages through the normal verification and prepending, under a
        /// throwaway battery.
        /// </summary>
        public static void RunTestBatteryStage(IEnumerable<BatteryStageInfo> stageInfo, MenuManager menuManager)
        {
            RunBattery(new BatteryInfo("Test Battery", "", stageInfo), menuManager);
        }

        /// <summary>
        /// If the assessment lacks level regulation, a warning stage is prepended and the runner
        /// later runs a clone with the regulation transform added.
        /// </summary>
        public static void RunTestAssessment(AssessmentInfo assessment, MenuManager menuManager)
        {
            RunBattery(new BatteryInfo("Assessment Test Battery", new LocalAssessmentStageInfo(assessment)), menuManager);
        }

        /// <summary>
        /// Goes through the same level regulation handling as a test assessment, but the stage
        /// opens a visualization instead of the task.
        /// </summary>
        public static void VisualizeAssessment(AssessmentInfo assessment, MenuManager menuManager)
        {
            RunBattery(new BatteryInfo("Visualization Test Battery", new VisualizationStageInfo(assessment)), menuManager);
        }

        //This method does three things
        //1) Normalizes the battery by prepending any normalizations to it (volume warning, level regulation warning, etc)
        //2) Verifies the batter is valid, circular references will cause execution to loop

        private static readonly List<BatteryStageInfo> prependedStages = new List<BatteryStageInfo>();
        /// <summary>
        /// Returns false after a modal dialog for the first problem found, checked in this order:
        /// no stages, a sub-battery cycle, then a parameter or script parse error. prependedStages
        /// is cleared first and only filled after every check passes, so on failure it stays empty.
        /// </summary>
        private static bool PreprocessAndVerifyBattery(BatteryInfo batteryInfo)
        {
            prependedStages.Clear();
            if (batteryInfo.StageCount == 0)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Battery", "This battery cannot run as it has no stages.");
                return false;
            }

            // Each call gets a fresh set. This check must come before the recursive walks below,
            // which would not terminate on a cycle.
            if (!VerifyBattery(batteryInfo, new HashSet<BatteryInfo>()))
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Battery Loop Error", "There appears to be a circular loop of subbatteries in this battery.  Execution will never end.");
                return false;
            }

            //This is weird looking, but important
            //We pre-process the stages here to figure out what unbound global variables we have and what environment variables we have
            //This way we can ask the user to set these variables all at once and not individually

            InputRectificationContainer systemInputRectifier = new InputRectificationContainer();

            // Passed as an out reference, so each assignment inside the helper is visible here
            // even when an exception leaves it early; the dialogs below therefore name the stage
            // being processed when the failure happened.
            string lastDisplayName = "";
            try
            {
                ProcessAndVerifyBatteryHelper(batteryInfo.Stages, systemInputRectifier, out lastDisplayName);
            }
            catch (KeyEmptyException k)
            {
                ModalDialog.ShowSimpleModal
                (ModalDialog.Mode.OK,
                 "Parsing Error",
                 $"Parsing assessment stage \"{lastDisplayName}\" failed because a non-optional parameter in {k.keyPath} was left blank.");
                return false;
            }
            catch (KeyMismatchException e)
            {
                ModalDialog.ShowSimpleModal
                (ModalDialog.Mode.OK,
                 "Parsing Error",
                 $"Parsing assessment stage \"{lastDisplayName}\" failed on parameter \"{e.keyName}\" at \"{e.keyPath}\" with Error: {e.Message}.");
                return false;
            }
            catch (ScriptParsingException s)
            {
                ModalDialog.ShowSimpleModal
                (ModalDialog.Mode.OK,
                 "Parsing Error",
                 $"Parsing assessment stage \"{lastDisplayName}\" failed on " + $"line {s.line} column {s.column} with error: " + $"{s.Message}.");
                return false;
            }

            //Add Volume Warning if necessary
            if (NativeMethods.GetVolume() < 1)
            {
                // GetVolume below 1 means under full volume: for example, 0.75 adds this stage
                // while 1 does not.
                prependedStages.Add(new InstructionsStageInfo
                                    ("Volume Warning",
                                     "The volume is not currently set to maximum.\n" + "PART is intended to be run at maximum volume.  Please set the volume to 100% before proceeding."));
            }

            // The check covers every nested sub-battery. The runner itself adds the regulation
            // through CloneAndAddLevelRegulation when the stage runs, so this stage only informs
            // the user.
            if (RequiresLevelRegulation(batteryInfo))
            {
                prependedStages.Add(new InstructionsStageInfo
                                    ("Level Regulation Warning", "Some stimuli being run did not have any level regulation set.\n" + "This has been added at 50 dB SPL"));
            }

            //Add Unsatisfied Variables
            if (systemInputRectifier.unsatisfiedVariables.Count != 0) //Throw input dialog to ask for user input
            {
                // All unsatisfied variables go into one input stage. It is added last, so it runs
                // after any warning stages.
                InputStageInfo unsatisfied = new InputStageInfo("Unsatisfied Variables", "Enter the following values");
                unsatisfied.HandleUnsatisfiedVariables(systemInputRectifier);

                prependedStages.Add(unsatisfied);
            }

            return true;
        }

        /// <summary>
        /// Visits the tree in reverse run order: stages from last to first, with a sub-battery's
        /// nested stages visited before the stage that holds it. Exceptions are not caught here and
        /// propagate up to PreprocessAndVerifyBattery.
        /// </summary>
        private static void ProcessAndVerifyBatteryHelper(IEnumerable<BatteryStageInfo> batteryStages,
                                                          InputRectificationContainer rectifier,
                                                          out string lastDisplayName)
        {
            lastDisplayName = "";
            foreach (BatteryStageInfo stage in batteryStages.Reverse())
            {
                switch (stage)
                {
                    case SubBatteryStageInfo s:
                        // A missing sub-battery is skipped here; the runner reports it with an
                        // error break only when that stage is reached.
                        if (s.GetBattery() != null) ProcessAndVerifyBatteryHelper(s.GetBattery().Stages, rectifier, out lastDisplayName);

                        break;
                    case ConditionalSubBatteryStageInfo c:
                        //This will throw exceptions through
                        if (c.GetBattery() != null) ProcessAndVerifyBatteryHelper(c.GetBattery().Stages, rectifier, out lastDisplayName);

                        break;
                }

                // Set before UpdateStateVarRectifier, so that a throw from it reports this stage's
                // name.
                lastDisplayName = stage.DisplayText;
                stage.UpdateStateVarRectifier(rectifier);
            }
        }

        /// <summary>
        /// Returns false once every stack entry is exhausted, which means the battery has finished;
        /// AdvanceBatteryStage then aborts it.
        /// </summary>
        public static bool NextBatteryPhase()
        {
            SettingsMenu.RunNumber++;

            return batteryStageRunner.RunNextStage();
        }

        /// <summary>
        /// False when no battery is running.
        /// </summary>
        public static bool HasConfiguration<T>() where T : class, IBatteryStageConfiguration
        {
            return batteryStageRunner?.HasConfiguration<T>() ?? false;
        }
        
        /// <summary>
        /// Never returns null: when no running battery holds a T, a new T with initialized
        /// properties is returned. That default is not stored, so changes to it are lost and the
        /// next call creates another.
        /// </summary>
        public static T GetConfiguration<T>() where T : class, IBatteryStageConfiguration, new()
        {
            T configuration = batteryStageRunner?.GetConfiguration<T>();
            
            if (configuration == null)
            {
                configuration = new T();
                //initialize config properties that are initialized
                configuration.InitializeProperties();
            }

            return configuration;
        }

        /// <summary>
        /// Clones first, so the caller's assessment, which may be used by other stages, gets no
        /// added transform. The transform is appended to the clone's collection and linked back to
        /// it as its parent.
        /// </summary>
        private static AssessmentInfo CloneAndAddLevelRegulation(AssessmentInfo assessment)
        {
            assessment = assessment.Clone();
            LevelRegulatorTransform levelRegulateTransform = new LevelRegulatorTransform();
            assessment.StimulusCollection.TransformCollection.Transforms.Add(levelRegulateTransform);
            levelRegulateTransform.ItemTitle = "Level Regulation";
            levelRegulateTransform.SetParent(assessment.StimulusCollection.TransformCollection);
            return assessment;
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// Depth-first search in which parents holds only the batteries on the current path. Add
        /// fails when a battery is already an ancestor, and Remove on the way out lets the same
        /// sub-battery appear in sibling branches. For example, A containing B twice passes, while
        /// A containing B containing A fails when A is added a second time.
        /// </summary>
        private static bool VerifyBattery(BatteryInfo battery, HashSet<BatteryInfo> parents)
        {
            if (!parents.Add(battery)) return false;
            foreach (BatteryStageInfo branchPoint in battery.Stages)
            {
                switch (branchPoint)
                {
                    case SubBatteryStageInfo s:
                        BatteryInfo batteryInfo = s.GetBattery();
                        if (batteryInfo != null && !VerifyBattery(batteryInfo, parents))
                            return false;
                        break;
                    case ConditionalSubBatteryStageInfo c:
                        BatteryInfo c2 = c.GetBattery();
                        if (c2 != null && !VerifyBattery(c2, parents))
                            return false;
                        break;
                }
            }

            parents.Remove(battery);
            return true;
        }

        /// <summary>
        /// True if any reachable assessment lacks level regulation. Sub-batteries of both kinds are
        /// followed whether or not their conditions would run them. The recursion relies on
        /// VerifyBattery having ruled out cycles first.
        /// </summary>
        private static bool RequiresLevelRegulation(BatteryInfo batteryInfo)
        {
            foreach (BatteryStageInfo branchPoint in batteryInfo.Stages)
            {
                switch (branchPoint)
                {
                    case SubBatteryStageInfo s:
                        if (s.GetBattery() != null && RequiresLevelRegulation(s.GetBattery())) return true;
                        break;
                    case ConditionalSubBatteryStageInfo c:
                        if (c.GetBattery() != null && RequiresLevelRegulation(c.GetBattery())) return true;
                        break;
                    case LocalAssessmentStageInfo a:
                        if (a.AssessmentInfo != null && !a.AssessmentInfo.HasLevelRegulation()) return true;
                        break;
                    case SharedAssessmentStageInfo a:
                        if (a.GetAssessment() != null && !a.GetAssessment().HasLevelRegulation()) return true;
                        break;
                    case VisualizationStageInfo v:
                        if (!v.AssessmentInfo.HasLevelRegulation()) return true;
                        break;
                }
            }

            return false;
        }

        #endregion

        #region BatteryStageRunner

        /// <summary>
        /// Each stack entry owns an enumerator over one battery's stages, plus the configurations
        /// applied within that battery. The top entry is the battery currently running, and popping
        /// an entry drops its configurations.
        /// </summary>
        private class BatteryStageRunner
        {
            private readonly Stack<BatteryStackEntry> batteryStack = new Stack<BatteryStackEntry>();
            private readonly GlobalRuntimeContext scriptContext;
            private BatteryStageInfo currentStage;
            private MenuManager menuManager;

            public BatteryStageRunner(IEnumerable<BatteryStageInfo> batteryStages, GlobalRuntimeContext scriptContext, MenuManager menuManager)
            {
                this.scriptContext = scriptContext;
                this.menuManager = menuManager;
                batteryStack.Push(new BatteryStackEntry(batteryStages.GetEnumerator()));
                // Abort sets this back to false.
                if (WindowManager.Instance != null) WindowManager.Instance.AllowFullscreen = true;
            }

            /// <summary>
            /// Takes stages from the top enumerator until one needs the user. Instant stages
            /// (configuration, progress, script, skipped stages and sub-battery pushes) recurse
            /// straight into the next stage. Stages handed to menuManager, and error breaks, return
            /// true and wait for a later call. An exhausted enumerator is popped so the parent
            /// battery continues, and an empty stack returns false.
            /// </summary>
            public bool RunNextStage()
            {
                // Runs on every recursive pass and before the empty-stack check, so the report is
                // also saved when the battery ends.
                scriptContext.batteryReport.SaveIfNecessary();
                if (batteryStack.Count == 0)
                    return false;

                IEnumerator<BatteryStageInfo> currentBatteryStageEnumerator = batteryStack.Peek().BatteryStageEnumerator;
                if (!currentBatteryStageEnumerator.MoveNext())
                {
                    batteryStack.Pop();
                    return RunNextStage();
                }

                currentStage = currentBatteryStageEnumerator.Current;
                // A stage whose run condition fails is skipped without reaching the UI.
                if (!currentStage.GetShouldRun(scriptContext))
                {
                    return RunNextStage();
                }

                switch (currentStage)
                {
                    // A sub-battery pushes its stages so they run before the rest of the current
                    // battery. A missing battery shows an error break instead; its enumerator has
                    // already moved past the stage, so the battery does not retry it.
                    case SubBatteryStageInfo subBatteryInfo:
                        BatteryInfo batteryInfo = subBatteryInfo.GetBattery();
                        if (batteryInfo is null)
                        {
                            menuManager.InitiateErrorBreak($"Missing SubBattery: {subBatteryInfo.DisplayText}", 6, false, true, scriptContext);
                            return true;
                        }

                        batteryStack.Push(new BatteryStackEntry(batteryInfo.Stages.GetEnumerator()));
                        return RunNextStage();
                    case ConditionalSubBatteryStageInfo conditionalSubBatteryInfo:
                        try
                        {
                            ScriptRuntimeContext curScriptContext;
                            // Inside a loop, the top entry is the LoopedSubBatteryStackEntry that
                            // re-yielded this stage, so its saved context is reused and script
                            // state carries across iterations. The first time through, a new
                            // context is prepared.
                            if (batteryStack.Peek() is LoopedSubBatteryStackEntry loopedSubBatteryStackEntryPeek)
                            {
                                curScriptContext = loopedSubBatteryStackEntryPeek.scriptRuntimeContext;
                            }
                            else
                            {
                                curScriptContext = conditionalSubBatteryInfo.PrepareScriptContext(scriptContext);
                            }
                            
                            if (conditionalSubBatteryInfo.ShouldRunBattery(curScriptContext))
                            {
                                batteryInfo = conditionalSubBatteryInfo.GetBattery();
                                if (batteryInfo is null)
                                {
                                    menuManager.InitiateErrorBreak($"Missing SubBattery: {conditionalSubBatteryInfo.DisplayText}", 6, false, true, scriptContext);
                                    return true;
                                }

                                //reset our loop
                                if (conditionalSubBatteryInfo.LoopBattery)
                                {
                                    // On the first pass, the looped entry is pushed beneath the
                                    // sub-battery, holding a one-item enumerator of this stage.
                                    // When the sub-battery is popped, that enumerator yields this
                                    // stage again and the condition is rechecked. If it holds,
                                    // Reset lets the stage be yielded once more after the next
                                    // pass. If it fails, nothing is pushed, the next MoveNext
                                    // fails and the loop entry is popped.
                                    if (batteryStack.Peek() is LoopedSubBatteryStackEntry loopedSubBatteryStackEntry)
                                    {
                                        loopedSubBatteryStackEntry.BatteryStageEnumerator.Reset();
                                    }
                                    else
                                    {
                                        batteryStack.Push(new LoopedSubBatteryStackEntry(conditionalSubBatteryInfo, curScriptContext));
                                    }
                                }

                                batteryStack.Push(new BatteryStackEntry(batteryInfo.Stages.GetEnumerator()));
                            }

                            // The recursive call sits inside the try, so an exception escaping
                            // from later stages in this same call chain is also reported under
                            // this stage's name.
                            return RunNextStage();
                        }
                        catch (ScriptRuntimeException r)
                        {
                            menuManager.InitiateErrorBreak($"Script Runtime Error: Battery stage \"{conditionalSubBatteryInfo.DisplayName}\"" + $" failed with error: {r.Message}.", 30, false, true, scriptContext);
                        }
                        catch (Exception e)
                        {
                            menuManager.InitiateErrorBreak
                                (
                                 $"Script Runtime Error: Battery stage \"{conditionalSubBatteryInfo.DisplayName}\" failed with exception: {e.Message}.", 30, false, true, scriptContext
                                );
                        }

                        return true;
                    case LocalAssessmentStageInfo localAssessmentInfo:
                        AssessmentInfo assessmentInfo = localAssessmentInfo.AssessmentInfo;
                        if (assessmentInfo is null)
                        {
                            menuManager.InitiateErrorBreak($"Missing Assessment: {localAssessmentInfo.DisplayText}", 6, false, true, scriptContext);
                            return true;
                        }

                        // The regulation goes onto a clone, so the stored assessment stays
                        // unchanged and each run of this stage makes a fresh clone.
                        if (!assessmentInfo.HasLevelRegulation())
                        {
                            assessmentInfo = CloneAndAddLevelRegulation(assessmentInfo);
                        }

                        RunAssessment(assessmentInfo);
                        return true;
                    case SharedAssessmentStageInfo sharedAssessmentStageInfo:
                        // Handled like the local case, except that the assessment is fetched
                        // through GetAssessment.
                        assessmentInfo = sharedAssessmentStageInfo.GetAssessment();
                        if (assessmentInfo is null)
                        {
                            menuManager.InitiateErrorBreak($"Missing Assessment: {sharedAssessmentStageInfo.DisplayText}", 6, false, true, scriptContext);
                            return true;
                        }

                        if (!assessmentInfo.HasLevelRegulation())
                        {
                            assessmentInfo = CloneAndAddLevelRegulation(assessmentInfo);
                        }

                        RunAssessment(assessmentInfo);
                        return true;
                    case BreakStageInfo breakInfo:
                        // Stages handed to menuManager leave the switch and return true; the
                        // battery continues only on a later call into BatteryManager.
                        menuManager.InitiateBreak(breakInfo, scriptContext);
                        break;
                    case InputStageInfo inputInfo:
                        menuManager.InitiateInput(inputInfo, scriptContext);
                        break;
                    case ReportStageInfo reportInfo:
                        menuManager.InitiateReport(reportInfo, scriptContext);
                        break;
                    case ConfigurationStageInfo configInfo:
                        // The configuration is initialized against the global context and
                        // registered on the top entry, which is the battery containing this stage.
                        // It then writes its outputs back to the context. It applies to this
                        // battery and the sub-batteries it starts, and is dropped when this
                        // battery's entry is popped. A later configuration of the same type in the
                        // same battery replaces it.
                        if (configInfo.BatteryStageConfiguration != null)
                        {
                            configInfo.BatteryStageConfiguration.InitializeParameters(scriptContext);
                            if (batteryStack.Count > 0)
                            {
                                batteryStack.Peek().ApplyConfiguration(configInfo.BatteryStageConfiguration);
                            }
                            configInfo.BatteryStageConfiguration.PopulateScriptContextOutputs(scriptContext);
                        }

                        return RunNextStage();
                    case IncrementProgressStageInfo incrementStageInfo:
                        // Reads the key from the innermost ProgressConfigurationOptions; the
                        // variable must already exist and hold a double. For example, a value of 2
                        // with IncrementBy 0.5 becomes 2.5. Failures are only logged and the
                        // battery continues.
                        if (HasConfiguration<ProgressConfigurationOptions>())
                        {
                            string curProgressKey = GetConfiguration<ProgressConfigurationOptions>().CurProgressKey;
                            if (string.IsNullOrWhiteSpace(curProgressKey) == false && scriptContext.VariableExists(curProgressKey))
                            {
                                double curProgress = scriptContext.GetExistingValue<double>(curProgressKey) + incrementStageInfo.IncrementBy;
                                scriptContext.SetExistingValue(curProgressKey, curProgress);
                            }
                            else
                            {
                                UnityEngine.Debug.LogError($"{incrementStageInfo.DisplayName}: Global variable \"{curProgressKey}\" does not exist");
                            }
                        }
                        else
                        {
                            UnityEngine.Debug.LogError($"{incrementStageInfo.DisplayName}: Attempting to increment progress when no progress configuration is present.");
                        }

                        return RunNextStage();
                    case ScriptStageInfo scriptInfo:
                        try
                        {
                            // Scripts run synchronously against the shared context. On success the
                            // next stage follows at once; on an error, the error break ends this
                            // call with true.
                            scriptInfo.Execute(scriptContext);
                            return RunNextStage();
                        }
                        catch (ScriptRuntimeException r)
                        {
                            menuManager.InitiateErrorBreak($"Script Runtime Error: Battery stage \"{scriptInfo.DisplayName}\" failed with error: {r.Message}.",
                                                           30,
                                                           false,
                                                           true,
                                                           scriptContext);
                        }
                        catch (Exception e)
                        {
                            menuManager.InitiateErrorBreak
                                ($"Script Runtime Exception: Battery stage \"{scriptInfo.DisplayName}\" failed with error: {e.Message}.", 30, false, true, scriptContext);
                        }

                        break;
                    case InstructionsStageInfo instructInfo:
                        menuManager.InitiateInstructions(instructInfo, scriptContext);
                        break;
                    case SurveyStageInfo surveyInfo:
                        menuManager.InitiateSurvey(surveyInfo, scriptContext);
                        break;
                    case VisualizationStageInfo visualizeInfo:
                        assessmentInfo = visualizeInfo.AssessmentInfo;
                        if (assessmentInfo != null)
                        {
                            if (!assessmentInfo.HasLevelRegulation())
                            {
                                assessmentInfo = CloneAndAddLevelRegulation(assessmentInfo);
                            }

                            menuManager.InitiateVisualization(assessmentInfo, scriptContext);
                        }

                        return true;
                    case MatrixReasoningStageInfo matrixReasoningStageInfo:
                        menuManager.InitiateMatrixReasoning(matrixReasoningStageInfo, scriptContext);
                        break;
                    case DogsAndMonkeysStageInfo dogsAndMonkeysStageInfo:
                        menuManager.InitiateDogsAndMonkeys(dogsAndMonkeysStageInfo, scriptContext);
                        break;
                    case CorsiBlocksStageInfo corsiBlocksStageInfo:
                        menuManager.InitiateCorsiBlocks(corsiBlocksStageInfo, scriptContext);
                        break;
                    case TrailMakingBaseStageInfo trailMakingStageInfo:
                        menuManager.InitiateTrailMakingTask(trailMakingStageInfo, scriptContext);
                        break;
                    case WordListBaseStageInfo wordListStageInfo:
                        menuManager.InitiateWordListTask(wordListStageInfo, scriptContext);
                        break;
                    case QuestionBaseStageInfo questionStageInfo:
                        menuManager.InitiateQuestionTask(questionStageInfo, scriptContext);
                        break;
                    case DrawingBaseStageInfo drawingStageInfo:
                        menuManager.InitiateDrawingTask(drawingStageInfo, scriptContext);
                        break;
                    case AvdatStageInfo avdatStageInfo:
                        menuManager.InitiateAvdatTask(avdatStageInfo, scriptContext);
                        break;
                    case ReadingSpeedStageInfo readingSpeedBaseStageInfo:
                        menuManager.InitiateReadingSpeedTask(readingSpeedBaseStageInfo, scriptContext);
                        break;
                    case SpaceRaceTutorialStageInfo tutorialStageInfo:
                        menuManager.InitiateSpaceRaceTutorial(tutorialStageInfo, scriptContext);
                        break;
                    case PodInitializationStageInfo podInitializationStageInfo:
                        // Skipped entirely while PodManager reports being initialized.
                        if (PodManager.Initialized)
                        {
                            return RunNextStage();
                        }

                        menuManager.InitiatePodInitialization(podInitializationStageInfo, scriptContext);
                        break;
                    default:
                        // An unknown stage type is logged and skipped rather than stopping the
                        // battery.
                        UnityEngine.Debug.LogError(string.Format("Unimplemented BatteryStageInfo Support: {0}", currentStage));
                        return RunNextStage();
                }

                return true;
            }

            /// <summary>
            /// Undoes RunBattery's setup: it disables fullscreen and restores the window state
            /// pushed in RunBattery unless a protocol session is in progress. It then drops the
            /// menu reference and asks ProtocolManager to run its next element. Called from
            /// AbortBattery after the static field has been cleared.
            /// </summary>
            public void Abort()
            {
                if (WindowManager.Instance != null) WindowManager.Instance.AllowFullscreen = false;
                if (!RALNOFEN.Study.ProtocolManager.SessionInProgress) menuManager.PopWindowState();
                menuManager = null;
                RALNOFEN.Study.ProtocolManager.ExecuteNextElement(false);
            }

            /// <summary>
            /// Drops the innermost running battery and its configurations. If that battery runs
            /// inside a loop, the loop entry beneath it re-yields its conditional stage, so the
            /// loop condition is checked again on the next advance.
            /// </summary>
            public void PopSubBattery()
            {
                if (batteryStack.Count > 0)
                    batteryStack.Pop();
            }

            /// <summary>
            /// Both assessment cases end here; a missing required module shows an error break
            /// instead of starting the task.
            /// </summary>
            private void RunAssessment(AssessmentInfo assessment)
            {
                if (!assessment.GetHasRequiredModules())
                {
                    menuManager.InitiateErrorBreak($"Missing Module for assessment: {assessment.Name}", 30, false, true, scriptContext);
                    return;
                }

                menuManager.InitiateTask(assessment, scriptContext, assessment.TestingFeatures.GetHideIncomingTransition());
            }

            /// <summary>
            /// Searches every entry, from the innermost battery outward.
            /// </summary>
            public bool HasConfiguration<T>() where T : class, IBatteryStageConfiguration
            {
                foreach (BatteryStackEntry entry in batteryStack)
                {
                    if (entry.GetConfiguration<T>() != null)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// A Stack enumerates from top to bottom, so the innermost battery's configuration of
            /// type T wins over outer ones.
            /// </summary>
            public T GetConfiguration<T>() where T : class, IBatteryStageConfiguration
            {
                foreach (BatteryStackEntry entry in batteryStack)
                {
                    T batteryStageConfiguration = entry.GetConfiguration<T>();
                    if (batteryStageConfiguration != null)
                        return batteryStageConfiguration;
                }

                return null;
            }

            /// <summary>
            /// Configurations are keyed by their runtime type, and GetConfiguration looks up
            /// typeof(T). A lookup therefore matches only that exact class, never a base class or
            /// interface of it.
            /// </summary>
            private class BatteryStackEntry
            {
                public IEnumerator<BatteryStageInfo> BatteryStageEnumerator { get; }
                private readonly Dictionary<Type, IBatteryStageConfiguration> batteryStageConfigurationMap = new Dictionary<Type, IBatteryStageConfiguration>();

                public BatteryStackEntry(IEnumerator<BatteryStageInfo> batteryStageEnumerator)
                {
                    BatteryStageEnumerator = batteryStageEnumerator;
                }

                public void ApplyConfiguration(IBatteryStageConfiguration batteryStageConfiguration)
                {
                    batteryStageConfigurationMap[batteryStageConfiguration.GetType()] = batteryStageConfiguration;
                }

                public T GetConfiguration<T>() where T : class, IBatteryStageConfiguration
                {
                    if (batteryStageConfigurationMap.TryGetValue(typeof(T), out IBatteryStageConfiguration batteryStageConfiguration))
                    {
                        return batteryStageConfiguration as T;
                    }

                    return null;
                }
            }

            /// <summary>
            /// Sits beneath a looping sub-battery's entry. Its enumerator holds only the
            /// conditional stage, and the script context kept here is shared by every pass of the
            /// loop.
            /// </summary>
            private class LoopedSubBatteryStackEntry : BatteryStackEntry
            {
                public ScriptRuntimeContext scriptRuntimeContext;

                public LoopedSubBatteryStackEntry(ConditionalSubBatteryStageInfo batteryStageInfo, ScriptRuntimeContext scriptRuntimeContext)
                    : base(new List<BatteryStageInfo>() {batteryStageInfo}.GetEnumerator())
                {
                    this.scriptRuntimeContext = scriptRuntimeContext;
                }
            }
        }

        #endregion

        /// <summary>
        /// Moves on to the next stage; when the runner has no stages left, the battery is torn
        /// down.
        /// </summary>
        public static void AdvanceBatteryStage()
        {
            if (!NextBatteryPhase())
                AbortBattery();
        }

        public static void AbortBattery()
        {
            LogManager.ClearBatteryLogs();
            // The field is cleared before Abort runs, so HasConfiguration sees no battery during
            // teardown. If ProtocolManager.ExecuteNextElement starts another battery inside Abort,
            // that battery's new runner is not overwritten afterwards.
            BatteryStageRunner temp = batteryStageRunner;
            batteryStageRunner = null;
            temp.Abort();
        }

        /// <summary>
        /// Ends only the innermost battery and continues with the stage after it in the enclosing
        /// battery; if nothing remains, the whole battery aborts.
        /// </summary>
        public static void AbortSubBattery()
        {
            batteryStageRunner.PopSubBattery();
            AdvanceBatteryStage();
        }

        /// <summary>
        /// Null when no battery is running; set by RunBattery and cleared by AbortBattery.
        /// </summary>
        private static BatteryStageRunner batteryStageRunner;
    }
