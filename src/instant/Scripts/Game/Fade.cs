/*
 * Draws a full-screen color overlay whose alpha changes over time and reports progress through
 * optional delegates. A fade does nothing until Start, and OnGUI must then be called on every GUI
 * pass to advance and draw it. FadeUpdate runs on each pass until FadeDone fires. A FadeIn holds
 * full color for the wait time, then clears and stops itself. A FadeOut darkens, fires FadeDone
 * after the wait, and keeps drawing until Stop is called.
 */
using UnityEngine;

public class Fade
{
    public enum FadeState {
        FadingToColor,
        Waiting,
        FadingFromColor
    };

    public delegate void FadeDoneDelegate(Fade fade);
    public FadeDoneDelegate FadeDone;

    public delegate void FadeStartDelegate(Fade fade);
    public FadeStartDelegate FadeStart;

    public delegate void FadeUpdateDelegate(Fade fade);
    public FadeUpdateDelegate FadeUpdate;

    public FadeState fadeState;
    public float fadeStartFraction;
    public float fadeEndFraction;
    public float fadeFractionDone = 1;

    protected Color color;

    protected float duration;
    protected float durationOfFadeInOut;
    protected float startTime;

    // Used by the fade-type constructor.
    private float fadeDuration;
    private float waitDuration;
    private FadeType fadeType;

    /// <summary>
    /// This starts as true so FadeUpdate is not called before the first Start. It also limits
    /// FadeDone to one call per run.
    /// </summary>
    bool calledFadeDoneDelegate = true;

    public Fade(Color _color, float _duration, float _durationOfFadeInOut, bool startOutAlreadyFadedToColor)
    {
        fadeState = FadeState.FadingToColor;
        if (startOutAlreadyFadedToColor)
            fadeState = FadeState.Waiting;
        color = _color;
        duration = _duration;
        durationOfFadeInOut = _durationOfFadeInOut;

        done = true;
        fadeFractionDone = 0;
    }

    //
    //New fade constructor.
    //
    public Fade(Color _color, float _fadeDuration, float _waitDuration, FadeType _fadeType)
    {
        color = _color;
        fadeDuration = _fadeDuration;
        waitDuration = _waitDuration;
        fadeType = _fadeType;

        done = true;
        fadeFractionDone = 0;

        // These are the start and end alpha of the eased curve: 0 to 1 for FadeOut and 1 to 0 for
        // FadeIn.
        if (fadeType == FadeType.FadeOut)
        {
            fadeStartFraction = 0;
            fadeEndFraction = 1;
        }
        else
        {
            fadeStartFraction = 1;
            fadeEndFraction = 0;
        }
    }

    public bool done { get; private set; }

    public void Start()
    {
        done = false;
        calledFadeDoneDelegate = false;
        startTime = Time.time;
        fadeFractionDone = 0;
        if (FadeStart != null)
            FadeStart(this);
    }

    public void Stop()
    {
        done = true;
    }

    public void OnGUI()
    {
        if (done)
            return;
        
        float timeNow = Time.time;
        
        if (fadeType == FadeType.FadeIn)
        {
            if (timeNow < startTime + waitDuration)
            {
                color.a = 1;
            }
            else
            {
                // With waitDuration 0.5 and fadeDuration 1, one second after Start the fraction is
                // 0.5 and the eased alpha is 0.5.
                fadeFractionDone = Mathf.Clamp01((timeNow - (startTime + waitDuration)) / fadeDuration);
                color.a = AnimationCurve.EaseInOut(0f, fadeStartFraction, 1f, fadeEndFraction).Evaluate(fadeFractionDone);
                // The curve returns its end value of 0 at fraction 1, so this fires once the full
                // fade duration has passed.
                if (done == false && color.a == 0)
                {
                    calledFadeDoneDelegate = true;
                    if (FadeDone != null) FadeDone(this);
                    Stop();
                }
            }
        }
        else//FadeType.FadeOut
        {
            fadeFractionDone = Mathf.Clamp01((timeNow - startTime) / fadeDuration);
            color.a = AnimationCurve.EaseInOut(0f, fadeStartFraction, 1f, fadeEndFraction).Evaluate(fadeFractionDone);
            
            // FadeDone fires once the fade and the wait have both passed. The overlay stays at
            // full alpha afterward.
            if (calledFadeDoneDelegate == false && timeNow > startTime + fadeDuration + waitDuration)
            {
                calledFadeDoneDelegate = true;
                if (FadeDone != null) FadeDone(this);
            }
        }

        DM.DrawUntexturedQuad(0, 0, Screen.width, Screen.height, color);

        if (calledFadeDoneDelegate == false && FadeUpdate != null)
        {
            FadeUpdate(this);
        }
    }
}

public enum FadeType
{
    FadeIn,
    FadeOut
}
