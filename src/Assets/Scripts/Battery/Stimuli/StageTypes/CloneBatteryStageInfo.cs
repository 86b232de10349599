/*
 * Lets the user pick a stage from a stored battery, or from the battery being edited, and fetch a
 * copy of it. The dropdowns are fed by GetBatteriesList and GetBatteryStagesList, where a stage's
 * value is its index and -1 marks no usable choice. GetBatteryStageInfo turns the chosen name and
 * index into a stage copy or null, and CurrentValuesValid checks for non-null. The display and
 * runtime members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using LightJson;
using Serialization;

namespace Stimuli
{
	[PropertyChoiceTitle("Clone Battery Stage")]
	[PropertyChoiceInfo("Create a copy of the specified Battery Stage.")]
	[StringDropdownDisplay ("BatteryName", "Battery", null, false, "GetBatteriesList", true)]
	[EnumDropdownDisplay ("BatteryStageIndex", "Battery Stage", 0, "GetBatteryStagesList")]
	public class CloneBatteryStageInfo : BatteryStageInfo
	{
		/// <summary>
		/// A pseudo battery name that stands for the editor's current stage list. It is placed
		/// first in the battery dropdown.
		/// </summary>
		private const string CURRENT_BATTERY_LABEL = "<Current Battery>";

		[DisplayInputField ("BatteryName")]
		public string BatteryName { get; set; }

		[DisplayInputField ("BatteryStageIndex")]
		public int BatteryStageIndex { get; set; }

		public override string DisplayStageTypeText => throw new NotSupportedException ();
		public override string DisplayText => throw new NotSupportedException ();
		public override string DisplayName => throw new NotSupportedException ();

		public override bool IsTestable => false;

		public override bool IsVisualizable => false;

		public override bool UsesStandardEditor => false;

		public static List<string> GetBatteriesList()
		{
			return BatterySerialization.GetBatteryNames().Prepend(CURRENT_BATTERY_LABEL).ToList();
		}

		/// <summary>
		/// Builds index/DisplayText pairs, so stages A and B give (0, A) and (1, B). If the list
		/// can't be read, the single entry is (-1, "Invalid"); if it is empty, it is (-1, "None").
		/// In both cases the stored index becomes -1 and GetBatteryStageInfo returns null.
		/// </summary>
		public List<ValueNamePair> GetBatteryStagesList()
		{
			if (BatteryName == CURRENT_BATTERY_LABEL)
			{
				// The null-conditional calls turn both a missing delegate and a null result into
				// null.
				var currentStageList = BatteryCustomizationUI.GetCurrentStageList?.Invoke()?.ToList();
				if (currentStageList == null)
				{
					return new List<ValueNamePair> { new ValueNamePair(-1, "Invalid") };
				}
				if (!currentStageList.Any())
				{
					return new List<ValueNamePair> { new ValueNamePair(-1, "None") };
				}
				return currentStageList.Select((x, i) => new ValueNamePair(i, x.DisplayText)).ToList();
			}
			else
			{
				BatteryInfo battery = BatterySerialization.GetBattery(BatteryName);
				if (battery == null)
				{
					return new List<ValueNamePair> { new ValueNamePair(-1, "Invalid") };
				}
				var stagesList = battery.Stages.Select((x, i) => new ValueNamePair(i, x.DisplayText)).ToList();
				if (stagesList.Count == 0)
				{
					stagesList.Add(new ValueNamePair(-1, "None"));
				}
				return stagesList;
			}
		}

		/// <summary>
		/// Resolves the choice afresh on each call, reading the current editor list or the stored
		/// battery. A -1 index or an index past the end gives null.
		/// </summary>
		public BatteryStageInfo GetBatteryStageInfo()
		{
			if (BatteryStageIndex == -1)
			{
				return null;
			}

			if (BatteryName == CURRENT_BATTERY_LABEL)
			{
				var currentStageList = BatteryCustomizationUI.GetCurrentStageList?.Invoke()?.ToList();
				if (currentStageList == null)
				{
					return null;
				}
				if (BatteryStageIndex >= currentStageList.Count)
				{
					return null;
				}
				// Copied with CreateStageClone, so the editor's own stage object is not handed
				// out.
				return BatteryInfo.CreateStageClone(currentStageList[BatteryStageIndex]);
			}
			else
			{
				BatteryInfo battery = BatterySerialization.GetBattery(BatteryName);
				if (battery == null)
				{
					return null;
				}
				// GetOrphanedStageClone does its own range check.
				return battery.GetOrphanedStageClone(BatteryStageIndex);
			}
		}

		public override void UpdateStateVarRectifier (InputRectificationContainer rectifier)
		{
			throw new NotSupportedException ();
		}

		public override bool GetShouldRun (GlobalRuntimeContext globalContext)
		{
			throw new NotSupportedException ();
		}

		public override bool CurrentValuesValid()
		{
			return GetBatteryStageInfo() != null;
		}
	}
}
