/*
 * Runs a clickable button that slides along one axis between an out and an in position, through
 * the states Ejected, Pressing, Pressed and Ejecting. A click seen by ActiveUpdate, or a call to
 * PressButton or EjectButton, sets the in-between state and starts an Animate move whose done
 * callback sets the final state. Each change made through SetState plays the button sound and
 * calls StateChangeCallback. Load, Save and Reset keep the pressed and enabled flags in SavedGame
 * under keys built from the object's transform path. The owner must call ActiveUpdate for clicks
 * and Update each frame to move the animations.
 */
using UnityEngine;

public class ButtonHelper {
  public bool debug;

  public enum State {
    Ejected,
    Pressing,
    Pressed,
    Ejecting
  };
  public delegate void StateChangeDelegate(ButtonHelper buttonHandler, State newState);
  public delegate bool CanActivateDelegate(ButtonHelper buttonHandler);
  public CanActivateDelegate CanActivateCallback;

  public bool allowPressing = true;
  public bool allowEjecting = false;
  public bool enabled = true;
  public bool playSfx = true;

  public int helperId;

  Puzzle puzzle;

  /// <summary>
  /// Used by the constructors that take no period; field initializers run before constructor
  /// bodies, so those pass 0.25 s.
  /// </summary>
  private float animationPeriod = 0.25f;
  /// <summary>
  /// Set before the state changes so StateChangeCallback can tell a click (true) from a PressButton
  /// or EjectButton call (false).
  /// </summary>
  public bool stateChangeInternallyTriggered = false;

  Animate pressedAnimation;
  Animate ejectedAnimation;
  string keyPrefix;

  public ButtonHelper(Puzzle _puzzle, string gameObjectName, Vector3 _axisOfPressage, float _outPosition, float _inPosition, float _animationPeriod, StateChangeDelegate _StateChangeCallback) {
    gameObject = Utilities.LoadGameObject(gameObjectName);
    Utilities.AddBoxCollider(gameObject);

    Init(_puzzle, gameObject, _axisOfPressage, _outPosition, _inPosition, _animationPeriod, _StateChangeCallback);
  }

  public ButtonHelper(Puzzle _puzzle, string gameObjectName, Vector3 _axisOfPressage, float _outPosition, float _inPosition, StateChangeDelegate _StateChangeCallback) {
    gameObject = Utilities.LoadGameObject(gameObjectName);
    Utilities.AddBoxCollider(gameObject);

    Init(_puzzle, gameObject, _axisOfPressage, _outPosition, _inPosition, animationPeriod, _StateChangeCallback);
  }

  public ButtonHelper(Puzzle _puzzle, GameObject _gameObject, Vector3 _axisOfPressage, float _outPosition, float _inPosition, float _animationPeriod, StateChangeDelegate _StateChangeCallback) {
    Init(_puzzle, _gameObject, _axisOfPressage, _outPosition, _inPosition, _animationPeriod, _StateChangeCallback);
  }

  public ButtonHelper(Puzzle _puzzle, GameObject _gameObject, Vector3 _axisOfPressage, float _outPosition, float _inPosition, StateChangeDelegate _StateChangeCallback) {
    Init(_puzzle, _gameObject, _axisOfPressage, _outPosition, _inPosition, animationPeriod, _StateChangeCallback);
  }

  public GameObject gameObject { get; private set; }
  public State state { get; private set; }
  public Vector3 axisOfPressage { get; private set; }
  public float outPosition { get; private set; }
  public float inPosition { get; private set; }
  public StateChangeDelegate StateChangeCallback { get; private set; }

  public bool Pressed {
    get {
      return state == State.Pressed || state == State.Pressing;
    }
  }

  public bool Ejected {
    get {
      return state == State.Ejected || state == State.Ejecting;
    }
  }

  public void Init(Puzzle _puzzle, GameObject _gameObject, Vector3 _axisOfPressage, float _outPosition, float _inPosition, float _animationPeriod, StateChangeDelegate _StateChangeCallback) {
    puzzle = _puzzle;
    gameObject = _gameObject;
    // Stored without sign; the direction comes from the offsets, which are the target position
    // minus the current position along the axis.
    axisOfPressage = Utilities.Abs(_axisOfPressage);
    outPosition = _outPosition;
    inPosition = _inPosition;
    animationPeriod = _animationPeriod;
    StateChangeCallback = _StateChangeCallback;
    // Needs gameObject set first, since the prefix is built from its transform path.
    keyPrefix = GetKeyPrefix();
    state = State.Ejected;

    // Adds the button sound to the object; SetState later plays the object's sound with no clip
    // name.
    AudioManager.instance.AddSfxToGameObject(gameObject, "Button_2", 0.1f);

    CreateAnimations();
  }

  /// <summary>
  /// Jumps straight to the saved position with no animation, sound or StateChangeCallback, because
  /// state is set directly rather than through SetState.
  /// </summary>
  public void Load() {

    bool pressed = SavedGame.Get(puzzle, keyPrefix + "pressed", false);
    if (debug) { Debug.Log("Loading button " + gameObject.name + " pressed = " + pressed); }

    if (pressed) {
      SetButtonPressed();
    } else {
      SetButtonEjected();
    }
    // The current enabled value is the default when nothing was saved.
    enabled = SavedGame.Get(puzzle, keyPrefix + "enabled", enabled);
  }

