/*
 * Shows a centered, resolution-scaled picture loaded from Resources with a red close icon on its
 * top-right corner. Show makes the icon modal through IM; Update, once the icon reports a click,
 * hides the callout, clears the modal and calls CalloutClosedCallback. OnGUI draws both only while
 * showing, and showedOnce stays true after the first Show.
 */
using UnityEngine;

public class Callout {
  public delegate void CalloutClosed(Callout callout);
  public CalloutClosed CalloutClosedCallback;

  private string textureName;
  private Texture2D texture;
  private Rect calloutRect;
  private float calloutSizeMultiplier = 2f;

  private Icon closeIcon;
  private float closeIconSize = 100f;

  public bool showing { get; private set; }
  public bool showedOnce { get; private set; }

  public Callout(string _textureName) {
    showing = false;
    showedOnce = false;

    textureName = _textureName;
    texture = Resources.Load<Texture2D>("From Evralia/Callouts/" + textureName);
    calloutRect = new Rect(-1, -1, texture.width, texture.height);
    calloutRect.size = Utilities.AdjustForScreenRes(calloutRect.size) * calloutSizeMultiplier;
    calloutRect.position = new Vector2(Screen.width / 2 - calloutRect.size.x / 2f, Screen.height / 2 - calloutRect.size.y / 2f);

    Rect closeIconRect = new Rect(-1, -1, closeIconSize, closeIconSize);
    closeIconRect.size = Utilities.AdjustForScreenRes(closeIconRect.size);
    // Centers the icon on the callout's top-right corner: half an icon left of the right edge and
    // half an icon above the top edge.
    closeIconRect.position = new Vector2(Screen.width / 2 + calloutRect.size.x / 2f - closeIconRect.size.x / 2f, Screen.height / 2 - calloutRect.size.y / 2f - closeIconRect.size.y / 2f);
    closeIcon = new Icon(Resources.Load<Texture2D>("From Evralia/Icons/X/x, red"), closeIconRect);
  }

  public void Update() {
    if (showing && closeIcon.Update()) {
      showing = false;
      IM.SetModal(false, closeIcon);

      if (CalloutClosedCallback != null) {
        CalloutClosedCallback(this);
      }
    }
  }

  public void OnGUI() {
    if (showing) {
      GUI.DrawTexture(calloutRect, texture);
      closeIcon.OnGUI();
    }
  }

  public void Show() {
    IM.SetModal(true, closeIcon);
    showing = true;
    showedOnce = true;
  }
}
