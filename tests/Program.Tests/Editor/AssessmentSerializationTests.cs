/*
 * Tests saving and loading shared assessments through AssessmentSerialization on a run that is not
 * started. WriteAssessment writes a file directly with a chosen version, either to take a name or
 * to stand in as an older file. Each test calls DeserializeAll to load every assessment file
 * before a save or check, and again afterwards to see what comes back. TaskTypes lists every type
 * allowed in TaskConfiguration through its AppendSelection attribute, so the round-trip test runs
 * once for each type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using Serialization;
using Stimuli;
using Stimuli.YesNo;
using Xunit;

namespace Program.Tests.Editor
{
    public class AssessmentSerializationTests
    {
        /// <summary>
        /// Reads the types from the attribute on the TaskConfiguration property; each one becomes a
        /// separate test case.
        /// </summary>
        public static IEnumerable<object[]> TaskTypes() =>
            typeof(AssessmentInfo).GetProperty(nameof(AssessmentInfo.TaskConfiguration)).GetCustomAttribute<AppendSelectionAttribute>().types.Select(t => new object[] { t });

        private static string AssessmentPath(string folder, string name) => DataManagement.PathForDataFile(folder, name + ".json");

        /// <summary>
        /// Serializes an empty assessment, then overwrites Version and Description before writing
        /// the file under the given folder.
        /// </summary>
        private static void WriteAssessment(string folder, string name, int version, string description = "")
        {
            var assessment = new AssessmentInfo { Name = name };
            assessment.BuildPartialPropertyGroup();
            JsonObject data = assessment.Serialize();
            data["Version"] = version;
            data["Description"] = description;
            File.WriteAllText(AssessmentPath(folder, name), data.ToString(false));
        }

        [Theory]
        [MemberData(nameof(TaskTypes))]
        public void SavedAssessmentTreeOfEachTaskLoadsBackEqual(Type taskType)
        {
            using var run = new ProgramRun(start: false);
            AssessmentSerialization.DeserializeAll();
            var assessment = new AssessmentInfo { Name = "Tree" };
            assessment.BuildPartialPropertyGroup();
            assessment.TaskConfiguration = (ITaskConfiguration)PropertyGroupExtensions.CreateGroup(taskType, assessment);
            // SetEveryValue also changes Name, so the name is set back to "Tree" for the lookup
            // and the file name used below.
            BatterySerializationTests.SetEveryValue(assessment);
            assessment.Name = "Tree";
            string saved = assessment.Serialize().ToString(false);

            Assert.Equal(SaveDataResult.CREATE, AssessmentSerialization.AddSharedAssessment(assessment));
            AssessmentSerialization.DeserializeAll();

            AssessmentInfo loaded = AssessmentSerialization.GetSharedAssessment("Tree");
            Assert.IsType(taskType, loaded.TaskConfiguration);
            Assert.Equal(saved, loaded.Serialize().ToString(false));
            // The saved file is expected to carry version 4.
            Assert.Equal(4, JsonValue.Parse(File.ReadAllText(AssessmentPath("Assessments", "Tree"))).AsJsonObject["Version"].AsInteger);
        }

        [Theory]
        [InlineData("", null, false, SaveDataResult.NOT_FOUND)]
        [InlineData("Tone", null, false, SaveDataResult.CREATE)]
        [InlineData("Tone", "Assessments", false, SaveDataResult.OVERWRITE_QUERY_NEEDED)]
        [InlineData("Tone", "Assessments", true, SaveDataResult.OVERWRITE)]
        [InlineData("Tone", "StandardAssessments", true, SaveDataResult.NO_OVERWRITE_STANDARD)]
        public void SharedAssessmentIsSavedUnlessItsNameIsTaken(string name, string existing, bool replace, SaveDataResult result)
        {
            using var run = new ProgramRun(start: false);
            // The existing file, when there is one, is a version-4 assessment with no task
            // configuration, so it never loads back as a YesNoTask.
            if (existing != null) WriteAssessment(existing, "Tone", 4);
            AssessmentSerialization.DeserializeAll();
            var assessment = new AssessmentInfo { Name = name };
            assessment.BuildPartialPropertyGroup();
            assessment.TaskConfiguration = new YesNoTask();
            assessment.TaskConfiguration.BuildPartialPropertyGroup();

            Assert.Equal(result, AssessmentSerialization.AddSharedAssessment(assessment, replace));

            bool written = result == SaveDataResult.CREATE || result == SaveDataResult.OVERWRITE;
            AssessmentSerialization.DeserializeAll();
            // The null-conditional covers a name with nothing loaded; only a written save leaves a
            // YesNoTask under "Tone".
            Assert.Equal(written, AssessmentSerialization.GetSharedAssessment("Tone")?.TaskConfiguration is YesNoTask);
            // A standard file stays on disk when it was there, and none is created otherwise.
            Assert.Equal(existing == "StandardAssessments", File.Exists(AssessmentPath("StandardAssessments", "Tone")));
        }

        [Theory]
        [InlineData("Assessments", 4)]
        [InlineData("StandardAssessments", 1)]
        public void OlderAssessmentFileLoadsAndOnlyACustomOneIsResaved(string folder, int versionAfter)
        {
            using var run = new ProgramRun(start: false);
            WriteAssessment(folder, "Old", 1);

            AssessmentSerialization.DeserializeAll();

            Assert.True(AssessmentSerialization.HasAssessment("Old"));
            // Loading resaves the version-1 custom file as version 4, while the standard one stays
            // at version 1.
            Assert.Equal(versionAfter, JsonValue.Parse(File.ReadAllText(AssessmentPath(folder, "Old"))).AsJsonObject["Version"].AsInteger);
        }
    }
}
