/*
 * Shows a texture as a clickable on-screen icon. Each constructor turns its sizing input into one
 * uniform scale, and Init builds screenRect from the position and the scaled texture size. Update
 * reports a press that starts inside screenRect on the frame it goes down, and OnGUI draws the
 * texture at scale times sizeScalar.
 */
using UnityEngine;
using System;
using System.Linq;

public class Icon
{
	public bool debug;
	public Rect screenRect;
	
	Texture2D texture;
	float screenX;
	float screenY;
	float scale;
	float sizeScalar = 1;
	
	public Icon (Texture2D _texture, float _scale, float _screenX, float _screenY)
	{
		Init (_texture, _scale, _screenX, _screenY);
	}
	
	//for buttons and things where we constrain the size via a box, not just height
	public Icon (Texture2D _texture, float maxWidth, float maxHeight, float _screenX, float _screenY)
	{
		// The ratio that fits the texture in the box becomes the single scale passed to Init, so
		// the icon keeps its proportions.
		float ratio = Utilities.GetAspectRatio (_texture.width, _texture.height, maxWidth, maxHeight);
		
		Init (_texture, ratio, _screenX, _screenY);
	}

	//for buttons given as a screen rect
	public Icon (Texture2D _texture, Rect screenRect)
	{
		float ratio = Utilities.GetAspectRatio (_texture.width, _texture.height, screenRect.size.x, screenRect.size.y);
		Init (_texture, ratio, screenRect.position.x, screenRect.position.y);
	}

	void Init (Texture2D _texture, float _scale, float _screenX, float _screenY)
	{
		texture = _texture;
		scale = _scale;
		screenX = _screenX;
		screenY = _screenY;

		screenRect = new Rect (screenX, screenY, texture.width * scale, texture.height * scale);

		if (texture == null) {
			Debug.Log ("Set the texture in the scene view.");
		}
	}
	
	public bool Update ()
	{
		if (IM.GetInputConsumed (this)) {
			return false;
		}
		
		if (IM.downThisFrame) {
			if (screenRect.Contains (IM.guiPosition)) {
				IM.InputConsumed = true;
				return true;
			}
		}
		
		return false;
	}

	public void OnGUI ()
	{
		// A zero or negative combined scale skips drawing.
		if (scale * sizeScalar > 0) {
			DM.DrawQuad (texture, screenRect.x, screenRect.y, 0, 0, scale * sizeScalar, scale * sizeScalar, Color.white, 0, false, false);
		}
	}
	
	public void SetPosition (Vector3 position)
	{
		screenRect.position = position;
	}
	
	public void SetSizeScalar (float _sizeScalar)
	{
		sizeScalar = _sizeScalar;
		// Keeps the hit area in step with the drawn size, so Update tests the same area that OnGUI
		// draws, while the position stays the same; e.g. a 64 px texture with scale 0.5 and
		// sizeScalar 2 gives a 64 x 64 rect.
		screenRect.size = new Vector2 (texture.width * scale * sizeScalar, texture.height * scale * sizeScalar);
	}
}
