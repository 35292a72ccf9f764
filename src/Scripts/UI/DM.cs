/*
 * Static immediate-mode GUI helpers for drawing text (plain or outlined), textured quads and
 * solid-colour rectangles at an anchor point with rotation. All text calls share one lazily
 * created GUIStyle and reconfigure it on every call. Each draw saves GUI.color and GUI.matrix,
 * multiplies its own transform onto the matrix and restores both afterwards, so callers' GUI state
 * is left unchanged.
 */
using UnityEngine;

public class DM
{
	public enum FontAlignment
	{
		RIGHT_OF_ANCHOR,
		LEFT_OF_ANCHOR,
		CENTERED
	}
	
	private static GUIStyle guiStyle = null;
    
    public static void DrawText(Font font, string text, float x, float y, FontAlignment fontAlignment, Color color, float rotation)
    {
        // -1 falls into the non-positive branch below, giving fontSize 0, which makes Unity use
        // the font's own default size.
        DrawText(font, -1, text, x, y, fontAlignment, color, rotation);
    }
	
	public static void DrawText(Font font, int fontSize, string text, float x, float y, FontAlignment fontAlignment, Color color, float rotation)
	{
		InitGUIStyle();
		
		// An alignment outside the three cases keeps whatever alignment the shared style was left
		// with by the previous call.
		switch(fontAlignment)
		{
			case FontAlignment.RIGHT_OF_ANCHOR :
			{
				guiStyle.alignment = TextAnchor.MiddleLeft;
				break;
			}
			case FontAlignment.LEFT_OF_ANCHOR :
			{
				guiStyle.alignment = TextAnchor.MiddleRight;
				break;
			}
			case FontAlignment.CENTERED :
			{
				guiStyle.alignment = TextAnchor.MiddleCenter;
				break;
			}
			default: break;
		}
		
		guiStyle.normal.textColor = color;
		guiStyle.hover.textColor = color;
		guiStyle.active.textColor = color;
		guiStyle.focused.textColor = color;
		guiStyle.font = font;

        if(fontSize > 0)
        {
            guiStyle.fontSize = fontSize;
        }
        else
        {
            guiStyle.fontSize = 0;
        }
		
		Matrix4x4 oldMatrix = GUI.matrix;
		GUI.matrix *= Matrix4x4.TRS( new Vector3(x, y, 0f), Quaternion.AngleAxis(rotation, Vector3.forward), Vector3.one);
		// A 1x1 rect at the transformed origin, with no wrapping and overflow clipping, lets the
		// text spill from the anchor point. With MiddleLeft alignment it runs to the right of (x,
		// y), and rotation pivots about that point.
		GUI.Label(new Rect(0f, 0f, 1f, 1f), text, guiStyle);
		GUI.matrix = oldMatrix;	
	}

    public static void DrawText_Outlined(Font font, int fontSize, string text, float x, float y, FontAlignment fontAlignment, Color color, float rotation)
    {
        // Four black copies offset by one pixel form the outline, and the coloured text is drawn
        // last so it sits on top.
        DrawText(font, fontSize, text, x, y, fontAlignment, color, rotation);
        DrawText(font, fontSize, text, x + 1f, y, fontAlignment, Color.black, rotation);
        DrawText(font, fontSize, text, x - 1f, y, fontAlignment, Color.black, rotation);
        DrawText(font, fontSize, text, x, y + 1f, fontAlignment, Color.black, rotation);
        DrawText(font, fontSize, text, x, y - 1f, fontAlignment, Color.black, rotation);
        DrawText(font, fontSize, text, x, y, fontAlignment, color, rotation);
    }

	public static Vector2 GetExtent(Font font, int fontSize, string text)
	{
		InitGUIStyle();
		guiStyle.font = font;
		// Unlike DrawText, the size is set as given, so 0 measures at the font's default size.
		guiStyle.fontSize = fontSize;
		return guiStyle.CalcSize(new GUIContent(text));
	}
	
	private static void InitGUIStyle()
	{
		if(guiStyle == null)
		{
			guiStyle = new GUIStyle();
			guiStyle.wordWrap = false;
			guiStyle.clipping = TextClipping.Overflow;
		}
	}
	
	public static void DrawQuad(Texture texture, float x, float y, float xAnchor, float yAnchor, float xScale, float yScale, Color color, float rotation, bool xFlip, bool yFlip)
	{
		Color old = GUI.color;
		Matrix4x4 oldMatrix = GUI.matrix;
		
		GUI.color = color;
		// Translates to (x, y), rotates about it and scales, with a negative factor to flip. The
		// second transform shifts the texture by its anchor so that the anchor point, in texture
		// pixels, lands on (x, y) and acts as the pivot. For example, a 64x64 texture with anchor
		// (32, 32) is centred on (x, y).
		GUI.matrix *= Matrix4x4.TRS( new Vector3(x, y, 0f), Quaternion.AngleAxis(rotation, Vector3.forward), new Vector3(xScale * (xFlip ? -1 : 1), yScale * (yFlip ? -1 : 1), 1f));
		GUI.matrix *= Matrix4x4.TRS( new Vector3(-xAnchor, -yAnchor, 0f), Quaternion.identity, Vector3.one);
		GUI.DrawTexture(new Rect(0f, 0f, texture.width, texture.height), texture, ScaleMode.StretchToFill, true);
		
		GUI.color = old;
		GUI.matrix = oldMatrix;	
	}

	private static Texture2D textureForColoredQuads;

    public static void DrawUntexturedQuad(float x, float y, float w, float h, Color color)
    {
        DrawUntexturedQuad(x, y, w, h, color, 0f);
    }
	
	public static void DrawUntexturedQuad(float x, float y, float w, float h, Color color, float rotation)
	{
		if(textureForColoredQuads == null)
		{
			// A single white pixel is created once and reused. GUI.color tints it, and
			// StretchToFill expands it to w by h.
			textureForColoredQuads = new Texture2D(1, 1);
			textureForColoredQuads.SetPixel(0, 0, Color.white);
			textureForColoredQuads.Apply();
		}
		
		Color old = GUI.color;
		Matrix4x4 oldMatrix = GUI.matrix;
		
		GUI.color = color;
		// Rotation pivots about the rectangle's top-left corner at (x, y).
		GUI.matrix *= Matrix4x4.TRS( new Vector3(x, y, 0f), Quaternion.AngleAxis(rotation, Vector3.forward), Vector3.one);
		GUI.DrawTexture(new Rect(0f, 0f, w, h), textureForColoredQuads, ScaleMode.StretchToFill, true);
		
		GUI.color = old;
		GUI.matrix = oldMatrix;	
	}

}
