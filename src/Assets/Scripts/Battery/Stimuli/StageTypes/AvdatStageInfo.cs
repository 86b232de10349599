/*
 * Describes an Avdat stage: its sequence-length settings, its item show and blank timings, and one
 * chosen modality type that sets how trials are split. The single modality has one stimulus type,
 * a cued flag and one trial count. The dual modality has four separate counts for auditory and
 * visual trials, each cued or uncued. Both modality classes define TotalTrialsPerLength and
 * MinimumCorrectTrials, so a total per length can be read from either.
 */
using System;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using System.Collections.Generic;
using Serialization;
using RALNOFEN.Users;
using RALNOFEN.UI.Panels;

namespace Stimuli
{
    ///<summary>
    /// Handles the Avdat stage
    ///</summary>
    [PropertyChoiceTitle ("EPEET: Avdat", "Avdat")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Avdat")]
    [IntFieldDisplay ("StartingLength", "Starting Length", 3, min: 1)]
    [IntFieldDisplay ("MinimumLength", "Minimum Length", 5, min: 1, max: 9)]
    [IntFieldDisplay ("MaximumLength", "Maximum Length", 7, min: 1, max: 9)]
    [IntFieldDisplay ("ItemShowTimeMS", "Item Show Time", 500, min: 0, unit: "ms")]
    [IntFieldDisplay ("ItemBlankTimeMS", "Item Blank Time", 500, min: 0, unit: "ms")]
    public class AvdatStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// Holds an instance of one of the two modality classes listed in AppendSelection.
        /// </summary>
        [AppendSelection(typeof(AvdatSingleModalityType), typeof(AvdatDualModalityType))]
        public IAvdatModalityType AvdatModalityType { get; set; }
        
        [DisplayInputField ("StartingLength")]
        public int StartingLength { get; set; }

        /// <summary>
        /// The class attributes limit the minimum and maximum lengths to 1 through 9, with defaults
        /// of 5 and 7.
        /// </summary>
        [DisplayInputField ("MinimumLength")]
        public int MinimumLength { get; set; }

        [DisplayInputField ("MaximumLength")]
        public int MaximumLength { get; set; }

        /// <summary>
        /// Both timings are in milliseconds, default to 500 and may be 0.
        /// </summary>
        [DisplayInputField ("ItemShowTimeMS")]
        public int ItemShowTimeMS { get; set; }

        [DisplayInputField ("ItemBlankTimeMS")]
        public int ItemBlankTimeMS { get; set; }

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            // Adds to the collection it is given without clearing it, marking this stage as
            // needing the AVDAT module.
            moduleTypes.Add(ModuleType.AVDAT);
        }
        public override string DisplayStageTypeText => "Avdat";
        /// <summary>
        /// DisplayText and DisplayName both show the stage label alone.
        /// </summary>
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;
    }

    [PropertyChoiceTitle ("Single Modality", "SingleModality")]
    [StringDropdownDisplay ("StimulusType", "Stimulus Type", null, false, "GetStimulusTypes", false)]
    [BoolDisplay ("IsCued", "Cued", true)]
    [IntFieldDisplay ("TrialsPerLength", "Trials Per Length", 3, min: 1)]
    [IntFieldDisplay ("MinimumCorrectTrials", "Minimum Correct Trials", 1, min: 1)]
    public class AvdatSingleModalityType : CommonPropertyGroup, IAvdatModalityType
    {
        /// <summary>
        /// Backs the StimulusType dropdown, whose attribute names GetStimulusTypes as its source.
        /// </summary>
        private static readonly List<string> stimulusTypes = new List<string> () { "Auditory", "Visual" };

        [DisplayInputField ("StimulusType")]
        public string StimulusType { get; set; }

        [DisplayInputField ("IsCued")]
        public bool IsCued { get; set; }

        [DisplayInputField ("TrialsPerLength")]
        public int TrialsPerLength { get; set; }

        [DisplayInputField ("MinimumCorrectTrials")]
        public int MinimumCorrectTrials { get; set; }
        /// <summary>
        /// Equals TrialsPerLength, because a single modality has one trial count; the default is 3.
        /// </summary>
        public int TotalTrialsPerLength => TrialsPerLength;

        /// <summary>
        /// Returns the shared static list itself, not a copy.
        /// </summary>
        public static List<string> GetStimulusTypes() => stimulusTypes;
    }

    [PropertyChoiceTitle ("Dual Modality", "DualModality")]
    [IntFieldDisplay ("AuditoryUncuedTrialsPerLength", "Auditory Uncued Trials Per Length", 3, min: 0)]
    [IntFieldDisplay ("AuditoryCuedTrialsPerLength", "Auditory Cued Trials Per Length", 3, min: 0)]
    [IntFieldDisplay ("VisualUncuedTrialsPerLength", "Visual Uncued Trials Per Length", 3, min: 0)]
    [IntFieldDisplay ("VisualCuedTrialsPerLength", "Visual Cued Trials Per Length", 3, min: 0)]
    [IntFieldDisplay ("MinimumCorrectTrials", "Minimum Correct Trials", 4, min: 1)]
    public class AvdatDualModalityType : CommonPropertyGroup, IAvdatModalityType
    {
        [DisplayInputField ("AuditoryUncuedTrialsPerLength")]
        public int AuditoryUncuedTrialsPerLength { get; set; }

        [DisplayInputField ("AuditoryCuedTrialsPerLength")]
        public int AuditoryCuedTrialsPerLength { get; set; }

        [DisplayInputField ("VisualUncuedTrialsPerLength")]
        public int VisualUncuedTrialsPerLength { get; set; }

        [DisplayInputField ("VisualCuedTrialsPerLength")]
        public int VisualCuedTrialsPerLength { get; set; }

        [DisplayInputField ("MinimumCorrectTrials")]
        public int MinimumCorrectTrials { get; set; }

        /// <summary>
        /// Sums the four counts, so the defaults of 3 each give 12. Each count may be 0, so the
        /// total can be 0. MinimumCorrectTrials here defaults to 4, against 1 for the single
        /// modality.
        /// </summary>
        public int TotalTrialsPerLength => AuditoryUncuedTrialsPerLength + AuditoryCuedTrialsPerLength + VisualUncuedTrialsPerLength + VisualCuedTrialsPerLength;
    }
}
