/*
 * Shows a centered message window with an OK button. Show sets state Open and IM.AllowInput false;
 * the button calls Hide, which sets state Closed, sets IM.AllowInput true and invokes Closed. The
 * owner must call OnGUI on every GUI pass, and it draws only while Open.
 */
using UnityEngine;

public class ModalDialog {

	const float screenFraction = 0.2f;//Size of the modal dialog as percentage of the screen

	int modalId;

	string text;
	Rect rect;

	public delegate void ClosedDelegate(ModalDialog modalDialog);
	public ClosedDelegate Closed;

	static int modalIdCtr = 0;

	public enum State
	{
		Unopened,
		Open,
		Closed
	}
	public State state {get; private set;}

	public ModalDialog(string _text)
	{
		state = State.Unopened;
		// A static counter gives each dialog its own window id for GUI.ModalWindow.
		modalId = modalIdCtr++;

		text = _text;

		//Position it at the center of the screen
		rect = new Rect(Screen.width/2 - Screen.width*screenFraction/2,
		                Screen.height/2 - Screen.height*screenFraction/2,
		                Screen.width*screenFraction,
		                Screen.height*screenFraction);
	}

	public void Show()
	{
		state = State.Open;
		IM.AllowInput = false;
	}

	public void Hide()
	{
		state = State.Closed;
		IM.AllowInput = true;

		if(Closed != null)
			Closed(this);
	}

	public void OnGUI()
	{
		if(state != State.Open)
			return;

		GUI.ModalWindow (modalId, rect, Draw, "Title");
	}

	void Draw(int _modalId)
	{
		// Coordinates are relative to the window, and screenFraction here also places the label
		// 20% down and sizes the button.
		GUI.Label(new Rect(rect.width*0.05f, rect.height*screenFraction, rect.width*0.9f, rect.height*0.6f),text);
		if(GUI.Button(new Rect(rect.width/2 - rect.width*0.1f,
		                       rect.height-rect.height*0.3f,
		                       rect.width*screenFraction,
		                       rect.height*screenFraction), "OK"))
			Hide ();
	}
}
