// Part of the plain stand-in for the Unity engine: assets and Resources. Every asset is a blank placeholder
// named after its path: a texture of a fixed size (unless the host names the size of that art), a silent clip of a fixed length.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public static partial class Resources
	{
		// Sizes of the art whose size the game's layout depends on, as the host knows them; other textures are 256x256.
		public static readonly Dictionary<string, Vector2> textureSizes = new Dictionary<string, Vector2>();
		/// <summary>
		/// Load never returns null: a path with no asset still gives a blank placeholder, where
		/// Unity's Resources.Load returns null.
		/// </summary>
		public const int placeholderTextureSize = 256;
		public const float placeholderClipLength = 10f;

		public static Object Load(string path)
		{
			return Load(path, typeof(Texture2D));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type type)
		{
			Object asset;
			if (type == typeof(Texture) || type == typeof(Texture2D) || type == typeof(Object))
			{
				Vector2 size;
				if (!textureSizes.TryGetValue(path, out size))
					size = new Vector2(placeholderTextureSize, placeholderTextureSize);
				asset = new Texture2D((int)size.x, (int)size.y);
			}
			else if (type == typeof(AudioClip))
				asset = AudioClip.Create(Path.GetFileName(path), (int)(placeholderClipLength * 44100), 1, 44100, false);
			else if (type == typeof(GameObject))
			{
				GameObject prefab = new GameObject(Path.GetFileName(path));
				StandIn.objects.Remove(prefab);
				asset = prefab;
			}
			else
				asset = (Object)Activator.CreateInstance(type, true);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		/// <summary>
		/// The body is empty, so nothing is released. Unity's UnloadAsset frees the asset's loaded
		/// data.
		/// </summary>
		public static void UnloadAsset(Object asset)
		{
		}
	}

	public enum TextureFormat { Alpha8, ARGB4444, RGB24, RGBA32, ARGB32 }

	public partial class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public partial class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// format and mipmap are ignored here. In Unity they set the pixel format and whether mip
		/// levels are made.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		Color[] Pixels
		{
			get { return pixels ?? (pixels = new Color[width * height]); }
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				Pixels[y * width + x] = color;
		}

		/// <summary>
		/// Apply does nothing here, as no GPU copy exists. SetPixel writes straight into the array
		/// that EncodeToPNG reads, so changes show without Apply. In Unity, Apply uploads the
		/// changed pixels to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		// Nothing is drawn, so what is read from the screen is blank.
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public byte[] EncodeToPNG()
		{
			return Png.Encode(width, height, (x, y) => pixels == null ? Color.black : pixels[y * width + x]);
		}
	}

	static class Png
	{
		public static byte[] Encode(int width, int height, Func<int, int, Color> pixel)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color c = pixel(x, y);
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255));
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255));
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255));
					raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255));
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
				raw.WriteTo(zlib);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", compressed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static void Chunk(Stream stream, string type, byte[] data)
		{
			byte[] length = new byte[4];
			WriteInt(length, 0, data.Length);
			stream.Write(length, 0, 4);
			byte[] typeAndData = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
				typeAndData[i] = (byte)type[i];
			Array.Copy(data, 0, typeAndData, 4, data.Length);
			stream.Write(typeAndData, 0, typeAndData.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in typeAndData)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] crcBytes = new byte[4];
			WriteInt(crcBytes, 0, (int)~crc);
			stream.Write(crcBytes, 0, 4);
		}
	}

	public partial class Font : Object
	{
	}

	public partial class Shader : Object
	{
		/// <summary>
		/// A shader of any name is found. Unity's Shader.Find returns null for a name it does not
		/// know.
		/// </summary>
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public partial class Material : Object
	{
		public Color color = Color.white;
		public Shader shader;
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			color = source.color;
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, object> property in source.properties)
				properties[property.Key] = property.Value;
		}

		public void SetColor(string property, Color value)
		{
			properties[property] = value;
			if (property == "_Color")
				color = value;
		}

		public void SetFloat(string property, float value)
		{
			properties[property] = value;
		}

		public float GetFloat(string property)
		{
			object value;
			return properties.TryGetValue(property, out value) ? (float)value : 0f;
		}

		public void SetVector(string property, Vector4 value)
		{
			properties[property] = value;
		}
	}

	public partial class AudioClip : Object
	{
		public float length { get; private set; }
		public int frequency { get; private set; }

		/// <summary>
		/// channels and stream are ignored, and no sample data is kept. Only the name, frequency
		/// and length are set. For example, 441000 samples at 44100 Hz give a length of 10 seconds.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, frequency = frequency, length = (float)lengthSamples / frequency };
		}
	}

	// A blank mesh is the unit cube.
	public partial class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Vector3[] normals = new Vector3[0];
		Bounds? explicitBounds;

		public Bounds bounds
		{
			get
			{
				if (explicitBounds.HasValue)
					return explicitBounds.Value;
				if (vertices.Length == 0)
					return new Bounds(Vector3.zero, Vector3.one);
				Bounds b = new Bounds(vertices[0], Vector3.zero);
				foreach (Vector3 v in vertices)
					b.Encapsulate(v);
				return b;
			}
			set { explicitBounds = value; }
		}

		public int vertexCount { get { return vertices.Length; } }
		public void RecalculateBounds() { explicitBounds = null; }
		/// <summary>
		/// The body is empty, so normals stay as they were. Unity computes them from the triangles
		/// and vertices.
		/// </summary>
		public void RecalculateNormals() { }
		/// <summary>
		/// Only vertices and triangles are emptied, so uv and normals stay. Unity's Mesh.Clear also
		/// drops the other vertex data.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }
	}
}
