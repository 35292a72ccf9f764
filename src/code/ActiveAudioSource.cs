/*
 * Wraps a Unity AudioSource so its volume can ramp up from zero after Play, fade down and back up
 * over a quarter second around Pause, and pass through a per-frame callback. Play sets the
 * starting volume; Update must then run each frame to apply these ramps. Both store the
 * pre-multiplier volume in unscaledVolume and then scale the live volume by the global multiplier,
 * so the multiplier is applied once per frame rather than compounding.
 */
using UnityEngine;

public class ActiveAudioSource {
  public bool debug;

  public AudioSource audioSource;
  public GameObject gameObject;
  public float startTime;
  public float buildTime;
  public float defaultVolume;
  public AudioManager.UpdateDelegate UpdateCallback;

  /// <summary>
  /// Volume before the global multiplier; Update restores it first so scaling never stacks across
  /// frames.
  /// </summary>
  private float unscaledVolume;
  private float globalVolumeMultiplier;
  private bool building;

  private bool paused = false;
  private float pauseTime;
  private float pauseStartVolume;

  /// <summary>
  /// Negative means unset; any value of zero or more makes Play use it instead of both the default
  /// volume and the build ramp.
  /// </summary>
  public float customStartingVolume = -1f;

  /// <summary>
  /// The source's current volume becomes the target volume for the build ramp.
  /// </summary>
  public ActiveAudioSource(AudioSource _audioSource, AudioManager.UpdateDelegate _UpdateCallback, float _buildTime, float _globalVolumeMultiplier) {
    audioSource = _audioSource;
    gameObject = audioSource.gameObject;
    UpdateCallback = _UpdateCallback;
    buildTime = _buildTime;
    globalVolumeMultiplier = _globalVolumeMultiplier;
    defaultVolume = audioSource.volume;
    DebugLog("Default volume: " + defaultVolume);
  }

  public void SetCustomStartingVolume(float _customStartingVolume) {
    customStartingVolume = _customStartingVolume;
    DebugLog("Setting custom starting volume: " + customStartingVolume);
  }

  public void Play() {
    startTime = TimeHelper.time;
    // Precedence is custom volume, then full default volume, then the ramp from zero; the ramp
    // only runs when no custom volume is set and buildTime is positive.
    if (customStartingVolume >= 0) {
      audioSource.volume = customStartingVolume;
      DebugLog("Given custom starting volume of " + customStartingVolume + ", initializing volume to " + audioSource.volume);
    } else if (buildTime <= 0) {
      audioSource.volume = defaultVolume;
      DebugLog("Given no build time, initializing volume to " + audioSource.volume);
    } else {
      audioSource.volume = 0;
      building = true;
      DebugLog("Given a build time of " + buildTime + ", initializing volume to " + audioSource.volume);
    }

    unscaledVolume = audioSource.volume;
    audioSource.volume *= globalVolumeMultiplier;

    DebugLog("Unscaled volume = " + unscaledVolume + ", scaled volume = " + audioSource.volume);

    audioSource.Play();
  }

  /// <summary>
  /// Pausing records the current scaled volume; unpausing restarts the timer so Update fades back
  /// up to that same volume.
  /// </summary>
  public void Pause(bool pause) {
    paused = pause;
    pauseTime = Time.time;
    if (paused) {
      pauseStartVolume = audioSource.volume;
    }

    DebugLog("Setting paused to " + paused + " with a start volume of " + pauseStartVolume);
  }

  public void Stop() {
    audioSource.Stop();
  }

  public void Update() {
    if (paused) {
      float elapsedTime = Time.time - pauseTime;
      // Silences without stopping playback; with pauseStartVolume 0.4, 0.1 s after pausing gives
      // 0.4 * 0.6 = 0.24, and from 0.25 s it stays 0.
      audioSource.volume = pauseStartVolume * Mathf.Clamp01(1f - (elapsedTime / 0.25f));
      DebugLog("Pausing. Elapsed time is " + elapsedTime + ", fraction is " + Mathf.Clamp01(1f - (elapsedTime / buildTime)) + ", starting volume is " + pauseStartVolume + ", final volume is " + audioSource.volume);
    } else if (pauseTime != 0 && Time.time < pauseTime + 0.25f) {
      float elapsedTime = Time.time - pauseTime;
      audioSource.volume = pauseStartVolume * Mathf.Clamp01(elapsedTime / 0.25f);
      DebugLog("Unpausing. Elapsed time is " + elapsedTime + ", fraction is " + Mathf.Clamp01(1f - (elapsedTime / buildTime)) + ", starting volume is " + pauseStartVolume + ", final volume is " + audioSource.volume);
    } else {
      audioSource.volume = unscaledVolume;
      if (building) {
        float elapsedTime = TimeHelper.time - startTime;
        // With buildTime 2, defaultVolume 0.8 and 1 s elapsed this gives 0.4, later multiplied by
        // the global multiplier.
        audioSource.volume = Mathf.Clamp01(elapsedTime / buildTime) * defaultVolume;
        DebugLog("Build time is " + buildTime + ", elapsed time is " + elapsedTime + ", fraction is " + Mathf.Clamp01(elapsedTime / buildTime) + ", default volume is " + defaultVolume + ", final volume is " + audioSource.volume);
        if (elapsedTime > buildTime) {
          building = false;
        }
      }

      if (UpdateCallback != null) {
        DebugLog("Calling UpdateCallback");
        // The callback sees and may change the unscaled volume, and its result is what gets stored
        // and scaled.
        UpdateCallback(audioSource);
      }
      unscaledVolume = audioSource.volume;
      audioSource.volume *= globalVolumeMultiplier;
    }

    DebugLog("Unscaled volume " + unscaledVolume + " and volume " + audioSource.volume);
  }

  private void DebugLog(string msg) {
    if (debug) {
      // Needs a clip assigned whenever debug is on.
      Debug.Log(audioSource.clip.name + ": " + msg);
    }
  }
}
