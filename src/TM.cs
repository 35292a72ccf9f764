/*
 * Copies the fonts and title texture assigned in the inspector into static fields during Awake so
 * other classes can reach them; the statics stay null until this component's Awake has run.
 */
using UnityEngine;

public class TM : MonoBehaviour
{
	public Font _font_DejaVu_Sans;
	public Font _font_DejaVu_Sans_Bold;
	public Font _font_FreebooterScript;
	public Font _font_GreatVibes;
	public Font _font_Kaushan;
	public Font _font_Mutlu;
	public Texture2D _title;
	
	public static Font font_DejaVu_Sans;
	public static Font font_DejaVu_Sans_Bold;
	public static Font font_FreebooterScript;
	public static Font font_GreatVibes;
	public static Font font_Kaushan;
	public static Font font_Mutlu;
	public static Texture2D title;



	public void Awake()
	{
		font_DejaVu_Sans = _font_DejaVu_Sans;
		font_DejaVu_Sans_Bold = _font_DejaVu_Sans_Bold;
		font_FreebooterScript = _font_FreebooterScript;
		font_GreatVibes = _font_GreatVibes;
		font_Kaushan = _font_Kaushan;
		font_Mutlu = _font_Mutlu;
		title = _title;
	}
}
