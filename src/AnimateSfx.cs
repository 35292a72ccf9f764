using UnityEngine;

// A sound effect played by an Animate: "delay" seconds after the animation starts moving
// (or after Start() when playAtStartOfDelay), fading in and, before the animation ends, out.
public class AnimateSfx
{
	public delegate void UpdateCallbackDelegate(Animate animation, AudioSource sfx);

	public AudioSource sfx;
	public bool playAtStartOfDelay;
	public bool stopAtEndOfAnimation;
	public UpdateCallbackDelegate UpdateCallback;

	protected Animate animation;
	float volume;
	float delay;
	float fadeInTime;
	float fadeOutTime;
	float playTime;
	bool played;

	internal AnimateSfx(Animate _animation, AudioSource _sfx, float _volume, float _delay, float _fadeInTime, float _fadeOutTime)
	{
		animation = _animation;
		sfx = _sfx;
		volume = _volume;
		delay = _delay;
		fadeInTime = _fadeInTime;
		fadeOutTime = _fadeOutTime;
	}

	internal bool Playing
	{
		get { return played && sfx != null && sfx.isPlaying; }
	}

	internal void Reset()
	{
		played = false;
	}

	// secondsSinceStart: since Start() when playAtStartOfDelay, otherwise since the animation's delay ended
	internal void Update(float secondsSinceStart)
	{
		if (!played && secondsSinceStart >= delay)
		{
			Play();
		}
		if (Playing && UpdateCallback != null)
		{
			UpdateCallback(animation, sfx);
		}
	}

	internal virtual void AnimationFinished()
	{
		if (stopAtEndOfAnimation)
		{
			Stop();
		}
	}

	internal void Stop()
	{
		if (!Playing)
		{
			return;
		}
		if (AudioManager.instance != null)
		{
			AudioManager.instance.Stop(sfx);
		}
		else
		{
			sfx.Stop();
		}
	}

	void Play()
	{
		played = true;
		if (sfx == null || AudioManager.instance == null)
		{
			return;
		}
		playTime = TimeHelper.time;
		AudioManager.instance.Play(sfx, AudioUpdate, true, GetVolume(), -1f);
	}

	// AudioManager calls this every frame while the sound plays
	void AudioUpdate(AudioSource audioSource)
	{
		audioSource.volume = GetVolume();
	}

	protected virtual float GetVolume()
	{
		float currentVolume = volume;
		if (fadeInTime > 0)
		{
			currentVolume *= Mathf.Clamp01((TimeHelper.time - playTime) / fadeInTime);
		}
		if (fadeOutTime > 0)
		{
			currentVolume *= Mathf.Clamp01((animation.period - animation.time) / fadeOutTime);
		}
		return currentVolume;
	}
}
