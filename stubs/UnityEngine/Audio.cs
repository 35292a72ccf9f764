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
		public bool playOnAwake = true;
		public int priority = 128;
		public float time;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public float maxDistance = 500f;
		public float minDistance = 1f;
		public bool isPlaying { get; private set; }

		public int timeSamples
		{
			get { return clip == null ? 0 : (int)(time * clip.frequency); }
			set { time = clip == null ? 0 : (float)value / clip.frequency; }
		}

		public void Play()
		{
			time = 0;
			isPlaying = clip != null;
			if (isPlaying && !playing.Contains(this))
				playing.Add(this);
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void Stop()
		{
			isPlaying = false;
			time = 0;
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

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public partial class Light : Behaviour
	{
		public Color color = Color.white;
	}

	public partial class LineRenderer : Renderer
	{
		readonly List<Vector3> positions = new List<Vector3>();
		Color startColor = Color.white, endColor = Color.white;
		float startWidth = 1f, endWidth = 1f;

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
		public bool enabled = true;
		public bool emit = true;
		public float minEnergy;
		public float maxEnergy;
		public float minEmission;
		public float maxEmission;
		public Vector3 localVelocity;
	}

	public partial class ParticleAnimator : Component
	{
		public Color[] colorAnimation = { Color.white, Color.white, Color.white, Color.white, Color.white };
	}

	// Draws nothing.
	public static class Graphics
	{
		/// <summary>
		/// Both overloads ignore every argument, while Unity queues the mesh to be drawn for the
		/// current frame.
		/// </summary>
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex)
		{
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex)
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
