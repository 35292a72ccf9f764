/*
 * Keeps 20 text lines that other code fills and that are drawn on screen each GUI frame, each line
 * stamped with TimeHelper.time to four decimals. Log writes a chosen slot, Slog appends like a
 * scrolling log, Clear blanks every slot, and DoFrame_OnGUI draws the non-empty ones.
 */
using UnityEngine;

public class GUIDebug
{
	static string[] lines = null;

	static void Init ()
	{
		if (lines == null) {
			lines = new string[20];
		}
	}
	
	public static void Clear ()
	{
		Init ();
		for (int i = 0; i < lines.Length; i++) {
			lines [i] = string.Empty;
		}
	}

	public static void Log (string text)
	{
		Log (text, 0);
	}
	
	public static void Log (string text, int lineNumber)
	{
		Init ();
		if (lineNumber < lines.Length) {
			lines [lineNumber] = text + " - " + TimeHelper.time.ToString ("F4");
		}
	}

	static int idxSlog = 0;
	
	public static void Slog (string text)
	{
		Init ();
		if (idxSlog >= lines.Length) {
			for (int i = 0; i < lines.Length - 1; i++) {
				lines [i] = lines [i + 1];
			}
			idxSlog = lines.Length - 1;
		}
		lines [idxSlog] = text + " - " + TimeHelper.time.ToString ("F4");
		idxSlog++;
	}
	
	public static void DoFrame_OnGUI ()
	{
		Init ();
		for (int i = 0; i < lines.Length; i++) {
			if (!string.IsNullOrEmpty (lines [i])) {
				DM.DrawText_Outlined (TM.font_DejaVu_Sans, 16, lines [i], 10, 20 + i * 20, DM.FontAlignment.RIGHT_OF_ANCHOR, Color.white, 0f);
			}
		}
	}
}
