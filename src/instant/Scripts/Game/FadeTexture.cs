/*
 * Draws a full-screen background color with a texture over it. The texture's alpha fades in or out
 * while the background blends from a start to an end color over fadePeriod seconds. Start begins a
 * fade, OnGUI must be called from the owner's GUI pass to advance and draw it, and Stop hides it.
 * On completion OnGUI fires FadeDone and then the matching fade-in or fade-out callback, and
 * drawing continues at the final colors until Stop.
 */
using UnityEngine;

public class FadeTexture
{
    Texture2D texture;
    Rect textureRect;
    public Color backgroundColorStart = Color.black;
    public Color backgroundColorEnd = Color.black;
    Color textureMaskColor = new Color(1, 1, 1);
    float fadePeriod;
    FadeType fadeType;
    float startTime;
    bool fading; // Used for updating the alpha (also true for first frame when we aren't yet drawing).
    Color backgroundColor;
    ScaleMode scaleMode = ScaleMode.ScaleToFit;
    public bool drawing { get; private set; } // Used for whether or not it is time to draw.
    public float fractionComplete { get; private set; }
    public bool available
    {
        // This is true only once a started fade has finished and Stop has not been called.
        get { return drawing && ! fading; }
    }
    public bool fadingOut
    {
        get { return fading && fadeType == FadeType.FadeOut; }
    }
    public bool fadingIn
    {
        get { return fading && fadeType == FadeType.FadeIn; }
    }

    public FadeTexture(Texture2D _texture, float _fadePeriod)
    {
        textureRect = new Rect(0, 0, _texture.width, _texture.height);
        textureRect = Utilities.AdjustForScreenRes(textureRect);
        // The scaleMode field's default, ScaleToFit, is passed here and in the next constructor.
        Init(_texture, _fadePeriod, textureRect, scaleMode);
    }
    public FadeTexture(Texture2D _texture, float _fadePeriod, Rect _textureRect)
    {
        Init(_texture, _fadePeriod, _textureRect, scaleMode);
    }
    public FadeTexture(Texture2D _texture, float _fadePeriod, Rect _textureRect, ScaleMode _scaleMode)
    {
        Init(_texture, _fadePeriod, _textureRect, _scaleMode);
    }

    private void Init(Texture2D _texture, float _fadePeriod, Rect _textureRect, ScaleMode _scaleMode)
    {
        texture = _texture;
        fadePeriod = _fadePeriod;
        textureRect = _textureRect;
        scaleMode = _scaleMode;
        drawing = false;
    }

    public void SetBackgroundRange(Color _backgroundColorStart, Color _backgroundColorEnd)
    {
        backgroundColorStart = _backgroundColorStart;
        backgroundColorEnd = _backgroundColorEnd;
    }

    // Public methods
    public delegate void FadeDoneDelegate(FadeTexture fade);
    public FadeDoneDelegate FadeDone;

    public delegate void FadeInDoneDelegate(FadeTexture fade);
    public FadeInDoneDelegate FadeInDone;

    public delegate void FadeOutDoneDelegate(FadeTexture fade);
    public FadeOutDoneDelegate FadeOutDone;

    public void Start(FadeType _fadeType)
    {
        fadeType = _fadeType;
        // Start uses Time.time rather than TimeHelper.time, and OnGUI measures the fraction
        // against the same clock.
        startTime = Time.time;
        backgroundColor = backgroundColorStart;
        fading = true;
        drawing = true;
    }

    public void Stop()
    {
        fading = false;
        drawing = false;
    }

    public void OnGUI()
    {
        if (fading)
        {
            // For example, with fadePeriod 2 and 0.5 s elapsed the fraction is 0.25: the
            // background is a quarter of the way to the end color, and texture alpha is 0.25 when
            // fading in or 0.75 when fading out.
            this.fractionComplete = Mathf.Clamp01((Time.time - startTime) / fadePeriod);

            backgroundColor = Color.Lerp(backgroundColorStart, backgroundColorEnd, fractionComplete);
            if (fadeType == FadeType.FadeIn)
                textureMaskColor.a = fractionComplete;
            else
                textureMaskColor.a = 1 - fractionComplete;
        }

        if (drawing)
        {
            DM.DrawUntexturedQuad(0, 0, Screen.width, Screen.height, backgroundColor);
            // GUI.color tints every later GUI draw, so it is restored after the texture to keep
            // the tint from spreading.
            Color backupColor = GUI.color;
            GUI.color = textureMaskColor;
            GUI.DrawTexture(textureRect, texture, scaleMode);
            GUI.color = backupColor;
        }

        // This check comes after drawing, so the final frame is drawn at the full fraction before
        // the callbacks run.
        if (fading && fractionComplete >= 1f)
        {
            fading = false;//Leave fade state
            //Fade done
            if (FadeDone != null) FadeDone(this);
            if (fadeType == FadeType.FadeIn && FadeInDone != null)
                FadeInDone(this);
            else if (fadeType == FadeType.FadeOut && FadeOutDone != null)
                FadeOutDone(this);
        }
    }
}
