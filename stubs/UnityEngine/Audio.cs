// Part of the plain stand-in for the Unity engine: AudioSource keeps its clip, volume, isPlaying and time and
// advances them each frame; no sound. Also the rendering-only components, which keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class AudioSource : Behaviour
	{
		static readonly List<AudioSource> playing = new List<AudioSource>();

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public int priority = 128;
		public float time;
		public bool isPlaying { get; private set; }
		bool paused;

		public int timeSamples
		{
			get { return clip == null ? 0 : (int)(time * clip.frequency); }
			set { time = clip == null ? 0 : (float)value / clip.frequency; }
		}

		public void Play()
		{
			time = 0;
			paused = false;
			isPlaying = clip != null;
			if (isPlaying && !playing.Contains(this))
				playing.Add(this);
		}

		public void Pause()
		{
			if (isPlaying)
				paused = true;
			isPlaying = false;
		}

		public void UnPause()
		{
			if (paused)
			{
				paused = false;
				isPlaying = true;
				if (!playing.Contains(this))
					playing.Add(this);
			}
		}

		public void Stop()
		{
			isPlaying = false;
			paused = false;
			time = 0;
		}

		public void PlayOneShot(AudioClip oneShot)
		{
		}

		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
		}

		internal static void AdvanceAll(float deltaTime)
		{
			foreach (AudioSource source in playing.ToArray())
			{
				if (!source.isPlaying || source.destroyed || source.clip == null)
				{
					playing.Remove(source);
					continue;
				}
				source.time += deltaTime * Mathf.Abs(source.pitch);
				if (source.time >= source.clip.length)
				{
					if (source.loop)
						source.time %= source.clip.length;
					else
					{
						source.Stop();
						playing.Remove(source);
					}
				}
			}
		}
	}

	public partial class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }

	public partial class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows;
		public float shadowStrength = 1f;
		public int cullingMask = -1;
	}

	public partial class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;
		readonly List<Vector3> positions = new List<Vector3>();
		float startWidth = 1f, endWidth = 1f;
		Color startColor = Color.white, endColor = Color.white;

		public void SetVertexCount(int count)
		{
			while (positions.Count < count)
				positions.Add(Vector3.zero);
			if (positions.Count > count)
				positions.RemoveRange(count, positions.Count - count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}

	public partial class ParticleEmitter : Component
	{
		public bool emit = true;
		public bool enabled = true;
		public float minSize;
		public float maxSize;
		public float minEnergy;
		public float maxEnergy;
		public float minEmission;
		public float maxEmission;
		public Vector3 localVelocity;
		public Vector3 worldVelocity;
		public Vector3 rndVelocity;

		public void ClearParticles()
		{
		}

		public void Emit()
		{
		}
	}

	public partial class Terrain : Behaviour
	{
		public float treeBillboardDistance = 50f;
		public float detailObjectDistance = 80f;
		public float treeDistance = 5000f;
	}
}
