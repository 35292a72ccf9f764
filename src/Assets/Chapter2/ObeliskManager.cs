using UnityEngine;
using System.Collections.Generic;

// The obelisk's stages: the panels its big window and its slider window show (a sideways swipe on a window's panel turns
// the window to its next panel), the cubbies that the slider window's sliders move (a swipe while turning is held moves
// them), the glyphs on its sides, and the puzzles on its top, shown only from the angles they can be seen from.
public class ObeliskManager
{
	public enum Panel { RoverKeyPanel, Ruzzle2Panel, EightButtonPanel, PersonKeyPanel, RoverCamPanel, FourKeyPanel }
	public enum CubbyPuzzles { EightButtonCubby, PersonKeyCubby, FourKeyCubby }

	const float cubbyMovePeriod = 1f;
	const float minSwipe = 0.05f;	// of the screen: less is a tap

	// the panels of each window, in the order the window turns through them
	Panel[][] windows = new Panel[][] {
		new Panel[] { Panel.Ruzzle2Panel, Panel.RoverCamPanel, Panel.RoverKeyPanel },
		new Panel[] { Panel.FourKeyPanel, Panel.EightButtonPanel, Panel.PersonKeyPanel },
	};
	const int bigWindow = 0;
	const int sliderWindow = 1;
	Panel[] windowPanels = new Panel[] { Panel.Ruzzle2Panel, Panel.FourKeyPanel };
	Panel panel = Panel.Ruzzle2Panel;

	public GameObject[] glyphs;
	/// <summary>
	/// (1, 1) is the middle of the 3 x 3 grid.
	/// </summary>
	public int CubbyX = 1;
	public int CubbyY = 1;

	Dictionary<Panel, GameObject> panels = new Dictionary<Panel, GameObject>();
	Dictionary<CubbyPuzzles, Cubby> cubbies = new Dictionary<CubbyPuzzles, Cubby>();
	List<GameObject> topPuzzles = new List<GameObject>();
	List<Vector2> topPuzzleAngles = new List<Vector2>();

	bool windowTurningAllowed = true;
	bool windowSlidersAllowed = true;
	GameObject swipedPanel;
	Animate cubbyAnimation = new Animate();
	Vector3 obeliskCenter;

	public void Start()
	{
		obeliskCenter = Utilities.LoadGameObject("Obelisk Base").transform.position;
		Transform glyphParent = Utilities.LoadGameObject("Glyphs").transform;
		glyphs = new GameObject[glyphParent.childCount];
		for (int i = 0; i < glyphs.Length; i++)
			glyphs[i] = glyphParent.GetChild(i).gameObject;
	}

	public void Update()
	{
		cubbyAnimation.Update();

		// A press is taken only when it lands on the shown panel of either window, or on one of
		// its parts. The big window is tested first, so it wins if both match. Marking the input
		// consumed keeps other handlers from acting on the same press.
		if (IM.downThisFrame && !IM.InputConsumed && IM.ClickedObject != null && (OnPanel(bigWindow) || OnPanel(sliderWindow)))
		{
			swipedPanel = OnPanel(bigWindow) ? WindowPanel(bigWindow) : WindowPanel(sliderWindow);
			IM.InputConsumed = true;
		}
		else if (swipedPanel != null && IM.upThisFrame)
		{
			IM.InputConsumed = true;
			// At release, only a panel that is still the big window's shown panel counts as the
			// big window. Any other stored panel counts as the slider window.
			int window = swipedPanel == WindowPanel(bigWindow) ? bigWindow : sliderWindow;
			Vector3 swipe = IM.deltaPositionTotalScaled;
			swipedPanel = null;
			bool across = Mathf.Abs(swipe.x) > Mathf.Abs(swipe.y);
			// A swipe of at least minSwipe that is more sideways than vertical turns the window. A
			// leftward swipe steps forward through the window's order. Slides happen only on the
			// slider window and only while turning is off. A swipe with equal x and y counts as
			// vertical.
			if (swipe.magnitude >= minSwipe && across && windowTurningAllowed)
				TurnWindow(window, swipe.x < 0 ? 1 : -1);
			else if (swipe.magnitude >= minSwipe && window == sliderWindow && windowSlidersAllowed && !windowTurningAllowed)
				Slide(across ? (swipe.x > 0 ? 1 : -1) : 0, across ? 0 : (swipe.y > 0 ? 1 : -1));
		}

		// the top's puzzles are shown only from the side they face
		Vector3 fromCenter = Camera.main.transform.position - obeliskCenter;
		// Degrees around the obelisk in the ground plane, from -180 to 180. The camera on the -z
		// side gives 0 and on the +x side gives 90, since Atan2(1, 0) = 90. Ranges given to
		// AddTopPuzzle use this scale, so a range crossing 180 needs two entries.
		float angle = Mathf.Atan2(fromCenter.x, -fromCenter.z) * Mathf.Rad2Deg;
		Dictionary<GameObject, bool> shown = new Dictionary<GameObject, bool>();
		for (int i = 0; i < topPuzzles.Count; i++)
			shown[topPuzzles[i]] = (shown.ContainsKey(topPuzzles[i]) && shown[topPuzzles[i]]) || (angle >= topPuzzleAngles[i].x && angle <= topPuzzleAngles[i].y);
		foreach (KeyValuePair<GameObject, bool> entry in shown)
			entry.Key.SetActive(entry.Value);
	}

