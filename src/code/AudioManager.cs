/*
 * Plays the game's music and sound effects and keeps the player's audio settings in SavedGame.
 * Awake reads the settings and adds one AudioSource per soundtrack clip and per sfx clip to this
 * object, and DoOnGUI lets the player change the settings and saves them. A sound effect is first
 * matched to an AudioSource on some object, reset to its cached original volume, then wrapped in
 * an ActiveAudioSource that DoUpdate ticks and drops once it stops. DoUpdate also runs the music
 * state that PlaySoundtrack sets: a start delay, a volume ramp and a looping walk through the
 * tracks. DoUpdate and DoOnGUI are not Unity message methods, so the owner must call them every
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class AudioManager : MonoBehaviour {
  /// <summary>
  /// Assigned in Awake, so it is unset until this component has awakened; ButtonHelper reaches the
  /// manager through it.
  /// </summary>
  public static AudioManager instance;

  private bool soundtrackEnabled;
  private bool soundEffectsEnabled;
  /// <summary>
  /// Original volume of each source, recorded the first time the source is seen, so later scaling
  /// never changes the value a source is reset to.
  /// </summary>
  private Dictionary<AudioSource, float> volumeCache;

  public AudioClip[] soundtrackClips;

  public float soundtrackVolume = 0.1f;
  private AudioSource[] soundtracks;
  /// <summary>
  /// Index into soundtracks of the track in use; it is -1 when there are no soundtrack clips, and
  /// the soundtrack methods check for that before indexing.
  /// </summary>
  private int currentSoundtrack;

  private bool playingSoundtrack = false;
  private float soundtrackStartTime;

  /// <summary>
  /// Delay and ramp length used by PlaySoundtrack(bool); each PlaySoundtrack call that starts music
  /// overwrites them, so the last values passed become the new defaults.
  /// </summary>
  private float soundtrackDelay = 0f;
  private bool delayingSoundtrack = false;

  private float soundtrackBuildTime = 2f;
  private bool soundtrackBuilding = false;


  public AudioClip[] sfxClips;
  public float soundEffectsVolume = 1f;
  private AudioSource[] sfxs;

  /// <summary>
  /// One AudioSequence per object, created by LoadSequenceFromResources and required by
  /// PlaySequence.
  /// </summary>
  private Dictionary<GameObject, AudioSequence> sequenceCache = new Dictionary<GameObject, AudioSequence>();

  /// <summary>
  /// Effects currently playing; DoUpdate removes those whose source has stopped, and the Stop
  /// methods remove them early.
  /// </summary>
  private List<ActiveAudioSource> activeSfxs = new List<ActiveAudioSource>();

  public delegate void UpdateDelegate(AudioSource audioSource);

  private void Awake() {
    instance = this;
    soundtrackEnabled = SavedGame.Get("Soundtrack", true);
    soundEffectsEnabled = SavedGame.Get("Sound Effects", true);
    soundtrackVolume = SavedGame.Get("Soundtrack Volume", soundtrackVolume);
    soundEffectsVolume = SavedGame.Get("Sound Effects Volume", soundEffectsVolume);
    // Starts on the last clip, and DoUpdate wraps to index 0 when it ends: with 3 clips the order
    // is 2, 0, 1, 2 and so on.
    currentSoundtrack = soundtrackClips.Length - 1;

    if (soundtrackClips != null && soundtrackClips.Length > 0) {
      soundtracks = new AudioSource[soundtrackClips.Length];
      for (int i = 0; i < soundtracks.Length; i++) {
        soundtracks[i] = this.gameObject.AddComponent<AudioSource>();
        // Priority 0 is Unity's highest, so music is the last source to be dropped when too many
        // play at once.
        soundtracks[i].priority = 0;

        soundtracks[i].clip = soundtrackClips[i];
        soundtracks[i].volume = soundtrackVolume;
        soundtracks[i].playOnAwake = false;
      }
    } else {
      // With no clips, music is switched off so the soundtrack code never indexes an empty array.
      soundtrackEnabled = false;
    }

    if (sfxClips != null && sfxClips.Length > 0) {
      sfxs = new AudioSource[sfxClips.Length];
      for (int i = 0; i < sfxs.Length; i++) {
        sfxs[i] = gameObject.AddComponent<AudioSource>();
        sfxs[i].clip = sfxClips[i];
        sfxs[i].playOnAwake = false;
      }
    }

    volumeCache = new Dictionary<AudioSource, float>();
  }

  /// <summary>
  /// Immediate-mode panel: each control returns its value on every GUI pass, and SavedGame is
  /// written only when that value differs from the one before the control.
  /// </summary>
  public void DoOnGUI() {
    float offsetY = 10;
    GUI.Label(new Rect(10, offsetY, 100, 20), "Music Volume");
    float oldVolume = soundtrackVolume;
    soundtrackVolume = GUI.HorizontalSlider(new Rect(100, offsetY + 7, 100, 15), soundtrackVolume, 0, 1);
    if (oldVolume != soundtrackVolume) {
      SavedGame.Set("Soundtrack Volume", soundtrackVolume);
      if (soundtracks != null) {
        for (int i = 0; i < soundtracks.Length; i++) {
          soundtracks[i].volume = soundtrackVolume;
        }
      }
    }
    offsetY += 20;

    GUI.Label(new Rect(10, offsetY, 100, 20), "Music");
    bool oldSoundtrackEnabled = soundtrackEnabled;
    soundtrackEnabled = GUI.Toggle(new Rect(100, offsetY, 10, 15), soundtrackEnabled, string.Empty);
    if (oldSoundtrackEnabled != soundtrackEnabled) {
      SavedGame.Set("Soundtrack", soundtrackEnabled);
      // Turning music on restarts it with the stored delay and ramp; turning it off pauses the
      // current track.
      PlaySoundtrack(soundtrackEnabled);
    }
    offsetY += 20;

    GUI.Label(new Rect(10, offsetY, 100, 20), "Sound Effects Volume");
    oldVolume = soundEffectsVolume;
    soundEffectsVolume = GUI.HorizontalSlider(new Rect(100, offsetY + 7, 100, 15), soundEffectsVolume, 0, 1);
    // Only saved here; effects already playing keep the volume their ActiveAudioSource was given,
    // and later effects use the new value.
    if (soundEffectsVolume != oldVolume) {
      SavedGame.Set("Sound Effects Volume", soundEffectsVolume);
    }
    offsetY += 20;

    GUI.Label(new Rect(10, offsetY, 100, 20), "Sound Effects");
    bool oldSoundEffectsEnabled = soundEffectsEnabled;
    soundEffectsEnabled = GUI.Toggle(new Rect(100, offsetY, 10, 15), soundEffectsEnabled, string.Empty);
    if (soundEffectsEnabled != oldSoundEffectsEnabled) {
      SavedGame.Set("Sound Effects", soundEffectsEnabled);
    }
  }

  /// <summary>
  /// Sets the track's volume without changing soundtrackVolume, so the next slider change, or a
  /// ramp running in DoUpdate, replaces it.
  /// </summary>
  public void SetTempVolume(float _volume) {
    if (soundtrackEnabled && currentSoundtrack >= 0) {
      soundtracks[currentSoundtrack].volume = _volume;
    }
  }

  public float GetOriginalVolume(AudioSource sfx) {
    if (!volumeCache.ContainsKey(sfx)) {
      volumeCache[sfx] = sfx.volume;
    }
    return volumeCache[sfx];
  }

  public void PlaySoundtrack(bool _playingSoundtrack) {
    PlaySoundtrack(_playingSoundtrack, soundtrackBuildTime, soundtrackDelay);
  }

  public void PlaySoundtrack(bool _playingSoundtrack, float _soundtrackBuildTime, float _soundtrackDelay) {
    this.playingSoundtrack = _playingSoundtrack;
    if (currentSoundtrack >= 0) {
      if (this.playingSoundtrack && soundtrackEnabled) {
        // With a ramp the track starts silent and DoUpdate raises it; without one it starts at the
        // full music volume.
        soundtracks[currentSoundtrack].volume = _soundtrackBuildTime > 0 ? 0f : soundtrackVolume;
        soundtrackStartTime = TimeHelper.time;
        this.soundtrackBuildTime = _soundtrackBuildTime;
        this.soundtrackDelay = _soundtrackDelay;

        if (soundtrackBuildTime > 0) {
          soundtrackBuilding = true;
        }

        // With a delay, DoUpdate starts the track once the delay has passed since
        // soundtrackStartTime.
        if (soundtrackDelay > 0) {
          delayingSoundtrack = true;
        } else {
          soundtracks[currentSoundtrack].Play();
        }
      } else {
        // Pausing rather than stopping keeps the play position for the next start.
        soundtracks[currentSoundtrack].Pause();
      }
    }
  }


  public AudioSource Play(string clip) {
    return Play(gameObject, clip, null, true, -1, -1);
  }

  public AudioSource Play(string clip, UpdateDelegate updateCallback, float customVolume) {
    return Play(gameObject, clip, updateCallback, true, customVolume, -1f);
  }

  public AudioSource Play(GameObject go) {
    return Play(go, string.Empty, null, true, -1, -1);
  }

  public AudioSource Play(GameObject go, string clip) {
    return Play(go, clip, null, true, -1, -1);
  }

  public AudioSource Play(GameObject go, string clip, UpdateDelegate updateCallback) {
    return Play(go, clip, updateCallback, true, -1, -1);
  }

  /// <summary>
  /// Returns the source found even when nothing played because effects are off, and null when the
  /// object has no matching source.
  /// </summary>
  public AudioSource Play(GameObject go, string clip, UpdateDelegate updateCallback, bool play, float customVolume, float buildTime) {
    AudioSource audioSource = GetAudioSource(go, clip);

    if (audioSource != null) {
      Play(audioSource, updateCallback, play, customVolume, buildTime);
    } else {
      if (Constants.isDebugBuild) {
        Debug.Log("Couldn't find clip " + clip + " on game object " + go.name + " to play");
      }
    }

    return audioSource;
  }

  public void Play(AudioSource sfx) {
    Play(sfx, null, true, -1, -1);
  }

  public void Play(AudioSource sfx, UpdateDelegate updateCallback, bool play, float customVolume, float buildTime) {
    if (sfx == null) { Debug.Log("No sound effect found"); return; }
    // Stopping still goes ahead while effects are off, so effects started earlier can be stopped.
    if (!soundEffectsEnabled && play) {
      return;
    }

    // Resets the source to its original volume before each use, undoing earlier scaling such as
    // SetSfxVolume.
    if (volumeCache.ContainsKey(sfx)) {
      sfx.volume = volumeCache[sfx];
    } else {
      volumeCache[sfx] = sfx.volume;
    }

    if (play) {
      ActiveAudioSource activeAudioSource = new ActiveAudioSource(sfx, updateCallback, buildTime, soundEffectsVolume);
      activeAudioSource.SetCustomStartingVolume(customVolume);
      activeSfxs.Add(activeAudioSource);
      activeAudioSource.Play();
    } else {
      // Only the first active entry using this source is stopped and removed.
      ActiveAudioSource activeAudioSource = activeSfxs.Find(x => x.audioSource == sfx);
      if (activeAudioSource != null) {
        activeAudioSource.Stop();
        activeSfxs.Remove(activeAudioSource);
      }
    }
  }

  public void Stop(GameObject go) {
    Play(go, string.Empty, null, false, -1, -1);
  }

  public void Stop(GameObject go, string clipName) {
    Play(go, clipName, null, false, -1, -1);
  }

  public void Stop(AudioSource audioSource) {
    Play(audioSource.gameObject, audioSource.clip.name, null, false, -1, -1);
  }

  public void Stop(string clipName) {
    // Matches by clip name on any object and stops only the first active effect found.
    ActiveAudioSource activeAudioSource = activeSfxs.Find(x => x.audioSource.clip.name == clipName);
    if (activeAudioSource != null) {
      activeAudioSource.Stop();
      activeSfxs.Remove(activeAudioSource);
    }
  }

  public AudioSource GetAudioSource(GameObject gameObject, string clipName) {
    AudioSource audioSource = null;

    // Any folder part is dropped, so "Sounds/Click" is matched against clip names as "Click".
    clipName = Path.GetFileName(clipName);

    if (gameObject.audio == null) { return null; }

    // An empty name selects the object's main audio component; otherwise the first AudioSource
    // with that clip name wins, or null is returned.
    if (clipName == string.Empty || gameObject.audio.clip.name == clipName) {
      audioSource = gameObject.audio;
    } else {
      AudioSource[] audioSources = gameObject.GetComponents<AudioSource>();
      for (int i = 0; i < audioSources.Length; i++) {
        if (audioSources[i].clip.name == clipName) {
          audioSource = audioSources[i];
          break;
        }
      }
    }

    return audioSource;
  }

  public void DoUpdate() {
    float soundtrackElapsed = TimeHelper.time - soundtrackStartTime;

    // A pending delay ends by starting the track; otherwise a track that has stopped is followed
    // by the next one, wrapping to 0 after the last.
    if (soundtrackEnabled && playingSoundtrack && currentSoundtrack >= 0) {
      if (delayingSoundtrack && soundtrackElapsed > soundtrackDelay) {
        delayingSoundtrack = false;
        soundtracks[currentSoundtrack].Play();
      } else if (!delayingSoundtrack && !soundtracks[currentSoundtrack].isPlaying) {
        currentSoundtrack = (currentSoundtrack + 1) % soundtracks.Length;
        soundtracks[currentSoundtrack].Play();
      }

      // Volume is soundtrackVolume times clamp((elapsed - delay) / buildTime, 0, 1): with delay 1
      // s, ramp 2 s and 2 s elapsed it is half volume, and from 3 s on the ramp ends.
      if (soundtrackBuilding) {
        soundtracks[currentSoundtrack].volume = soundtrackVolume;
        if (soundtrackElapsed < soundtrackDelay + soundtrackBuildTime) {
          soundtracks[currentSoundtrack].volume *= (Mathf.Clamp01((soundtrackElapsed - soundtrackDelay) / soundtrackBuildTime));
        } else {
          soundtrackBuilding = false;
        }
      }
    }

    // Walks backwards so RemoveAt does not skip the entry after a removed one.
    for (int i = activeSfxs.Count - 1; i >= 0; i--) {
      activeSfxs[i].Update();

      if (!activeSfxs[i].audioSource.isPlaying) {
        activeSfxs.RemoveAt(i);
      }
    }
  }

  /// <summary>
  /// Adds clips named prefix plus index, e.g. "Step" with 3 clips gives Step0, Step1 and Step2;
  /// clips already on the object are reused.
  /// </summary>
  public AudioSequence LoadSequenceFromResources(GameObject gameObject, string prefix, int numClips, float volume) {
    for (int i = 0; i < numClips; i++) {
      AddSfxToGameObject(gameObject, prefix + i, volume);
    }

    // The AudioSequence captures the object's sources when created, so sources added by later
    // calls are not part of an already cached sequence.
    if (!sequenceCache.ContainsKey(gameObject)) {
      sequenceCache[gameObject] = new AudioSequence(gameObject);
    }

    return sequenceCache[gameObject];
  }

  public void PlaySequence(GameObject gameObject) {
    // Throws if no sequence was loaded for this object; a play coming sooner than
    // minTimeBetweenPlays after the last one is skipped, not queued.
    AudioSequence sequence = sequenceCache[gameObject];
    if (TimeHelper.time > sequence.previousPlayTime + sequence.minTimeBetweenPlays) {
      Play(sequence.GetNextAudioSource());
    }
  }

  public AudioSource AddSfxToGameObject(GameObject gameObject, string sfxName) {
    return AddSfxToGameObject(gameObject, sfxName, 1f);
  }

  public AudioSource AddSfxToGameObject(GameObject gameObject, string sfxName, float volume) {
    AudioSource existingAudioSource = GetAudioSource(gameObject, sfxName);
    // An existing source is returned as is, so the volume argument is then ignored.
    if (existingAudioSource != null) { return existingAudioSource; }

    AudioSource audioSource = gameObject.AddComponent<AudioSource>();
    audioSource.clip = Resources.Load<AudioClip>("Sound Effects/" + sfxName);
    audioSource.playOnAwake = false;
    audioSource.volume = volume;

    // Seeds the original volume so Play resets this source to the volume given here.
    volumeCache[audioSource] = volume;

    return audioSource;
  }

  public void Pause(bool pause) {
    for (int i = 0; i < activeSfxs.Count; i++) {
      activeSfxs[i].Pause(pause);
    }
  }

  /// <summary>
  /// Position in seconds from the sample position, e.g. 88200 samples of a 44100 Hz clip is 2 s.
  /// </summary>
  public static float GetTime(AudioSource audioSource) {
    return (float)audioSource.timeSamples / (float)audioSource.clip.frequency;
  }

  public void SetSfxVolume(AudioSource audioSource, float fractionOfFull) {
    // Scaled from the cached original, not the current volume, so repeated calls don't compound:
    // original 0.5, fraction 0.4 and effects volume 1 give 0.2 every time.
    audioSource.volume = GetOriginalVolume(audioSource) * fractionOfFull * soundEffectsVolume;
  }
}
