/*
 * Tracks frame rate and holds a two-step quality choice for the game. Update, called once per
 * frame, folds each frame's FPS into three figures: a running mean, an exponentially weighted mean
 * and a mean over the last rollingWindow seconds. Save, Load and Reset keep the sample count, both
 * means and the quality in SavedGame under a key prefix the caller supplies. Load reapplies the
 * stored quality to terrain through the enum overload of SetQualityLevel.
 */
using UnityEngine;
using System.Collections.Generic;
using Eppy;


// A note on FPS tracking: higher FPS is actually a worse measurement, because there are more people on
// slow computers.  A weighted FPS better represents the FPS a particular person sees
public class QualityHelper {
	public enum Quality {Low = 0, High = 1};

    /// <summary>
    /// Each frame keeps 99% of the old weighted mean and adds 1% of the new reading, so a reading
    /// of 30 against a mean of 60 gives 59.7.
    /// </summary>
    private const float weightOfPreviousReadings = .99f;
    /// <summary>
    /// Seconds of Time.time history kept in rollingReadings.
    /// </summary>
    private const float rollingWindow = 60f;
    public bool debug = false;
    public bool debugCollectData = false;
    public bool debugPrintRunningData = false;

    public Quality quality = Quality.High;


    private int previousSecond = 0;
    public int numFpsSamples = 0;
    public float averageFps = 0;
    public float weightedAverageFps = 0;
    public float rollingAverageFps = 0;
    public float runningTime = 0;
    public float timeAtCurrentQualityLevel = 0;
    /// <summary>
    /// Tab-separated header; rows appended in Update hold only the current, average and weighted
    /// values, not the rolling one.
    /// </summary>
    public string data = "Current\tAverage\tWeighted\tRolling\n";

    /// <summary>
    /// Pairs of (Time.time, fps), appended in time order so the oldest are at the front; rollingSum
    /// is the sum of their fps values.
    /// </summary>
    List<Tuple<float, float>> rollingReadings = new List<Tuple<float, float>>();
    float rollingSum = 0;

    public void Update() {

        runningTime += Time.deltaTime;

        timeAtCurrentQualityLevel += Time.deltaTime;
        float currentFps = 1.0f / Time.deltaTime;

        // average.  this isn't really useful, because it overweights fps that can < 30
        numFpsSamples++;
        // Incremental mean: with 60 after 3 samples and a reading of 30, 60 + (30 - 60) / 4 =
        // 52.5.
        averageFps = averageFps + (currentFps - averageFps) / numFpsSamples;

        // weighted.  this is constantly updated.  for the first 10 frames, just use the average fps
        if (numFpsSamples < 10) weightedAverageFps = averageFps;
        else weightedAverageFps = weightedAverageFps * weightOfPreviousReadings + currentFps * (1 - weightOfPreviousReadings);
        
        // rolling fps - average over the last rollingWindow seconds
        rollingReadings.Add(Tuple.Create(Time.time, currentFps));
        rollingSum += currentFps;
        // Drops readings older than the window from the front, subtracting each from rollingSum so
        // the sum keeps matching the list.
        while (rollingReadings.Count > 0 && rollingReadings[0].Item1 < Time.time - rollingWindow) {
            rollingSum -= rollingReadings[0].Item2;
            rollingReadings.RemoveAt(0);
        }
        if (rollingReadings.Count == 0) rollingAverageFps = 0;
        else rollingAverageFps = rollingSum / rollingReadings.Count;

        // Logs at most once per whole second of TimeHelper.time.
        if (debugPrintRunningData && (int)TimeHelper.time > previousSecond) {
            previousSecond = (int)TimeHelper.time;
            Debug.Log("Current FPS: " + currentFps + 
                      ", average FPS: " + averageFps + 
                      ", weighted: " + weightedAverageFps + 
                      ", rolling: " + rollingAverageFps + " (" + numFpsSamples + " readings)");
        }

        
        if (debugCollectData) {
            data += (int)currentFps + "\t" + (int)averageFps + "\t" + (int)weightedAverageFps + "\n";
            if (Input.GetKeyDown(KeyCode.LeftAlt)) {
            	Debug.Log(data);
            }
        }
    }


    public void SetQualityLevel(string qualityLevelName) {
        // Looks up the index of the named level; only the first match is applied, and an unknown
        // name just logs.
        for (int i=0; i< QualitySettings.names.Length; i++) {
            if (QualitySettings.names[i] == qualityLevelName) {
                if (debug) Debug.Log("Setting quality level to " + qualityLevelName + " at index " + i);
                QualitySettings.SetQualityLevel(i, true); //<- second arg is whether or not to apply expensive changes
                return;
            }
        }
        Debug.Log("Couldn't find quality level '" + qualityLevelName + "' to laod!");
    }

    public void Save(string prefix) {
        SavedGame.Set(prefix + "numFpsSamples", numFpsSamples);
        SavedGame.Set(prefix + "averageFps", averageFps);
        SavedGame.Set(prefix + "weightedAverageFps", weightedAverageFps);
        // Rolling readings, running time and time at the quality level are not stored; only these
        // four keys are.
        SavedGame.Set(prefix + "quality", (int)quality);
    }
    public void Load(string prefix) {
        numFpsSamples = SavedGame.Get(prefix + "numFpsSamples", 0);
        averageFps = SavedGame.Get(prefix + "averageFps", 0f);
        weightedAverageFps = SavedGame.Get(prefix + "weightedAverageFps", 0f);
        // Falls back to the current in-memory quality when no value is saved.
        quality = (Quality)SavedGame.Get(prefix + "quality", (int)quality);
        // Applying through the enum overload also resets timeAtCurrentQualityLevel and updates
        // terrain.
        SetQualityLevel(quality);
    }
    /// <summary>
    /// Deletes the saved keys only; in-memory values stay until changed or reloaded.
    /// </summary>
    public void Reset(string prefix) {
        SavedGame.DeleteKey(prefix + "numFpsSamples");
        SavedGame.DeleteKey(prefix + "averageFps");
        SavedGame.DeleteKey(prefix + "weightedAverageFps");
        SavedGame.DeleteKey(prefix + "quality");
    }

    // switch to decrease quality
    public void DecreaseQuality() {
        int intQuality = (int)quality;
        // Low is 0, so at Low this does nothing; from High it steps to Low.
        if (intQuality > 0)
            SetQualityLevel((Quality)(intQuality - 1));
    }

	public void SetQualityLevel(Quality _quality) {
		quality = _quality;
		timeAtCurrentQualityLevel = 0;
		if (debug) Debug.Log ("Setting quality to " + quality);

        // QualitySettings APIs only apply to textures and shadows, not terrains or particles
        Terrain[] terrains = Object.FindObjectsOfType<Terrain>();
        // Quality and the timer are already set even when no terrain exists; only the first
        // terrain found is changed.
        if (terrains.Length <= 0) return;
        if (quality == Quality.High) {
            terrains[0].treeBillboardDistance = 41;
            terrains[0].detailObjectDistance = 130;
            terrains[0].treeDistance = 600;
        }
        else if (quality == Quality.Low) {
            terrains[0].treeBillboardDistance = 5;
            terrains[0].detailObjectDistance = 0;
            terrains[0].treeDistance = 50;
        }
    }
}