  public void Save() {
    // A button still moving inward is saved as pressed, so loading puts it at the end of its move.
    bool pressed = (state == State.Pressed || state == State.Pressing);
    if (debug) { Debug.Log("Saving button " + gameObject.name + " pressed = " + pressed); }
    SavedGame.Set(puzzle, keyPrefix + "pressed", pressed);
    SavedGame.Set(puzzle, keyPrefix + "enabled", enabled);
  }

  public void Reset() {
    SavedGame.DeleteKey(puzzle, keyPrefix + "pressed");
    SavedGame.DeleteKey(puzzle, keyPrefix + "enabled");
  }

  public void ActiveUpdate() {
    if (!enabled) { return; }

    // Consumes the click so no other handler acts on it; a click while Ejecting reverses the
    // button, and ejecting by click needs allowEjecting.
    if (IM.ClickedObject == gameObject && !IM.InputConsumed) {
      if (allowPressing && (state == State.Ejecting || state == State.Ejected)) {
        if (CheckCanActivateCallback()) {
          IM.InputConsumed = true;
          PressButton(true);
        }
      } else if (allowEjecting && (state == State.Pressing || state == State.Pressed)) {
        if (CheckCanActivateCallback()) {
          IM.InputConsumed = true;
          EjectButton(true);
        }
      }
    }
  }

  public void Update() {
    pressedAnimation.Update();
    ejectedAnimation.Update();
  }

  private bool CheckCanActivateCallback() {
    return (CanActivateCallback == null || CanActivateCallback(this));
  }

  void CreateAnimations() {
    pressedAnimation = new Animate(gameObject, animationPeriod);
    pressedAnimation.AnimationDone = PressButtonDone;
    ejectedAnimation = new Animate(gameObject, animationPeriod);
    ejectedAnimation.AnimationDone = EjectButtonDone;
  }

  public void PressButton() {
    // Ignored when already pressed or moving in, so a repeat call doesn't restart the move or fire
    // the callback again.
    if (state == State.Pressing || state == State.Pressed) { return; }
    PressButton(false);
  }

  void PressButton(bool internallyTriggered) {
    // Stops the opposite move so two translations don't run together; the offset is taken from the
    // current position, so a reversal covers only the remaining distance.
    ejectedAnimation.Stop();
    stateChangeInternallyTriggered = internallyTriggered;
    SetState(State.Pressing);
    pressedAnimation.Translate(GetPressOffset());
    pressedAnimation.Start();
  }

  public void EjectButton() {
    if (state == State.Ejecting || state == State.Ejected) { return; }
    EjectButton(false);
  }

  void EjectButton(bool internallyTriggered) {
    pressedAnimation.Stop();
    stateChangeInternallyTriggered = internallyTriggered;
    SetState(State.Ejecting);
    ejectedAnimation.Translate(GetEjectOffset());
    ejectedAnimation.Start();
  }

  Vector3 GetEjectOffset() {
    float currentValue = Utilities.GetVectorValue(gameObject.transform.localPosition, axisOfPressage);
    float offset = outPosition - currentValue;
    return axisOfPressage * offset;
  }

  /// <summary>
  /// Example: if the position read along the axis is -0.02 and inPosition is -0.05, the offset is
  /// -0.03 times the axis.
  /// </summary>
  Vector3 GetPressOffset() {
    float currentValue = Utilities.GetVectorValue(gameObject.transform.localPosition, axisOfPressage);
    float offset = inPosition - currentValue;
    return axisOfPressage * offset;
  }

  /// <summary>
  /// Called by the press Animate when its move ends.
  /// </summary>
  void PressButtonDone(Animate animation) {
    SetState(State.Pressed);
  }

  void EjectButtonDone(Animate animation) {
    SetState(State.Ejected);
  }

  string GetKeyPrefix() {
    return Utilities.GetPath(gameObject.transform) + " Button Handler";
  }

  void SetState(State newState) {
    state = newState;
    // The sound plays only when a move starts, not when it arrives.
    if (playSfx) {
      if (state == State.Pressing || state == State.Ejecting) {
        AudioManager.instance.Play(gameObject);
      }
    }

    if (StateChangeCallback != null) {
      StateChangeCallback(this, newState);
    }
  }

  void SetButtonEjected() {
    gameObject.transform.Translate(GetEjectOffset());
    state = State.Ejected;
  }

  void SetButtonPressed() {
    if (debug) {
      Debug.Log("Using press offset of " + GetPressOffset().ToString("G4") + " to init button pressed");
    }
    gameObject.transform.Translate(GetPressOffset());
    state = State.Pressed;
    if (debug) {
      Debug.Log("After setting pressed, final local position of " + gameObject.name + " is " + gameObject.transform.localPosition.ToString("G4"));
    }
  }
}
