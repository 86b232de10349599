/*
 * Animates three racer images between the start and end positions given by AssignVectors.
 * UpdateRaceProgress moves all three over about one second. EnableSolve moves only the Tiger and
 * Baron objects over about 25 seconds and then sets otherRacersFinished. Both modes share
 * racerSpeed as the interpolation fraction, and each call clears the other mode's flag but not
 * racerSpeed, so switching in the middle of an animation continues from the current fraction.
 */
using UnityEngine;
using UnityEngine.UI;

public class RacerMovement : MonoBehaviour
{
    [Header("Racer Objects")]
    [SerializeField]
    GameObject charlieRacerObject;
    [SerializeField]
    GameObject tigerRacerObject;
    [SerializeField]
    GameObject baronRacerObject;

    private float racerSpeed = 0f;

    Vector3 progressVectorCharlieNew = Vector3.zero;
    Vector3 progressVectorTigerNew = Vector3.zero;
    Vector3 progressVectorBaronNew = Vector3.zero;

    Vector3 progressVectorCharliePrev = Vector3.zero;
    Vector3 progressVectorTigerPrev = Vector3.zero;
    Vector3 progressVectorBaronPrev = Vector3.zero;

    private bool updateProgress = false;
    private bool boostEnabled = false;
    public bool otherRacersFinished = false;

    private void Awake()
    {
        // Replaces any references set in the Inspector with scene objects found by name; an object
        // that is not found leaves null.
        charlieRacerObject = GameObject.Find("Charlie");
        tigerRacerObject = GameObject.Find("Tiger");
        baronRacerObject = GameObject.Find("Baron");
    }

    void Update()
    {
        if (updateProgress)
        {
            // racerSpeed is the lerp fraction and grows by 1 per second. Lerp clamps it, so the
            // frame that passes 1 puts each racer exactly on its new position before the reset.
            racerSpeed += Time.deltaTime;
            charlieRacerObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(progressVectorCharliePrev, progressVectorCharlieNew, racerSpeed);
            tigerRacerObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(progressVectorTigerPrev, progressVectorTigerNew, racerSpeed);
            baronRacerObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(progressVectorBaronPrev, progressVectorBaronNew, racerSpeed);
            if (racerSpeed > 1f)
            {
                racerSpeed = 0f;
                updateProgress = false;
                Debug.Log("Updated racers");
            }
        }

        if(boostEnabled)
        {
            // Growing by 1/25 per second, the boost takes about 25 seconds, roughly 1500 frames at
            // 60 fps.
            racerSpeed += Time.deltaTime / 25f;
            tigerRacerObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(progressVectorTigerPrev, progressVectorTigerNew, racerSpeed);
            baronRacerObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(progressVectorBaronPrev, progressVectorBaronNew, racerSpeed);
            if (racerSpeed > 1f)
            {
                racerSpeed = 0f;
                boostEnabled = false;
                otherRacersFinished = true;
                Debug.Log("Other racers finished");
            }
        }
    }

    public void AssignVectors(Vector3 cVecPrev, Vector3 tVecPrev, Vector3 bVecPrev, Vector3 cVecNew, Vector3 tVecNew, Vector3 bVecNew)
    {
        // Only stores the positions; movement begins with UpdateRaceProgress or EnableSolve.
        progressVectorCharliePrev = cVecPrev;
        progressVectorTigerPrev = tVecPrev;
        progressVectorBaronPrev = bVecPrev;

        progressVectorCharlieNew = cVecNew;
        progressVectorTigerNew = tVecNew;
        progressVectorBaronNew = bVecNew;
    }

    public void UpdateRaceProgress()
    {
        updateProgress = true;
        boostEnabled = false;
        otherRacersFinished = false;
    }

    public void EnableSolve()
    {
        updateProgress = false;
        boostEnabled = true;
        otherRacersFinished = false;
    }
}
