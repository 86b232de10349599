/*
 * Checks how batteries are written to and read from the data folder through BatterySerialization,
 * mostly without starting the program. The tests make a ProgramRun with start: false for its data
 * folder, write JSON files or add batteries in code, call DeserializeAll, and then inspect
 * GetBattery and the files left on disk. DeserializeAll runs before any AddBattery, and runs again
 * afterwards when a test checks what reloads from disk. The cases cover round trips of every stage
 * type, upgrades of version 4 and 5 files to version 6 with resaving, failures on unknown types or
 * broken JSON, name clashes between folders, overwrite results, unsaved-change checks, deletion,
 * and names cleaned to one file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using Serialization;
using Stimuli;
using Xunit;

namespace Program.Tests.Editor
{
    public class BatterySerializationTests
    {
        /// <summary>
        /// The stage types that the Stages property allows, read from its AppendAddition attribute;
        /// each becomes one theory case, and the editor tests compare their count with the add
        /// panel's list.
        /// </summary>
        public static IEnumerable<object[]> StageTypes() =>
            typeof(BatteryInfo).GetProperty(nameof(BatteryInfo.Stages)).GetCustomAttribute<AppendAdditionAttribute>().types.Select(t => new object[] { t });

        // Every value of the tree away from its default, lists given one item, so a value that is dropped shows
        internal static void SetEveryValue(IPropertyGroup root, int depth = 0)
        {
            // The layout lists the group's plain values as fields and its child groups as slots.
            GroupLayout layout = GroupLayout.Get(root.GetType());
            foreach (FieldBinding field in layout.fields)
            {
                object value = field.property.GetValue(root);
                Type type = field.ValueType;
                // Strings become "v " plus the key, bools flip, ints gain 3, floats and doubles
                // gain 0.25, and enums take their first other member; any other type, or an enum
                // with one member, stays as it is.
                object changed =
                    type == typeof(string) ? "v " + field.Key :
                    type == typeof(bool) ? !(bool)value :
                    type == typeof(int) ? (int)value + 3 :
                    type == typeof(float) ? (float)value + 0.25f :
                    type == typeof(double) ? (double)value + 0.25 :
                    type.IsEnum && Enum.GetValues(type).Length > 1 ? Enum.GetValues(type).Cast<object>().First(x => !x.Equals(value)) :
                    null;
                if (changed != null)
                {
                    field.property.SetValue(root, changed);
                }
            }
            foreach (SlotBinding slot in layout.slots)
            {
                // Only lists that are empty, with allowed choices and at depths 0 to 2, get one
                // item of the first choice, so a recursive tree stops growing.
                if (slot.isList && depth < 3 && slot.choices.Count > 0 && slot.property.GetValue(root) is IList list && list.Count == 0)
                {
                    list.Add(PropertyGroupExtensions.CreateGroup(slot.choices[0], root));
                }
            }
            foreach (IPropertyGroup child in root.GetChildren())
            {
                // The depth only limits list filling; values are changed at every depth reached.
                SetEveryValue(child, depth + 1);
            }
        }

        private static string BatteryPath(string name) => DataManagement.PathForDataFile("Batteries", name + ".json");

        [Theory]
        [MemberData(nameof(StageTypes))]
        public void SavedStageOfEachTypeLoadsBackWithItsSettings(Type stageType)
        {
            using var run = new ProgramRun(start: false);
            // Loads what the folder holds before the battery is added.
            BatterySerialization.DeserializeAll();
            var stage = (BatteryStageInfo)Activator.CreateInstance(stageType);
            stage.BuildPartialPropertyGroup();
            // Taken before any value changes, to compare against.
            string blank = stage.Serialize().ToString(false);
            SetEveryValue(stage);
            var battery = new BatteryInfo("Round Trip", "all values", new[] { stage });
            string saved = battery.Serialize().ToString(false);
            // Shows that SetEveryValue changed something the serializer writes, so the comparison
            // below is not between defaults.
            Assert.NotEqual(blank, stage.Serialize().ToString(false));

            // CREATE because no battery of that name is loaded.
            Assert.Equal(SaveDataResult.CREATE, BatterySerialization.AddBattery(battery));
            // Reloads from disk, so the battery compared below is the one read from the file.
            BatterySerialization.DeserializeAll();

            BatteryInfo loaded = BatterySerialization.GetBattery("Round Trip");
            Assert.IsType(stageType, Assert.Single(loaded.Stages));
            // Equal JSON means every changed value survived the save and the load.
            Assert.Equal(saved, loaded.Serialize().ToString(false));
        }

        /// <summary>
        /// Single quotes become double so the JSON can be written inside C# strings; an apostrophe
        /// within a value would be changed too.
        /// </summary>
        private static void WriteFile(string folder, string name, string json) =>
            File.WriteAllText(DataManagement.PathForDataFile(folder, name + ".json"), json.Replace('\'', '"'));

        private static JsonObject ReadFile(string folder, string name) =>
            JsonValue.Parse(File.ReadAllText(DataManagement.PathForDataFile(folder, name + ".json"))).AsJsonObject;

        /// <summary>
        /// Values are compared as JSON text, so the number 30 and the string "30" do not match.
        /// </summary>
        private static void Has(JsonObject json, string type, params (string key, JsonValue value)[] values)
        {
            Assert.Equal(type, json["Type"].AsString);
            foreach (var (key, value) in values)
            {
                Assert.True(json.ContainsKey(key), type + " lacks " + key);
                Assert.Equal(value.ToString(), json[key].ToString());
            }
        }

        [Fact]
        public void Version4BatteryIsUpgradedToTheTypeFirstFormatAndResaved()
        {
            using var run = new ProgramRun(start: false);
            WriteFile("Batteries", "Old", @"{'Version':4,'Name':'Old','Description':'','Stages':[
                {'Type':'Instruction','Header':'Welcome','Instructions':[{'Text':'a'},{'Text':'b'}]},
                {'Type':'SubBattery','StageName':'Sub','BatteryName':'Other'},
                {'Type':'ConditionalSubBattery','StageName':'Cond','BatteryName':'Other','Script':'bool RunBattery() { return true; }'},
                {'Type':'Survey','Label':'Mood','Title':'How','Question':'Q','OutputKey':'mood'},
                {'Type':'Input','Header':'Info','Inputs':[{'Label':'Age','Key':'age'}]},
                {'Type':'Script','Header':'Calc','Script':'void Run() { }'},
                {'Type':'Break','Duration':30},
                {'Type':'Report','Header':'Res','Reports':[{'Label':'Score','Key':'score'}]},
                {'Type':'DogsAndMonkeys','AssessmentLabel':'DM'},
                {'Type':'MatrixReasoning','AssessmentLabel':'MR'},
                {'Type':'TrailMakingInstructions','AssessmentLabel':'T1'},
                {'Type':'TrailMakingDemonstration','AssessmentLabel':'T2'},
                {'Type':'TrailMakingTask','AssessmentLabel':'T3','StopOnError':true,'MaximumErrors':4,'MaximumSeconds':90,'ErrorVariable':'err'},
                {'Type':'TrailMakingTask','AssessmentLabel':'T4'},
                {'Type':'WordListInstructions','AssessmentLabel':'W1'},
                {'Type':'WordListShowList','AssessmentLabel':'W2'},
                {'Type':'WordListRecall','AssessmentLabel':'W3'},
                {'Type':'SharedAssessment','AssessmentName':'Tone'},
                {'Type':'LocalAssessment','Assessment':{'Type':'Assessment','Name':'Local'}}]}");

            // Loading upgrades the file and, as checked at the end, writes it back.
            BatterySerialization.DeserializeAll();

            JsonObject[] stages = BatterySerialization.GetBattery("Old").Stages.Select(x => x.Serialize()).ToArray();
            // Old kinds get labels made of a prefix and their old header or name, for example
            // "Instructions: Welcome", and the instruction items are joined with newlines.
            Has(stages[0], "Instruction", ("StageLabel", "Instructions: Welcome"), ("Header", "Welcome"), ("InstructionsText", "a\nb"));
            Has(stages[1], "SubBattery", ("StageLabel", "SubBattery: Sub"), ("BatteryName", "Other"));
            Has(stages[2], "ConditionalSubBattery", ("StageLabel", "Conditional SubBattery: Cond"), ("BatteryName", "Other"));
            // Survey becomes Likert: Label goes into the stage label, Title becomes Header and
            // OutputKey becomes ResponseVariable.
            Has(stages[3], "Likert", ("StageLabel", "Likert: Mood"), ("Header", "How"), ("ResponseVariable", "mood"));
            Has(stages[4], "Input", ("StageLabel", "Input: Info"));
            Has(stages[4]["Elements"].AsJsonArray[0].AsJsonObject, "Input Value", ("ItemTitle", "Age"), ("Key", "age"));
            Has(stages[5], "Script", ("StageLabel", "Script: Calc"), ("Script", "void Run() { }"));
            // A break without a header is labelled "Break" and keeps its duration of 30.
            Has(stages[6], "Break", ("StageLabel", "Break"), ("Duration", 30));
            Has(stages[7], "Report", ("StageLabel", "Report: Res"));
            Has(stages[7]["Elements"].AsJsonArray[0].AsJsonObject, "Report Value", ("ItemTitle", "Score"), ("Key", "score"));
            Has(stages[8], "DogsAndMonkeys", ("StageLabel", "Dogs & Monkeys: DM"));
            Has(stages[9], "MatrixReasoning", ("StageLabel", "UCMRT: MR"));
            Has(stages[10], "TrailMakingInstructions", ("StageLabel", "Trail Making Instructions: T1"));
            Has(stages[11], "TrailMakingDemonstration", ("StageLabel", "Trail Making Demo: T2"));
            Has(stages[12], "TrailMakingTask", ("StageLabel", "Trail Making Task: T3"));
            // StopOnError and its limits move into an ErrorBehavior object; a task without them
            // gets IgnoreErrors.
            Has(stages[12]["ErrorBehavior"].AsJsonObject, "StopOnError", ("MaximumErrors", 4), ("MaximumSeconds", 90), ("ErrorVariable", "err"));
            Has(stages[13]["ErrorBehavior"].AsJsonObject, "IgnoreErrors");
            Has(stages[14], "WordListInstructions", ("StageLabel", "W1"));
            // WordListShowList becomes WordListShowWords and WordListRecall becomes Recording,
            // both with ShowContinueArrow false.
            Has(stages[15], "WordListShowWords", ("StageLabel", "W2"), ("ShowContinueArrow", false));
            Has(stages[16], "Recording", ("StageLabel", "W3"), ("ShowContinueArrow", false));
            Has(stages[17], "SharedAssessment", ("AssessmentName", "Tone"));
            Has(stages[18], "LocalAssessment");
            Assert.Equal("Local", stages[18]["Assessment"]["Name"].AsString);

            // The file itself was rewritten as version 6 under the new type names.
            JsonObject resaved = ReadFile("Batteries", "Old");
            Assert.Equal(6, resaved["Version"].AsInteger);
            Assert.Equal("Likert", resaved["Stages"][3]["Type"].AsString);
        }

        [Theory]
        [InlineData("'ConditionVariableName':'answer','ConditionVariableValue':'yes',", "String Comparison")]
        [InlineData("'ConditionVariableName':'answer','ConditionVariableValue':' ',", "AlwaysRun")]
        [InlineData("", "AlwaysRun")]
        public void Version5QuestionConditionBecomesAStagePrecursor(string condition, string precursor)
        {
            using var run = new ProgramRun(start: false);
            // The condition fields are placed just before Answers in a version 5 single question.
            WriteFile("Batteries", "Q", "{'Version':5,'Type':'Custom','Name':'Q','Stages':[{'Type':'QuestionSingle','StageLabel':'Ask'," + condition + "'Answers':[]}]}");

            BatterySerialization.DeserializeAll();

            var stage = (GeneralBatteryStageInfo)BatterySerialization.GetBattery("Q").Stages.Single();
            // A variable with a non-blank value becomes a string comparison; a value of one space,
            // or no condition at all, gives AlwaysRun.
            Assert.Equal(precursor, GroupLayout.ChoiceKey(stage.StagePrecursor.GetType()));
            if (stage.StagePrecursor is StringComparisonPrecursor comparison)
            {
                Assert.Equal("answer", comparison.ValueAKey);
                Assert.Equal("yes", comparison.ValueB);
                Assert.True(comparison.RunOnEquality);
            }
            // The upgraded file is saved back as version 6.
            Assert.Equal(6, ReadFile("Batteries", "Q")["Version"].AsInteger);
        }

        [Theory]
        [InlineData(4, "Unknown Element: Gone")]
        [InlineData(6, "Unknown Stages type: \"Gone\"")]
        public void UnknownStageTypeStopsTheLoadAndLeavesTheFile(int version, string message)
        {
            using var run = new ProgramRun(start: false);
            // A version below 5 has no Type key at the top; version 5 and later have
            // 'Type':'Custom'. The message differs between the two formats.
            string json = "{'Version':" + version + (version < 5 ? "" : ",'Type':'Custom'") + ",'Name':'Bad','Stages':[{'Type':'Gone'}]}";
            WriteFile("Batteries", "Bad", json);

            // An unknown stage type throws out of the whole load instead of skipping the stage.
            Exception e = Assert.ThrowsAny<Exception>(BatterySerialization.DeserializeAll);

            Assert.Contains(message, e.Message);
            Assert.Null(BatterySerialization.GetBattery("Bad"));
            // The battery is not kept and its file is not rewritten, so its version is unchanged.
            Assert.Equal(version, ReadFile("Batteries", "Bad")["Version"].AsInteger);
        }

        [Fact]
        public void UnreadableFileIsSkippedAtTheStartAndTheTitleListsTheOthers()
        {
            using var setup = new ProgramRun(start: false);
            // Broken is cut off in the middle of the JSON.
            WriteFile("Batteries", "Broken", "{'Version':6,'Name':");
            WriteFile("Batteries", "Fine", "{'Version':6,'Type':'Custom','Name':'Fine','Stages':[]}");
            using var run = new ProgramRun(dataFolder: setup.DataFolder);

            var editor = new EditorUi(run);
            editor.OpenTitle();

            // The unreadable file is skipped without logging an error, and Fine is still listed.
            Assert.Equal(new[] { "Fine" }, editor.TitleBatteries);
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void SameNameLoadedTwiceIsRenamedAndItsFileMoved()
        {
            using var run = new ProgramRun(start: false);
            WriteFile("StandardBatteries", "Dup", "{'Version':6,'Type':'Custom','Name':'Dup','Description':'standard','Stages':[]}");
            WriteFile("Batteries", "Dup", "{'Version':6,'Type':'Custom','Name':'Dup','Description':'custom','Stages':[]}");
            WriteFile("Batteries", "Elsewhere", "{'Version':6,'Type':'Custom','Name':'Moved','Stages':[]}");

            BatterySerialization.DeserializeAll();

            // The standard battery keeps the name; the custom one is renamed "Dup (1)" and its
            // file moved, which is logged as an error.
            Assert.Equal("standard", BatterySerialization.GetBattery("Dup").Description);
            Assert.True(BatterySerialization.GetBattery("Dup").standard);
            Assert.Equal("custom", BatterySerialization.GetBattery("Dup (1)").Description);
            Assert.Contains(run.Errors, e => e.Contains("Moving to Dup (1)"));
            // Elsewhere.json is renamed after the Name it holds, Moved.
            Assert.Equal(new[] { "Dup (1).json", "Moved.json" }, DataManagement.GetDataFiles("Batteries").Select(Path.GetFileName).OrderBy(x => x));
            Assert.Equal(DataManagement.PathForDataFile("Batteries", "Moved.json"), BatterySerialization.GetBattery("Moved").filePath);
        }

        [Theory]
        [InlineData(null, false, SaveDataResult.CREATE, "new")]
        [InlineData("Batteries", false, SaveDataResult.OVERWRITE_QUERY_NEEDED, "old")]
        [InlineData("StandardBatteries", false, SaveDataResult.NO_OVERWRITE_STANDARD, "old")]
        [InlineData("Batteries", true, SaveDataResult.OVERWRITE, "new")]
        [InlineData("StandardBatteries", true, SaveDataResult.OVERWRITE, "new")]
        public void AddingUnderATakenNameAsksOrReplaces(string existing, bool replace, SaveDataResult result, string kept)
        {
            using var run = new ProgramRun(start: false);
            if (existing != null) WriteFile(existing, "Name", "{'Version':6,'Type':'Custom','Name':'Name','Description':'old','Stages':[]}");
            BatterySerialization.DeserializeAll();

            Assert.Equal(result, BatterySerialization.AddBattery(new BatteryInfo("Name", "new", new BatteryStageInfo[0]), replace));

            Assert.Equal(kept, BatterySerialization.GetBattery("Name").Description);
            // A custom file exists when the new battery was kept, or when an old custom one was
            // kept.
            Assert.Equal(kept == "new" || existing == "Batteries", File.Exists(DataManagement.PathForDataFile("Batteries", "Name.json")));
            // A standard file is left only when it was not replaced; replacing a standard battery
            // removes its file.
            Assert.Equal(existing == "StandardBatteries" && !replace, File.Exists(DataManagement.PathForDataFile("StandardBatteries", "Name.json")));
            BatterySerialization.DeserializeAll();
            // Reloading from disk gives the same result as the memory state checked above.
            Assert.Equal(kept, BatterySerialization.GetBattery("Name").Description);
        }

        [Theory]
        [InlineData("Saved", 0, false)]
        [InlineData("Other", 1, true)]
        [InlineData("Saved", 1, false)]
        [InlineData("Saved", 2, true)]
        public void UnsavedChangesAreThoseOfABatteryWithStagesUnlikeItsSavedCopy(string name, int stages, bool unsaved)
        {
            using var run = new ProgramRun(start: false);
            BatterySerialization.DeserializeAll();
            // The saved copy holds one default break.
            BatterySerialization.AddBattery(new BatteryInfo("Saved", "", new[] { new BreakStageInfo() }));

            var edited = new BatteryInfo(name, "", Enumerable.Range(0, stages).Select(_ => new BreakStageInfo()));

            // An empty battery reports no changes even against a saved copy with one stage; one
            // break matches, while two breaks, or any stage under a name never saved, count as
            // unsaved.
            Assert.Equal(unsaved, BatterySerialization.HasUnsavedChanges(edited));
        }

        [Fact]
        public void DeletedBatteryLosesItsFileAndAnUnknownOneIsNotDeleted()
        {
            using var run = new ProgramRun(start: false);
            BatterySerialization.DeserializeAll();
            BatterySerialization.AddBattery(new BatteryInfo("Gone", "", new BatteryStageInfo[0]));

            // Deleting removes the battery and its file; deleting again finds nothing and returns
            // false.
            Assert.True(BatterySerialization.DeleteBattery("Gone"));
            Assert.False(BatterySerialization.HasBattery("Gone"));
            Assert.Empty(DataManagement.GetDataFiles("Batteries"));
            Assert.False(BatterySerialization.DeleteBattery("Gone"));
        }

        [Fact]
        public void NamesCleanedToTheSameFileNameAreKeptInTwoFiles()
        {
            using var run = new ProgramRun(start: false);
            BatterySerialization.DeserializeAll();

            BatterySerialization.AddBattery(new BatteryInfo("A/B: C?", "", new BatteryStageInfo[0]));
            BatterySerialization.AddBattery(new BatteryInfo("A B  C ", "", new BatteryStageInfo[0]));
            BatterySerialization.DeserializeAll();

            // "/", ":" and "?" become spaces, so both names clean to "A B  C .json" and one of
            // them is written with " (1)" appended.
            Assert.Equal(new[] { "A B  C  (1).json", "A B  C .json" }, DataManagement.GetDataFiles("Batteries").Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
            Assert.True(BatterySerialization.HasBattery("A/B: C?"));
            // After the reload both are still found by their full names.
            Assert.True(BatterySerialization.HasBattery("A B  C "));
        }
    }
}