	public void Load()
	{
		// Defaults are each window's first panel, and the current panel defaults to the big
		// window's panel. Panels are saved as ints, so reordering the Panel enum changes what old
		// saves load.
		windowPanels[bigWindow] = (Panel)SavedGame.Get("ObeliskBigWindowPanel", (int)windows[bigWindow][0]);
		windowPanels[sliderWindow] = (Panel)SavedGame.Get("ObeliskSliderWindowPanel", (int)windows[sliderWindow][0]);
		panel = (Panel)SavedGame.Get("ObeliskPanel", (int)windowPanels[bigWindow]);
		CubbyX = SavedGame.Get("ObeliskCubbyX", 1);
		CubbyY = SavedGame.Get("ObeliskCubbyY", 1);
		foreach (Cubby cubby in cubbies.Values)
			cubby.Load();
		ShowWindowPanels();
	}

	public void Save()
	{
		SavedGame.Set("ObeliskBigWindowPanel", (int)windowPanels[bigWindow]);
		SavedGame.Set("ObeliskSliderWindowPanel", (int)windowPanels[sliderWindow]);
		SavedGame.Set("ObeliskPanel", (int)panel);
		SavedGame.Set("ObeliskCubbyX", CubbyX);
		SavedGame.Set("ObeliskCubbyY", CubbyY);
		foreach (Cubby cubby in cubbies.Values)
			cubby.Save();
	}

	public void Reset()
	{
		SavedGame.DeleteKey("ObeliskBigWindowPanel");
		SavedGame.DeleteKey("ObeliskSliderWindowPanel");
		SavedGame.DeleteKey("ObeliskPanel");
		SavedGame.DeleteKey("ObeliskCubbyX");
		SavedGame.DeleteKey("ObeliskCubbyY");
		foreach (Cubby cubby in cubbies.Values)
			cubby.Reset();
	}

	public void AddTopPuzzle(GameObject puzzle, float minAngle, float maxAngle)
	{
		topPuzzles.Add(puzzle);
		topPuzzleAngles.Add(new Vector2(minAngle, maxAngle));
	}

	public void RegisterPuzzle(Panel panel, Puzzle puzzle, GameObject panelGameObject)
	{
		// The first registration of a panel wins, and later ones are ignored.
		if (panels.ContainsKey(panel))
			return;
		panels[panel] = panelGameObject;
		Utilities.AddBoxCollider(panelGameObject);
	}

	public void RegisterCubby(CubbyPuzzles cubby, Puzzle puzzle, GameObject cubbyGameObject)
	{
		// Passes obeliskCenter as it stands at this call; Start sets it.
		cubbies[cubby] = new Cubby(puzzle, cubbyGameObject, obeliskCenter);
	}

	public Panel GetPanel()
	{
		return panel;
	}

	public Panel GetBigWindowPanel()
	{
		return windowPanels[bigWindow];
	}

