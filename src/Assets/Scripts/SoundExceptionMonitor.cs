/*
 * Receives sounds handed over from any thread and watches them on Unity's main loop, turning their
 * queued build exceptions into a single error report. QueueSoundForMonitoring writes a static
 * pending slot under a lock. Update takes the pending sound from that slot, and a coroutine polls
 * it every quarter second until all of its sounds are ready.
 */
using System.Collections;
using RALNOFEN.Audio;
using RALNOFEN.Parameters.Exceptions;
using UnityEngine;

public class SoundExceptionMonitor : MonoBehaviour
{
    private static object _lock = new object();

    private static StimulusCollectionRenderer pendingBuildingSound = null;

    private StimulusCollectionRenderer buildingSound;

    private bool runningCheck;

    void Update()
    {
        // The null test outside the lock skips locking on most frames. The test is repeated inside
        // the lock because another thread may change the slot in between.
        if (pendingBuildingSound != null)
        {
            lock (_lock)
            {
                if (pendingBuildingSound == null)
                    return;

                if (buildingSound != null)
                {
                    // The previous sound is drained one last time before it is replaced, so its
                    // remaining exceptions still reach its report.
                    HandleSoundExceptions(buildingSound);
                    buildingSound = null;
                }

                buildingSound = pendingBuildingSound;
                pendingBuildingSound = null;
            }

            // A running coroutine reads buildingSound on every pass, so it picks up the new sound
            // and no second coroutine is started.
            if (!runningCheck)
                StartCoroutine(SoundCheck());
        }
    }

    public static void QueueSoundForMonitoring(StimulusCollectionRenderer sound)
    {
        lock (_lock)
        {
            // Only the latest queued sound is kept; a second call before the next Update
            // overwrites the first.
            pendingBuildingSound = sound;
        }
    }

    private IEnumerator SoundCheck()
    {
        runningCheck = true;

        while (true)
        {
            HandleSoundExceptions(buildingSound);

            if (buildingSound.AllSoundsReady)
                break;

            yield return new WaitForSeconds(0.25f);
        }

        runningCheck = false;
    }

    private void HandleSoundExceptions(StimulusCollectionRenderer sound)
    {
        while (sound.cachedExceptions.Count > 0)
        {
            var ex = sound.cachedExceptions.Dequeue();

            if (ex is ParameterizedCompositionException)
            {
                var paramEx = (ParameterizedCompositionException) ex;

                // Only the first error is recorded in errorReport; later exceptions are dequeued
                // but do not replace it.
                if (string.IsNullOrEmpty(sound.errorReport))
                    sound.errorReport = paramEx.Message + " (" + paramEx.source + ")";
            }
            else if (ex is StreamCompositionException)
            {
                if (string.IsNullOrEmpty(sound.errorReport))
                    sound.errorReport = ex.Message;
            }
            else
            {
                if (string.IsNullOrEmpty(sound.errorReport))
                    sound.errorReport = "An unknown error occurred.  Message: " + ex.Message;

                // Only exceptions of unrecognized types are sent to the log manager and the Unity
                // console.
                LogManager.LogException(ex.Message, ex.Source, ex.StackTrace,
                    string.Format("Failed to build sound of type {0}", sound.GetType()));

                Debug.LogError("Build exception: " + ex.Message);
            }
        }
    }
}
