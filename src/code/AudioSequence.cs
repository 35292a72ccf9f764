using UnityEngine;

// A sequence of sound effects to play at a given location, minimum time apart.
public class AudioSequence {
  public GameObject gameObject;
  public int currentIndex;

  AudioSource[] audioSources;

  // The minimum time between plays.
  public float minTimeBetweenPlays;

  // The previous time where a sound effect was played.
  public float previousPlayTime;

  public AudioSequence(GameObject _gameObject) {
    gameObject = _gameObject;
    audioSources = gameObject.GetComponents<AudioSource>();
  }

  public AudioSource GetNextAudioSource() {
    int index = currentIndex;

    currentIndex = (currentIndex + 1) % audioSources.Length;
    previousPlayTime = TimeHelper.time;

    return audioSources[index];
  }
}