	public Panel GetSliderWindowPanel()
	{
		return windowPanels[sliderWindow];
	}

	public void SetWindowPanel(Panel _panel)
	{
		// Any panel not in the big window's list is taken as the slider window's. The panel also
		// becomes the current panel.
		int window = System.Array.IndexOf(windows[bigWindow], _panel) >= 0 ? bigWindow : sliderWindow;
		windowPanels[window] = panel = _panel;
		ShowWindowPanels();
	}

	public void SetCubby(CubbyPuzzles cubby, int x, int y)
	{
		CubbyX = x;
		CubbyY = y;
		// The grid position is stored even when this cubby is not registered.
		if (cubbies.ContainsKey(cubby))
			cubbies[cubby].SetCubbyPosition(x, y);
	}

	// slide the cubby to (x, y) and tell done once it is there
	public void MoveToCubby(CubbyPuzzles cubby, int x, int y, Animate.AnimationDoneDelegate done)
	{
		// The old pose is kept and SetCubby snaps the cubby to its target so the animation can
		// take that target as its end. The old pose is then put back, so the cubby slides from old
		// to new. A running cubby move stops, because Update only drives the newest animation.
		Transform cubbyTransform = cubbies[cubby].gameObject.transform;
		Vector3 position = cubbyTransform.localPosition;
		Quaternion rotation = cubbyTransform.localRotation;
		SetCubby(cubby, x, y);
		cubbyAnimation = new Animate(cubbyTransform.gameObject, cubbyMovePeriod);
		cubbyAnimation.SetPosition(cubbyTransform.localPosition);
		cubbyAnimation.SetRotation(cubbyTransform.localRotation);
		cubbyAnimation.AnimationDone = done;
		cubbyTransform.localPosition = position;
		cubbyTransform.localRotation = rotation;
		cubbyAnimation.Start();
	}

	public void AllowWindowTurning(bool allow)
	{
		windowTurningAllowed = allow;
	}

	public void AllowWindowSliders(bool allow)
	{
		windowSlidersAllowed = allow;
	}

	public void DisableAllBasePuzzles()
	{
		foreach (GameObject panelGameObject in panels.Values)
			panelGameObject.SetActive(false);
	}

	GameObject WindowPanel(int window)
	{
		// Null when the window's panel was never registered, which makes OnPanel false.
		return panels.ContainsKey(windowPanels[window]) ? panels[windowPanels[window]] : null;
	}

	// whether the pointer went down on the window's panel or one of its parts
	bool OnPanel(int window)
	{
		return WindowPanel(window) != null && IM.ClickedObject.transform.IsChildOf(WindowPanel(window).transform);
	}

	void TurnWindow(int window, int step)
	{
		Panel[] windowOrder = windows[window];
		int index = System.Array.IndexOf(windowOrder, windowPanels[window]);
		// Adding Length before the modulo keeps the index non-negative. For index 0, step -1 and 3
		// panels, (0 - 1 + 3) % 3 = 2.
		SetWindowPanel(windowOrder[(index + step + windowOrder.Length) % windowOrder.Length]);
	}

	// the sliders move the slider window's cubby one place on the 3 x 3 grid
	void Slide(int x, int y)
	{
		// Clamped to 0..2, so a swipe at an edge leaves the cubby in place. Only a cubby whose
		// object is the slider window's shown panel moves.
		CubbyX = Mathf.Clamp(CubbyX + x, 0, 2);
		CubbyY = Mathf.Clamp(CubbyY + y, 0, 2);
		foreach (Cubby cubby in cubbies.Values)
			if (cubby.gameObject == WindowPanel(sliderWindow))
				cubby.SetCubbyPosition(CubbyX, CubbyY);
	}

	// each window shows its panel; the window's other panels are out of sight
	void ShowWindowPanels()
	{
		// This also turns back on panels that DisableAllBasePuzzles hid.
		foreach (KeyValuePair<Panel, GameObject> entry in panels)
			entry.Value.SetActive(entry.Key == windowPanels[bigWindow] || entry.Key == windowPanels[sliderWindow]);
	}
}
