// Part of the plain stand-in for the Unity engine: IMGUI. Every draw call of a frame is recorded with its screen
// rect (GUI coordinates, y down, after GUI.matrix and groups); that list is the screen. Controls answer from the pointer.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// BeginFrame clears the list and resets the matrix, colour and group stack; each control call
	/// then records a Drawn entry through Record and ToScreen, and the clickable controls test that
	/// entry's screen rect against the pointer flipped to y down.
	/// </summary>
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextClipping { Overflow, Clip }

	public partial class GUIContent
	{
		public string text;

		public GUIContent(string text) { this.text = text; }
	}

	public partial class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public partial class GUIStyle
	{
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public Font font;
		public int fontSize;
		public bool wordWrap;
		public TextClipping clipping;

		public GUIStyle()
		{
		}

		/// <summary>
		/// Hover, active and focused aren't copied, unlike Unity, which copies the whole style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
			normal.textColor = other.normal.textColor;
			font = other.font;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			clipping = other.clipping;
		}

		// No font is rasterized: a character is 0.6 of the font size wide, a line 1.2 high.
		public Vector2 CalcSize(GUIContent content)
		{
			float size = fontSize > 0 ? fontSize : 13;
			return new Vector2((content.text ?? string.Empty).Length * size * 0.6f, size * 1.2f);
		}
	}

	public partial class GUISkin : Object
	{
		public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter };
	}

	public static partial class GUI
	{
		// One recorded draw call.
		public class Drawn
		{
			public string kind;
			public string text;
			public Rect rect;
			public Color color;
			public float value;

			public override string ToString()
			{
				string s = kind + " \"" + text + "\" [" + F(rect.x) + "," + F(rect.y) + " " + F(rect.width) + "x" + F(rect.height) + "]";
				if (kind == "slider" || kind == "toggle")
					s += " = " + value.ToString("0.###", CultureInfo.InvariantCulture);
				if (color.a < 1f)
					s += " alpha " + color.a.ToString("0.##", CultureInfo.InvariantCulture);
				return s;
			}

			static string F(float f)
			{
				return Mathf.RoundToInt(f).ToString(CultureInfo.InvariantCulture);
			}
		}

		static List<Drawn> drawing = new List<Drawn>();
		static readonly Stack<Vector2> groups = new Stack<Vector2>();
		static Vector2 groupOffset;

		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static GUISkin skin = new GUISkin();

		internal static void BeginFrame()
		{
			drawing = new List<Drawn>();
			groups.Clear();
			groupOffset = Vector2.zero;
			matrix = Matrix4x4.identity;
			color = Color.white;
		}

		// The frame's draw calls: once OnGUI has run, the screen as the player sees it.
		public static List<Drawn> Current
		{
			get { return drawing; }
		}

		static Rect ToScreen(Rect rect)
		{
			rect.x += groupOffset.x;
			rect.y += groupOffset.y;
			Vector3 a = matrix.MultiplyPoint3x4(new Vector3(rect.xMin, rect.yMin, 0));
			Vector3 b = matrix.MultiplyPoint3x4(new Vector3(rect.xMax, rect.yMin, 0));
			Vector3 c = matrix.MultiplyPoint3x4(new Vector3(rect.xMin, rect.yMax, 0));
			Vector3 d = matrix.MultiplyPoint3x4(new Vector3(rect.xMax, rect.yMax, 0));
			float xMin = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x));
			float xMax = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
			float yMin = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y));
			float yMax = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}

		static Drawn Record(string kind, string text, Rect rect)
		{
			Drawn drawn = new Drawn { kind = kind, text = text ?? string.Empty, rect = ToScreen(rect), color = color };
			drawing.Add(drawn);
			return drawn;
		}

		// The pointer in GUI coordinates (y down).
		static Vector2 Pointer
		{
			get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
		}

		static bool ReleasedInside(Rect screenRect)
		{
			return Input.GetMouseButtonUp(0) && screenRect.Contains(Pointer);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			DrawTexture(position, image, ScaleMode.StretchToFill, true, 0);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			DrawTexture(position, image, scaleMode, true, 0);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
			DrawTexture(position, image, scaleMode, alphaBlend, 0);
		}

		/// <summary>
		/// Scale mode, blending and aspect are ignored and the entry keeps the given rect, unlike
		/// Unity, which fits the image into it by the scale mode.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
		{
			Record("texture", image == null ? "(none)" : image.name, position);
		}

		public static void Label(Rect position, string text)
		{
			Record("label", text, position);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("label", text, position);
		}

		public static void Box(Rect position, string text)
		{
			Record("box", text, position);
		}

		/// <summary>
		/// True whenever the mouse is released over the rect, wherever it was pressed; Unity also
		/// needs the press to have started on this button.
		/// </summary>
		public static bool Button(Rect position, string text)
		{
			return ReleasedInside(Record("button", text, position).rect);
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return Button(position, text);
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			Drawn drawn = Record("slider", string.Empty, position);
			Rect area = drawn.rect;
			if ((Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) && area.Contains(Pointer) && area.width > 0)
				value = Mathf.Lerp(leftValue, rightValue, (Pointer.x - area.x) / area.width);
			drawn.value = value;
			return value;
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			Drawn drawn = Record("toggle", text, position);
			if (ReleasedInside(drawn.rect))
				value = !value;
			drawn.value = value ? 1 : 0;
			return value;
		}

		public delegate void WindowFunction(int id);

		// A window that holds the input until it is closed: its frame with the title, and inside it what the function draws.
		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text)
		{
			Record("window", text, clientRect);
			BeginGroup(clientRect);
			func(id);
			EndGroup();
			return clientRect;
		}

		// The scene's enabled GUITexts, which the engine draws (their position is in viewport units).
		internal static void DrawTexts()
		{
			foreach (GUIText guiText in Object.FindObjectsOfType<GUIText>())
				if (guiText.enabled)
					Record("guitext", guiText.text, new Rect(guiText.transform.position.x * Screen.width, (1 - guiText.transform.position.y) * Screen.height, 0, 0));
		}

		public static void BeginGroup(Rect position)
		{
			groups.Push(groupOffset);
			groupOffset += position.position;
		}

		public static void EndGroup()
		{
			groupOffset = groups.Pop();
		}

		/// <summary>
		/// Nothing is clipped and the scroll position comes back unchanged, unlike Unity, where the
		/// scrollbars can change it.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			groups.Push(groupOffset);
			groupOffset += position.position - scrollPosition;
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			groupOffset = groups.Pop();
		}
	}

	// A text on the screen, drawn by the engine while the component is enabled.
	public partial class GUIText : Behaviour
	{
		public string text = string.Empty;
	}
}
