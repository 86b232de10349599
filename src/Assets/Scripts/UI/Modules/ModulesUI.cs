/*
 * Runs a panel of download buttons for stimulus modules and battery definitions, keeping each
 * button's label and enabled state in line with what is already present or in progress. Each
 * module button awaits a library download and lists itself in activeDownloads meanwhile, so
 * UpdateButtonStates leaves it alone. Standard batteries go through callbacks: the first
 * FocusAcquired requests a version manifest, AcquiredBatteryManifest sets batteryDownloadState,
 * DownloadStandardBatteries starts battery and assessment downloads, and UpdateButtonStates calls
 * CompleteBatteryDownloads once both finish. Study batteries are requested by name in a modal,
 * then DownloadBatteries fetches the named battery and its missing sub-batteries round by round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Utility;
using RALNOFEN.Web;
using RALNOFEN.Web.Utility;
using LightJson;
using LightJson.Serialization;
using Serialization;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ModulesUI : SubFrame
{

	// -- Variables & Objects -- 
	[Header("Standard Batteries Button")]
	[SerializeField]
	private Button standardBatteriesButton;

	[Header("Study Batteries Button")]
	[SerializeField]
	private Button studyBatteriesButton;

	[Header("CRM Buttons")]
	[SerializeField]
	private UnityEngine.UI.Button englishTalkerButton;
	[SerializeField]
	private UnityEngine.UI.Button spanishTalkerButton;

	[Header("TEN Button")]
	[SerializeField]
	private UnityEngine.UI.Button tenButton;

	[Header("DSI Button")]
	[SerializeField]
	private UnityEngine.UI.Button dsiButton;

	[Header("Digits Button")]
	[SerializeField]
	private UnityEngine.UI.Button digitsButton;

    [Header("ACT Button")]
    [SerializeField]
    private UnityEngine.UI.Button actButton;

	[Header("AVDAT Button")]
	[SerializeField]
	private UnityEngine.UI.Button avdatButton;

	/// <summary>
	/// Buttons whose download is in flight. Each Download method adds its button before its first
	/// await and removes it in finally, so UpdateButtonStates, which skips listed buttons, cannot
	/// re-enable one or overwrite its "Downloading..." label mid-download.
	/// </summary>
	private readonly HashSet<UnityEngine.UI.Button> activeDownloads = new HashSet<UnityEngine.UI.Button>();

	// Standard Batteries
	private enum BatteryDownloadState
	{
		Unchecked,
		Checking,
		Available,
		Downloading,
		UpToDate,
		MAX // Placeholder for Error State
	}
	/// <summary>
	/// Moves from Unchecked to Available, UpToDate or MAX when the manifest arrives, from Available
	/// to Downloading on click, and from Downloading to UpToDate in CompleteBatteryDownloads.
	/// </summary>
	private BatteryDownloadState batteryDownloadState = BatteryDownloadState.Unchecked;
	/// <summary>
	/// The manifest JSON is read as an object with an integer Version and arrays Batteries and
	/// Assessments of string file names without the .json extension.
	/// </summary>
	private const string MANIFEST_ADDRESS = "https://gamefiles.example/PART/Standards/manifest.json";
	/// <summary>
	/// Kept only while an update is Available or Downloading; cleared when already up to date, on a
	/// parse error and after completion. DownloadStandardBatteries treats null as an error.
	/// </summary>
	private JsonObject onlineManifest = null;
	/// <summary>
	/// This error text and erroredAttempts belong to the study battery rounds and are reset at the
	/// start of each DownloadBatteries call.
	/// </summary>
	private string lastErrorMessage = "";
	/// <summary>
	/// Completion flags for the two halves of a standard update; UpdateButtonStates finishes the
	/// update only when both are true.
	/// </summary>
	private bool downloadedBatteries = false;
	private bool downloadedAssessments = false;
	private int erroredAttempts = 0;


	// -- Init & Update Methods -- 
	private void Awake()
	{
		// Download Included Buttons
		this.englishTalkerButton.onClick.AddListener(async () => await DownloadCRMTalkersAsync(this.englishTalkerButton, TalkerLanguage.English));
		// These async lambdas run as void event handlers, so nothing awaits their tasks; each
		// method they call catches its own exceptions and reports them in a modal.
		this.spanishTalkerButton.onClick.AddListener(async () => await DownloadCRMTalkersAsync(this.spanishTalkerButton, TalkerLanguage.Spanish));
		this.tenButton.onClick.AddListener(async () => await DownloadTENTrack());
		this.dsiButton.onClick.AddListener(async () => await DownloadDSITracks());
		this.digitsButton.onClick.AddListener(async () => await DownloadDigitsTracks());
        this.actButton.onClick.AddListener(async () => await DownloadACTTracks());
		this.avdatButton.onClick.AddListener(async () => await DownloadAVDATTracks());
        this.standardBatteriesButton.onClick.AddListener(DownloadStandardBatteries);
		this.studyBatteriesButton.onClick.AddListener(DownloadStudyBatteries);
    }

	public override void FocusAcquired()
	{
		// Only a focus while still Unchecked requests the manifest; the state is not changed here,
		// so the button shows "Checking..." until AcquiredBatteryManifest responds and refreshes
		// it.
		if (this.batteryDownloadState == BatteryDownloadState.Unchecked)
			CheckBatteryDownloads();

        this.UpdateButtonStates();
	}

	public override void FocusLost()
	{
		
	}

    /// <summary>
    /// Sets each module button to "Redownload" when its content is already available and "Download"
    /// otherwise, then derives the standard battery button from batteryDownloadState. Callbacks
    /// call it after each state change, which is also how a finished standard update is detected.
    /// </summary>
    private void UpdateButtonStates()
    {
        if (!this.activeDownloads.Contains(this.englishTalkerButton))
        {
            this.englishTalkerButton.interactable = true;
            bool hasAll = true;
            // The set counts as present only if all eight talkers, cast from 0 to 7, are
            // available; with seven of eight the label stays "Download".
            for (int i = 0; i < 8; i++)
            {
                if (!SpatialReleaseLibrary.GetCRMTalkerAvailable((Talker)i, TalkerLanguage.English))
                {
                    hasAll = false;
                    break;
                }
            }
            if (hasAll)
                this.englishTalkerButton.GetComponentInChildren<Text>().text = "Redownload";
            else
                this.englishTalkerButton.GetComponentInChildren<Text>().text = "Download";
        }
        if (!this.activeDownloads.Contains(this.spanishTalkerButton))
        {
            this.spanishTalkerButton.interactable = true;
            bool hasAll = true;
            for (int i = 0; i < 8; i++)
            {
                if (!SpatialReleaseLibrary.GetCRMTalkerAvailable((Talker)i, TalkerLanguage.Spanish))
                {
                    hasAll = false;
                    break;
                }
            }
            if (hasAll)
                this.spanishTalkerButton.GetComponentInChildren<Text>().text = "Redownload";
            else
                this.spanishTalkerButton.GetComponentInChildren<Text>().text = "Download";
        }
        if (!this.activeDownloads.Contains(this.tenButton))
        {
            this.tenButton.interactable = true;
            if (PreBuiltNoiseLibrary.GetTENAvailable())
                this.tenButton.GetComponentInChildren<Text>().text = "Redownload";
            else
                this.tenButton.GetComponentInChildren<Text>().text = "Download";
        }
        if (!this.activeDownloads.Contains(this.dsiButton))
        {
            this.dsiButton.interactable = true;
            if (DichoticSentencesLibrary.GetDichoticSentencesAvailable())
                this.dsiButton.GetComponentInChildren<Text>().text = "Redownload";
            else
                this.dsiButton.GetComponentInChildren<Text>().text = "Download";
        }
        if (!this.activeDownloads.Contains(this.digitsButton))
        {
            this.digitsButton.interactable = true;
            if (Stimuli.DigitSequence.DigitSequenceLibrary.GetDigitsAvailable())
                this.digitsButton.GetComponentInChildren<Text>().text = "Redownload";
            else
                this.digitsButton.GetComponentInChildren<Text>().text = "Download";
        }
        if (!this.activeDownloads.Contains(this.actButton))
        {
            this.actButton.interactable = true;
            if (ACT.ACTLibrary.IsAvailable)
                this.actButton.GetComponentInChildren<Text>().text = "Redownload";
            else
                this.actButton.GetComponentInChildren<Text>().text = "Download";
        }
        if (!this.activeDownloads.Contains(this.avdatButton))
        {
            this.avdatButton.interactable = true;
            if (AVDAT.AVDATLibrary.IsAvailable)
                this.avdatButton.GetComponentInChildren<Text>().text = "Redownload";
            else
                this.avdatButton.GetComponentInChildren<Text>().text = "Download";
        }
        // The standard battery button is clickable only in Available, when an update is waiting.
        switch (this.batteryDownloadState)
        {
            case BatteryDownloadState.Unchecked:
            case BatteryDownloadState.Checking:
                this.standardBatteriesButton.interactable = false;
                this.standardBatteriesButton.GetComponentInChildren<Text>().text = "Checking...";
                break;

            case BatteryDownloadState.Available:
                this.standardBatteriesButton.interactable = true;
                this.standardBatteriesButton.GetComponentInChildren<Text>().text = "Update";
                break;

            case BatteryDownloadState.Downloading:
                // Both download callbacks set their flag and then call this method, so the later
                // finisher completes the update. If batteries finish first the flags are true and
                // false and the label stays "Updating..."; when assessments finish both are true
                // and CompleteBatteryDownloads runs.
                if (this.downloadedBatteries && this.downloadedAssessments)
                {
                    this.CompleteBatteryDownloads();
                }
                else
                {
                    this.standardBatteriesButton.interactable = false;
                    this.standardBatteriesButton.GetComponentInChildren<Text>().text = "Updating...";
                }
                break;

            case BatteryDownloadState.UpToDate:
                this.standardBatteriesButton.interactable = false;
                this.standardBatteriesButton.GetComponentInChildren<Text>().text = "Updated";
                break;

            // MAX serves as the error state, set when the manifest request or parse fails or no
            // manifest is held at click time.
            case BatteryDownloadState.MAX:
                this.standardBatteriesButton.interactable = false;
                this.standardBatteriesButton.GetComponentInChildren<Text>().text = "Download Error";
                break;

            default:
                Debug.LogError($"Unexpected batteryDownloadState: {batteryDownloadState}");
                this.standardBatteriesButton.interactable = false;
                this.standardBatteriesButton.GetComponentInChildren<Text>().text = "Updated";
                break;
        }
    }

    /// <summary>
    /// Downloads the eight talkers one after another for the chosen language. If talker 5 throws,
    /// talkers 0 to 4 stay downloaded, the loop stops, and the label returns to "Download",
    /// matching what UpdateButtonStates shows for an incomplete set.
    /// </summary>
    private async Task DownloadCRMTalkersAsync(UnityEngine.UI.Button talkerButton, TalkerLanguage language)
	{
		UnityEngine.UI.Text talkerButtonText = talkerButton.GetComponentInChildren<Text>();

        this.activeDownloads.Add(talkerButton);
        talkerButton.interactable = false;
		talkerButtonText.text = "Downloading...";
        try
        {
            for (int i = 0; i < 8; i++)
                await SpatialReleaseLibrary.DownloadCRMTalker((Talker)i, language);
			talkerButtonText.text = "Redownload";
        }
        catch (Exception x)
        {
            // The message embeds the full exception text from Exception.ToString, stack trace
            // included.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Download Error", $"There was an error downloading module.\n{x}");
            Debug.LogException(x);
            talkerButtonText.text = "Download";
        }
        finally
        {
			// Runs on success and failure alike, so the button becomes clickable again and returns
			// to UpdateButtonStates' control.
			talkerButton.interactable = true;
			this.activeDownloads.Remove(talkerButton);
		}
	}

	/// <summary>
	/// Same pattern as the talker download with a single awaited call: "Redownload" on success,
	/// "Download" plus an error modal on failure, and re-enabled either way.
	/// </summary>
	private async Task DownloadTENTrack()
	{
        this.activeDownloads.Add(this.tenButton);
        Text buttonText = this.tenButton.GetComponentInChildren<Text>();
        this.tenButton.interactable = false;
		buttonText.text = "Downloading...";
        try
        {
            await PreBuiltNoiseLibrary.DownloadTEN();

			buttonText.text = "Redownload";
        }
        catch (Exception x)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Download Error", $"There was an error downloading module.\n{x}");
            Debug.LogException(x);
            buttonText.text = "Download";
        }
        finally
        {
			this.tenButton.interactable = true;
			this.activeDownloads.Remove(this.tenButton);
		}
	}

	/// <summary>
	/// This and the three methods after it repeat DownloadTENTrack, differing only in the button
	/// they lock and the library they call.
	/// </summary>
	private async Task DownloadDSITracks()
	{
        this.activeDownloads.Add(this.dsiButton);
        Text buttonText = this.dsiButton.GetComponentInChildren<Text>();
        this.dsiButton.interactable = false;
		buttonText.text = "Downloading...";
        try
        {
            await DichoticSentencesLibrary.DownloadDichoticSentences();

            buttonText.text = "Redownload";
        }
        catch (Exception x)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Download Error", $"There was an error downloading module.\n{x}");
            Debug.LogException(x);
            buttonText.text = "Download";
        }
        finally
        {
			this.dsiButton.interactable = true;
			this.activeDownloads.Remove(this.dsiButton);
        }
	}

	private async Task DownloadDigitsTracks()
	{
        this.activeDownloads.Add(this.digitsButton);
        Text buttonText = this.digitsButton.GetComponentInChildren<Text>();
        this.digitsButton.interactable = false;
		buttonText.text = "Downloading...";
        try
        {
            await Stimuli.DigitSequence.DigitSequenceLibrary.DownloadDigits();
            buttonText.text = "Redownload";
        }
        catch (Exception x)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Download Error", $"There was an error downloading module.\n{x}");
            Debug.LogException(x);
            buttonText.text = "Download";
        }
        finally
        {
			this.digitsButton.interactable = true;
			this.activeDownloads.Remove(this.digitsButton);
        }
	}

    private async Task DownloadACTTracks()
    {
        this.activeDownloads.Add(this.actButton);
        Text buttonText = this.actButton.GetComponentInChildren<Text>();
        this.actButton.interactable = false;
        buttonText.text = "Downloading...";
        try
        {
            await ACT.ACTLibrary.Download();
            buttonText.text = "Redownload";
        }
        catch (Exception x)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Download Error", $"There was an error downloading module.\n{x}");
            Debug.LogException(x);
            buttonText.text = "Download";
        }
        finally
        {
            this.actButton.interactable = true;
            this.activeDownloads.Remove(this.actButton);
        }
    }

	private async Task DownloadAVDATTracks()
	{
        this.activeDownloads.Add(this.avdatButton);
        Text buttonText = this.avdatButton.GetComponentInChildren<Text>();
        this.avdatButton.interactable = false;
		buttonText.text = "Downloading...";
        try
        {
            await AVDAT.AVDATLibrary.Download();
            buttonText.text = "Redownload";
        }
        catch (Exception x)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Download Error", $"There was an error downloading module.\n{x}");
            Debug.LogException(x);
            buttonText.text = "Download";
        }
        finally
        {
			this.avdatButton.interactable = true;
			this.activeDownloads.Remove(this.avdatButton);
        }
    }

    /// <summary>
    /// Fires the manifest request and returns at once; the result arrives later through
    /// AcquiredBatteryManifest.
    /// </summary>
    private void CheckBatteryDownloads()
    {
        Rest.GetRequest(MANIFEST_ADDRESS, AWSServer.Header(), this.AcquiredBatteryManifest);
    }

    private void AcquiredBatteryManifest(UnityWebRequest uwr, bool success)
    {
        if (!success)
        {
            Debug.LogError($"Battery Download Error: {uwr.error}");
            batteryDownloadState = BatteryDownloadState.MAX;
            UpdateButtonStates();
            return;
        }
        try
        {
            onlineManifest = (JsonObject)JsonReader.Parse(uwr.downloadHandler.text);
            // An update is offered only when the online version is strictly newer: with a stored
            // version of 3, a manifest Version of 4 gives Available, while 3 or 2 gives UpToDate
            // and the manifest is dropped.
            if (SystemSettings.StandardDataVersion < onlineManifest["Version"].AsInteger)
            {
                batteryDownloadState = BatteryDownloadState.Available;
            }
            else
            {
                batteryDownloadState = BatteryDownloadState.UpToDate;

                onlineManifest = null;
            }
        }
        catch (Exception x)
        {
            // A body that is not a JSON object fails the cast above, and that or any other
            // exception while parsing or reading the version lands here.
            Debug.LogError($"Manifest Parse Error: {x.Message}");
            batteryDownloadState = BatteryDownloadState.MAX;
            onlineManifest = null;
        }
        UpdateButtonStates();
    }

    private void DownloadStandardBatteries()
    {
        if (onlineManifest == null)
        {
            Debug.LogError($"Manifest Download Error: Null");
            batteryDownloadState = BatteryDownloadState.MAX;
            UpdateButtonStates();
            return;
        }

        this.standardBatteriesButton.interactable = false;
        batteryDownloadState = BatteryDownloadState.Downloading;

        // Manifest entries are base names, so an entry "Alpha" becomes "Alpha.json".
        var batteryFilenames = onlineManifest["Batteries"].AsJsonArray.Select((x) => x.AsString + ".json").ToArray();
        var assessmentFilenames = onlineManifest["Assessments"].AsJsonArray.Select((x) => x.AsString + ".json").ToArray();
        // Both flags start true so an empty list counts as already finished; each non-empty list
        // clears its flag until its own success callback sets it again.
        downloadedAssessments = true;
        downloadedBatteries = true;
        //Batteries
        if (batteryFilenames.Length > 0)
        {
            downloadedBatteries = false;
            // The battery and assessment downloads run concurrently; each success callback sets
            // its flag and calls UpdateButtonStates, which completes the update once both are set.
            // Error callbacks show a modal and refresh the buttons without touching the flags.
            BatterySerialization.DownloadBatteries
			(
                batteryFilenames,
                () =>
                {
                    downloadedBatteries = true;
                    UpdateButtonStates();
                },
                (code, message) =>
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, $"Download Error {code}", $"There was an error downloading batteries.\n{message}");
                    UpdateButtonStates();
                }
            );
        }
        //Assessments
        if (assessmentFilenames.Length > 0)
        {
            downloadedAssessments = false;
            AssessmentSerialization.DownloadAssessments
			(
                onlineManifest["Assessments"].AsJsonArray.Select((x) => x.AsString + ".json"),
                () =>
                {
                    downloadedAssessments = true;
                    UpdateButtonStates();
                },
                (code, message) =>
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, $"Download Error {code}", $"There was an error downloading Assessments.\n{message}");
                    UpdateButtonStates();
                }
            );
        }
    }

    private void DownloadStudyBatteries()
    {
        // Asks for a battery name with a Force Refresh toggle; the answer comes back through
        // DownloadStudyBatterySubmission.
        ModalDialog.ShowInputToggleModal("Download Battery", "Enter the name of the Battery to download", "Force Refresh", this.DownloadStudyBatterySubmission, UnityEngine.UI.InputField.ContentType.Standard, false);
	}

    private void DownloadStudyBatterySubmission(ModalDialog.Response response, string batteryName, bool forceRefresh)
	{
        // A NO response cancels silently, and a blank or whitespace name is rejected with its own
        // modal before any download starts.
        if (response == ModalDialog.Response.NO)
            return;
        if (string.IsNullOrWhiteSpace(batteryName))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Bad Battery Name", "Cannot download battery without a name.");
            return;
        }

        this.DownloadBatteries(batteryName, forceRefresh);
	}
    
    /// <summary>
    /// Fetches a battery and every sub-battery it reaches, in rounds. Each round walks
    /// breadth-first from every name seen so far through batteries already held, collecting names
    /// not held; if none are missing it returns, otherwise it downloads them, waits, deserializes
    /// everything and walks again so the new batteries' sub-batteries are found. Being async void,
    /// its exceptions are not returned to DownloadStudyBatterySubmission.
    /// </summary>
    private async void DownloadBatteries(string batteryName, bool forceRefresh)
    {
        this.lastErrorMessage = "";
        this.erroredAttempts = 0;
        // With forceRefresh, the root and each sub-battery the first time it is found are deleted
        // before being walked, so they show up as missing and are downloaded again; none is
        // deleted twice because batteries keeps every name across rounds.
        if (forceRefresh && BatterySerialization.HasBattery(batteryName))
            BatterySerialization.DeleteBattery(batteryName);

        HashSet<string> batteries = new HashSet<string>() { batteryName };

        Queue<string> traversalQueue;
        HashSet<string> unparsedBatteries;
        string batteryToCheck;
        do
        {
            traversalQueue = new Queue<string>(batteries);

            unparsedBatteries = new HashSet<string>();

            while (traversalQueue.Count > 0)
            {
                batteryToCheck = traversalQueue.Dequeue();

                if (BatterySerialization.HasBattery(batteryToCheck))
                {
                    foreach (string subBatteryName in BatterySerialization.GetSubBatteries(batteryToCheck))
                    {
                        // Add returns false for a name already seen, so a sub-battery shared by
                        // two parents, or one that loops back to an ancestor, is queued once.
                        if (batteries.Add(subBatteryName))
                        {
                            if (forceRefresh && BatterySerialization.HasBattery(subBatteryName))
                                BatterySerialization.DeleteBattery(subBatteryName);
                            traversalQueue.Enqueue(subBatteryName);
                        }
                    }
                }
                else
                {
                    unparsedBatteries.Add(batteryToCheck);
                }
            }

            // Example: A is held and lists B and C; B is held and lists D; C and D are missing.
            // The walk visits A, B, C, D, collects C and D and downloads both; the next round
            // finds them held and returns unless they list further missing batteries.
            if (unparsedBatteries.Count == 0)
                return;

            // Local flag, distinct from the activeDownloads field; only the success callback
            // clears it.
            bool activeDownloads = true;

            // Download Unparsable Batteries
            BatterySerialization.DownloadBatteries
			(
                unparsedBatteries.Select(BatterySerialization.GetSanitizedBatteryFilename), 
                () => 
                { 
                    activeDownloads = false; 
                }, 
                (code, error) =>
                {
                    // Errors are counted across all rounds of this call; only the latest message
                    // is kept for the final exception.
                    this.lastErrorMessage = error;
                    erroredAttempts++;
                }
            );

            var cumulativeWait = 0;
            // Polls every 200 ms for at most 60000 ms, that is 300 checks, yielding between checks
            // instead of blocking.
            while (activeDownloads && (cumulativeWait < 60000))
            {
                await Task.Delay(200);
                cumulativeWait += 200;
            }

            BatterySerialization.DeserializeAll();

            if (activeDownloads)
                throw new Exception($"Battery Downloads failed to finish within a minute");

        } while(erroredAttempts <= 5);

        // Reached once a round ends with erroredAttempts above 5, e.g. after the sixth error
        // callback across rounds; a round that finds nothing missing returns before this.
        throw new Exception($"Downloads failed to finish without errors over {erroredAttempts} attempts. Last Error:\n{this.lastErrorMessage}");
    }

	/// <summary>
	/// Finishes a standard update: stores the manifest version so the next check compares against
	/// it, saves settings, and marks the state UpToDate.
	/// </summary>
	private void CompleteBatteryDownloads()
    {
        SystemSettings.StandardDataVersion = onlineManifest["Version"].AsInteger;
        SystemSettings.Serialize();
        onlineManifest = null;
        // The state must leave Downloading before UpdateButtonStates runs; otherwise its
        // Downloading case would see both flags still true and call this method again with
        // onlineManifest already null.
        batteryDownloadState = ModulesUI.BatteryDownloadState.UpToDate;
        UpdateButtonStates();
        // Each reload has its own try, so a failure loading assessments does not stop batteries
        // from loading; failures are only logged and the button still shows "Updated".
        try
        {
            AssessmentSerialization.DeserializeAll();
        }
        catch (Exception x)
        {
            LogManager.LogException(x.Message, x.Source, x.StackTrace, "AssessmentSerialization.DeserializeAll() Failed");
        }
        try
        {
            BatterySerialization.DeserializeAll();
        }
        catch (Exception x)
        {
            LogManager.LogException(x.Message, x.Source, x.StackTrace, "BatterySerialization.DeserializeAll() Failed");
        }
    }
}
