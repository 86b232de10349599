// The common part of the assessment task engines: the clip player, stimulus errors, quitting and the clean-up on losing focus.
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using Stimuli.PreBuiltNoise;
using UnityEngine;

public abstract class AssessmentTaskEngine : ModePanel
{
	[Header("Engine References")]
	[SerializeField] protected RALNOFENClipPlayer clipPlayer;

	protected AssessmentInfo assessment;
	protected StimulusCollectionRenderer stim;
	protected GlobalRuntimeContext scriptContext;

	protected string assessmentName;
	protected double taskStartTime;
	protected bool showParams;

	// The engine's own copy of the assessment, its parameters initialized
	protected void CloneAssessment(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		this.scriptContext = scriptContext;

		assessment = assessmentInfo.Clone();
		assessment.InitializeParameters(scriptContext);
	}

	// A task configuration of the wrong type is reported and its stage skipped
	protected bool RejectTask(object task)
	{
		if (task != null) return false;

		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure",
			GetType().Name + " received inappropriate Stimulus type.  Report to developer.",
			_ => BatteryManager.AdvanceBatteryStage());
		return true;
	}

	protected void NameAssessment()
	{
		taskStartTime = Epoch.Time;
		assessmentName = assessment.Name;
		if (string.IsNullOrEmpty(assessmentName)) assessmentName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
		assessmentName = FilePath.SanitizeForFilename(assessmentName);
	}

	protected void FinishAssessment(JsonObject summary)
	{
		JsonArray outputs = assessment.PopulateOutputs(scriptContext);
		LogManager.LogAssessment(assessmentName, taskStartTime, outputs, scriptContext.Serialize(), summary);
		PlayerData.Save();
		ContinuousClipPlayer.Stop();
		BatteryManager.AdvanceBatteryStage();
	}

	protected bool StimulusFailed()
	{
		if (string.IsNullOrEmpty(stim.errorReport) && stim.cachedExceptions.Count == 0) return false;

		string report = stim.errorReport ?? stim.cachedExceptions.Peek().Message;
		stim.errorReport = null;
		stim.cachedExceptions.Clear();
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", report);
		ConfirmQuit();
		return true;
	}

	protected void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OKCancel, "Confirm Quit", "Are you sure you want to quit the current battery?",
			response =>
			{
				if (response == ModalDialog.Response.OK) ConfirmQuit();
			});
	}

	private void ConfirmQuit()
	{
		StopAllCoroutines();
		clipPlayer.Stop();
		ContinuousClipPlayer.Stop();
		BatteryManager.AbortBattery();
	}

	public override void FocusAcquired() { }

	public override void FocusLost()
	{
		StopAllCoroutines();
		clipPlayer.Clear();
		ContinuousClipPlayer.Clear();
		CloseTaskLog();
		assessment?.Cleanup();
		stim = null;
		assessment = null;
		ReleaseTask();
	}

	// An engine with a task log of its own closes it before the assessment is cleaned up
	protected virtual void CloseTaskLog() { }

	// Clears the engine's own task, algorithm and renderers
	protected abstract void ReleaseTask();
}
