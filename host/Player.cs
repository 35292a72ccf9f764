// Plays a gesture script on the stand-in's touch screen (or mouse, on the desktop), a frame at a time.
// A target is "x,y" (screen, y down), the text or texture name of something on the screen, or a scene object's name or path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class Player
{
	public static Action<string> Print = Console.WriteLine;

	public void Run(string line)
	{
		string[] words = Words(line);
		if (words.Length == 0 || words[0].StartsWith("#"))
			return;
		Print("> " + line.Trim());
		switch (words[0])
		{
			case "wait":
				Wait(words.Length > 1 ? Number(words[1]) : 1f);
				break;
			case "tap":
				Press(Target(Arg(words, 1)));
				break;
			case "doubletap":
				Vector2 point = Target(Arg(words, 1));
				Press(point);
				Press(point);
				break;
			case "drag":
				Drag(words.Skip(1).Select(Target).ToArray(), 12);
				break;
			case "drag2":
				Drag2(Target(Arg(words, 1)), Target(Arg(words, 2)), Target(Arg(words, 3)), Target(Arg(words, 4)), 12);
				break;
			case "swipe":
				Vector2 from = Target(Arg(words, 1));
				Drag(from, from + Direction(Arg(words, 2)) * 300f, 4);
				break;
			case "circle":
				Vector2 center = Target(Arg(words, 1));
				if (words.Length > 3)
				{
					// from a handle elsewhere on the object, round the object's centre
					Vector2 handle = Target(words[3]);
					Circle(center, Number(Arg(words, 2)), (handle - center).magnitude, Mathf.Atan2(handle.y - center.y, handle.x - center.x));
				}
				else
					Circle(center, Number(Arg(words, 2)), Reach(Arg(words, 1)), 0);
				break;
			case "pinch":
				Pinch();
				break;
			case "key":
				Key((KeyCode)Enum.Parse(typeof(KeyCode), Arg(words, 1), true));
				break;
			case "show":
				Show();
				break;
			case "quit":
				StandIn.Quit();
				break;
			default:
				throw new ArgumentException("unknown gesture '" + words[0] + "'");
		}
	}

	// Words; a quoted one may hold spaces.
	static string[] Words(string line)
	{
		List<string> words = new List<string>();
		for (int i = 0; i < line.Length; i++)
		{
			if (char.IsWhiteSpace(line[i]))
				continue;
			int end;
			if (line[i] == '"')
			{
				end = line.IndexOf('"', i + 1);
				if (end < 0)
					end = line.Length;
				words.Add(line.Substring(i + 1, end - i - 1));
			}
			else
			{
				end = i;
				while (end < line.Length && !char.IsWhiteSpace(line[end]))
					end++;
				words.Add(line.Substring(i, end - i));
			}
			i = end;
		}
		return words.ToArray();
	}

	static string Arg(string[] words, int index)
	{
		if (index >= words.Length)
			throw new ArgumentException(words[0] + " needs " + index + " argument(s)");
		return words[index];
	}

	static float Number(string word)
	{
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	static Vector2 Direction(string word)
	{
		switch (word)
		{
			case "up": return new Vector2(0, -1);
			case "down": return new Vector2(0, 1);
			case "left": return new Vector2(-1, 0);
			case "right": return new Vector2(1, 0);
		}
		throw new ArgumentException("no direction '" + word + "'");
	}

	// Where a target is on the screen, in GUI coordinates (y down).
	public static Vector2 Target(string target)
	{
		string[] xy = target.Split(',');
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			return new Vector2(x, y);
		GUI.Drawn drawn = GUI.Current.LastOrDefault(d => string.Equals(d.text, target, StringComparison.OrdinalIgnoreCase));
		if (drawn != null)
			return drawn.rect.center;
		GameObject go = GameObject.Find(target);
		if (go != null && Camera.main != null)
		{
			Collider collider = go.GetComponent<Collider>();
			Vector3 screen = Camera.main.WorldToScreenPoint(collider != null && collider.enabled ? collider.bounds.center : go.transform.position);
			if (screen.z > 0 && screen.x >= 0 && screen.x < Screen.width && screen.y >= 0 && screen.y < Screen.height)
				return new Vector2(screen.x, Screen.height - screen.y);
		}
		throw new ArgumentException("nothing on the screen or in the scene is called '" + target + "'");
	}

	// How far from its centre a finger can turn a scene object while still touching it (at most 200 pixels).
	static float Reach(string target)
	{
		GameObject go = GameObject.Find(target);
		Collider collider = go == null ? null : go.GetComponent<Collider>();
		if (collider == null)
			return 200f;
		Bounds bounds = collider.bounds;
		Vector3 center = Camera.main.WorldToScreenPoint(bounds.center);
		Vector3 edge = Camera.main.WorldToScreenPoint(bounds.center + Camera.main.transform.right * Mathf.Min(bounds.extents.x, bounds.extents.y));
		return Mathf.Clamp((edge - center).magnitude * 0.8f, 5f, 200f);
	}

	public static void Frame()
	{
		if (!StandIn.quitting)
			StandIn.Frame();
	}

	public static void Wait(float seconds)
	{
		for (int i = 0; i < Mathf.CeilToInt(seconds / Time.step); i++)
			Frame();
	}

	static bool Touch
	{
		get { return SystemInfo.deviceType == DeviceType.Handheld; }
	}

	// One finger (or the mouse button) at a point, in this phase, for one frame.
	static void Finger(Vector2 point, TouchPhase phase)
	{
		Vector2 screen = new Vector2(point.x, Screen.height - point.y);
		if (Touch)
			Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = screen, phase = phase, tapCount = 1 });
		else
			Input.SetMouse(screen, phase != TouchPhase.Ended);
		Frame();
		if (phase == TouchPhase.Ended)
		{
			// the finger is off the screen for a frame
			Input.SetTouches();
			Input.SetMouse(screen, false);
			Frame();
		}
	}

	public static void Press(Vector2 point)
	{
		Finger(point, TouchPhase.Began);
		Finger(point, TouchPhase.Ended);
	}

	public static void Drag(Vector2 from, Vector2 to, int steps)
	{
		Drag(new[] { from, to }, steps);
	}

	// One finger through each point in turn.
	static void Drag(Vector2[] points, int steps)
	{
		if (points.Length < 2)
			throw new ArgumentException("a drag needs two targets");
		Finger(points[0], TouchPhase.Began);
		for (int k = 1; k < points.Length; k++)
			for (int i = 1; i <= steps; i++)
				Finger(Vector2.Lerp(points[k - 1], points[k], (float)i / steps), TouchPhase.Moved);
		Finger(points[points.Length - 1], TouchPhase.Ended);
	}

	// Two fingers at once, from A to A2 and from B to B2 (on the desktop, only the first: a mouse is one finger).
	static void Drag2(Vector2 a, Vector2 a2, Vector2 b, Vector2 b2, int steps)
	{
		for (int i = 0; i <= steps + 1; i++)
		{
			float t = Mathf.Clamp01((float)i / steps);
			TouchPhase phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
			Vector2 p = Vector2.Lerp(a, a2, t), q = Vector2.Lerp(b, b2, t);
			Input.SetTouches(
				new UnityEngine.Touch { fingerId = 0, position = new Vector2(p.x, Screen.height - p.y), phase = phase, tapCount = 1 },
				new UnityEngine.Touch { fingerId = 1, position = new Vector2(q.x, Screen.height - q.y), phase = phase, tapCount = 1 });
			Input.SetMouse(new Vector2(p.x, Screen.height - p.y), phase != TouchPhase.Ended);
			Frame();
		}
		Input.SetTouches();
		Input.SetMouse(new Vector2(a2.x, Screen.height - a2.y), false);
		Frame();
	}

	// A finger going round the point, starting at the given angle (0: to its right); positive degrees turn clockwise on the screen.
	static void Circle(Vector2 center, float degrees, float radius, float start)
	{
		int steps = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(degrees) / 10f));
		Finger(center + new Vector2(Mathf.Cos(start), Mathf.Sin(start)) * radius, TouchPhase.Began);
		for (int i = 1; i <= steps; i++)
		{
			float angle = start + degrees * i / steps * Mathf.Deg2Rad;
			Finger(center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius, i == steps ? TouchPhase.Ended : TouchPhase.Moved);
		}
	}

	// Two fingers closing in on the middle of the screen.
	static void Pinch()
	{
		Vector2 center = new Vector2(Screen.width / 2, Screen.height / 2);
		const int steps = 8;
		for (int i = 0; i <= steps + 1; i++)
		{
			float spread = Mathf.Lerp(400f, 40f, Mathf.Clamp01((float)i / steps));
			TouchPhase phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
			Vector2 a = center + new Vector2(-spread, 0), b = center + new Vector2(spread, 0);
			if (Touch)
				Input.SetTouches(
					new UnityEngine.Touch { fingerId = 0, position = new Vector2(a.x, Screen.height - a.y), phase = phase },
					new UnityEngine.Touch { fingerId = 1, position = new Vector2(b.x, Screen.height - b.y), phase = phase });
			Frame();
		}
		Input.SetTouches();
		Frame();
	}

	public static void Key(KeyCode key)
	{
		Input.SetKeys(key);
		Frame();
		Input.SetKeys();
		Frame();
	}

	public static void Show()
	{
		Print("scene: " + Application.loadedLevelName + "  (t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "s)");
		foreach (GUI.Drawn drawn in GUI.Current)
			Print("  " + drawn);
		Print("objects: " + string.Join(", ", StandIn.objects.Where(go => go.transform.parent == null && go.activeInHierarchy).Select(go => go.name)));
		Chapter chapter = UnityEngine.Object.FindObjectOfType<Chapter>();
		if (chapter != null && CameraViewManager.instance != null)
			Print("camera view: " + CameraViewManager.instance.currentCameraView.name + "  theta " + chapter.cameraController.theta.ToString("0.#", CultureInfo.InvariantCulture)
				+ ", phi " + chapter.cameraController.phi.ToString("0.#", CultureInfo.InvariantCulture) + ", camera at " + Camera.main.transform.position);
		if (chapter != null)
			Print("chapter components: " + string.Join(", ", chapter.GetComponents<MonoBehaviour>().Where(c => !(c is Puzzle)).Select(c => c.GetType().Name)));
		Chapter_2 obelisk = chapter as Chapter_2;
		if (obelisk != null && obelisk.obeliskManager != null)
			Print("obelisk: big window " + obelisk.obeliskManager.GetBigWindowPanel() + ", slider window " + obelisk.obeliskManager.GetSliderWindowPanel()
				+ ", cubby " + obelisk.obeliskManager.CubbyX + "," + obelisk.obeliskManager.CubbyY);
		// outside the chapters, the colours the code gave the scene's objects
		if (chapter == null)
		{
			foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType<Renderer>())
				if (renderer.material != null && renderer.material.color != Color.white)
					Print("colour of " + renderer.name + ": " + renderer.material.color);
			foreach (Light light in UnityEngine.Object.FindObjectsOfType<Light>())
				Print("light " + light.name + ": " + light.color);
		}
		// in the scene of a script that only a scene attaches, where its pieces are
		if (chapter == null && typeof(Chapter).Assembly.GetType(Application.loadedLevelName) != null)
			foreach (GameObject go in StandIn.objects.Where(go => go.activeInHierarchy && go.name != Application.loadedLevelName
				&& go.GetComponents<MonoBehaviour>().Any(c => c.GetType().Assembly == typeof(Chapter).Assembly)))
				Print(go.name + " at " + go.transform.position + ", turned " + go.transform.eulerAngles);
		if (UnityEngine.Object.FindObjectOfType<Planets>() != null)
			Print("bullets at: " + string.Join(", ", StandIn.objects.Where(go => go.name == "Bullet(Clone)").Select(go => go.transform.position)));
		Chapter_5 dock = chapter as Chapter_5;
		if (dock != null)
			Print("pirate ship at " + dock.pirateShip.transform.position + " heading " + dock.pirateShip.transform.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture)
				+ ", searchlights " + dock.pirateShip.GetComponentInChildren<Searchlights>().transform.eulerAngles);
		// the hinge simulation's plugs, and their wires' last segments (the child before the plug)
		if (UnityEngine.Object.FindObjectOfType<zK_HingeSimulation>() != null)
			foreach (Rigidbody plug in UnityEngine.Object.FindObjectsOfType<Rigidbody>())
				Print("plug at " + plug.position.ToString("F2") + ", its wire's last segment at " + plug.transform.parent.GetChild(plug.transform.parent.childCount - 2).position.ToString("F2"));
		foreach (AudioSource audio in UnityEngine.Object.FindObjectsOfType<AudioSource>())
			if (audio.isPlaying)
				Print("playing " + audio.clip.name + " at volume " + audio.volume.ToString("0.###", CultureInfo.InvariantCulture));
		foreach (Puzzle puzzle in UnityEngine.Object.FindObjectsOfType<Puzzle>())
			Print("puzzle " + puzzle.GetType().Name + ": " + (puzzle.Done() ? "solved" : puzzle.Solved() ? "solved, finishing" : "not solved"));
	}
}
