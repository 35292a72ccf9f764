// Part of the plain stand-in for the Unity engine: Time, Debug, Application, Screen, SystemInfo, PlayerPrefs, Random, QualitySettings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static partial class Time
	{
		/// <summary>
		/// Time moves by a fixed step on each Advance call, and logging, level loads and quitting
		/// are handed to StandIn; PlayerPrefs keeps a dictionary that Open fills from a
		/// tab-separated file and Save writes back.
		/// </summary>
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static int frameCount { get; private set; }

		// A fixed step a frame.
		public const float step = 1f / 30f;

		internal static void Advance()
		{
			frameCount++;
			deltaTime = step;
			time += deltaTime;
		}
	}

	public static partial class Debug
	{
		public static void Log(object message)
		{
			StandIn.Log(message == null ? "Null" : message.ToString());
		}

		public static void LogError(object message)
		{
			StandIn.Log("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			StandIn.Log("Exception: " + exception);
		}
	}

	public static partial class Application
	{
		public static int targetFrameRate = -1;
		public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

		public static string loadedLevelName
		{
			get { return StandIn.sceneName; }
		}

		public static void LoadLevel(string name)
		{
			StandIn.RequestLoad(name, null);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation operation = new AsyncOperation();
			StandIn.RequestLoad(name, operation);
			return operation;
		}

		public static void Quit()
		{
			StandIn.Quit();
		}

		public static void OpenURL(string url)
		{
			StandIn.Log("[OpenURL] " + url);
		}

		// The stand-in draws nothing: the picture is a blank image of the screen's size.
		public static void CaptureScreenshot(string path)
		{
			Texture2D blank = new Texture2D(Screen.width, Screen.height);
			File.WriteAllBytes(path, blank.EncodeToPNG());
		}
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

	public static partial class Screen
	{
		/// <summary>
		/// Plain fields, unlike Unity's read-only properties that report the real window size.
		/// </summary>
		public static int width = 2048;
		public static int height = 1536;
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static partial class SystemInfo
	{
		// The game's target by default; the host's --desktop switch makes it a desktop.
		public static DeviceType deviceType = DeviceType.Handheld;
	}

	public static partial class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		// The file the prefs are kept in between runs; the host (or a test) names it.
		public static string filePath;

		public static void Open(string path)
		{
			filePath = path;
			values.Clear();
			if (path == null || !File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Uri.UnescapeDataString(parts[1]);
				if (parts[0] == "i")
					values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
				else if (parts[0] == "f")
					values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
				else
					values[key] = Uri.UnescapeDataString(parts[2]);
			}
		}

		public static void Save()
		{
			if (filePath == null)
				return;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, object> pair in values.OrderBy(p => p.Key, StringComparer.Ordinal))
			{
				string key = Uri.EscapeDataString(pair.Key);
				if (pair.Value is int)
					lines.Add("i\t" + key + "\t" + ((int)pair.Value).ToString(CultureInfo.InvariantCulture));
				else if (pair.Value is float)
					lines.Add("f\t" + key + "\t" + ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture));
				else
					lines.Add("s\t" + key + "\t" + Uri.EscapeDataString((string)pair.Value));
			}
			File.WriteAllLines(filePath, lines);
		}

		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value ?? string.Empty; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
	}

	public static partial class Random
	{
		/// <summary>
		/// Seeded with 0, so every run draws the same numbers, unlike Unity, which seeds
		/// differently at each start.
		/// </summary>
		static System.Random generator = new System.Random(0);

		public static float Range(float min, float max)
		{
			// max itself never comes back, while Unity's float Range can return it.
			return min + (float)generator.NextDouble() * (max - min);
		}

		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 v;
				do
					v = insideUnitSphere;
				while (v.sqrMagnitude < 1e-6f);
				return v.normalized;
			}
		}
	}

	public static partial class QualitySettings
	{
		public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		/// <summary>
		/// Empty body: the level isn't changed, unlike Unity.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
		}
	}
}
