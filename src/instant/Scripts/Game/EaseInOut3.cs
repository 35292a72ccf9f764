/*
 * Interpolates a float, Vector3 or Quaternion from a start to an end value over duration seconds
 * (1.5 by default), reshaped by a polynomial curve. The three BeginEasing overloads share one
 * start time, so starting any of them restarts timing for all. The Evaluate methods compute the
 * current value fresh on each call.
 */
using UnityEngine;

public class EaseInOut3
{
    public float startValue_Float;
    public float endValue_Float;
    public Vector3 startValue_Vector3;
    public Vector3 endValue_Vector3;
    public Quaternion startValue_Quaternion;
    public Quaternion endValue_Quaternion;
    public float startTime;
    public float duration;

    /// <summary>
    /// Public copy of the last eased fraction computed by GetLerpT.
    /// </summary>
    public float t01;

    public EaseInOut3()
    {
        startValue_Float = endValue_Float = 0;
        startValue_Vector3 = endValue_Vector3 = Vector3.zero;
        startValue_Quaternion = endValue_Quaternion = Quaternion.identity;
        startTime = 0f;
        duration = 1.5f;
    }

    public void BeginEasing(float startValue, float endValue)
    {
        startValue_Float = startValue;
        endValue_Float = endValue;
        startTime = TimeHelper.time;
    }

    public void BeginEasing(Vector3 startValue, Vector3 endValue)
    {
        startValue_Vector3 = startValue;
        endValue_Vector3 = endValue;
        startTime = TimeHelper.time;
    }

    public void BeginEasing(Quaternion startValue, Quaternion endValue)
    {
        startValue_Quaternion = startValue;
        endValue_Quaternion = endValue;
        startTime = TimeHelper.time;
    }

    public float EvaluateFloat()
    {
        return Mathf.Lerp(startValue_Float, endValue_Float, GetLerpT());
    }

    public Vector3 EvaluateVector3()
    {
        return Vector3.Lerp(startValue_Vector3, endValue_Vector3, GetLerpT());
    }

    public Quaternion EvaluateQuaternion()
    {
        // Once the easing is complete, return the exact end value.
        float t = GetLerpT();
        if (t == 1)
            return endValue_Quaternion;
        else
            return Quaternion.Slerp(startValue_Quaternion, endValue_Quaternion, t);
    }

    // Protected methods

    protected float GetLerpT()
    {
        float t = Mathf.Clamp01((TimeHelper.time - startTime) / duration);
        this.t01 = EvaluateSigmoid(t);
        return this.t01;
    }

    protected float EvaluateSigmoid(float t)
    {
        // The curve maps 0 to 0 and 1 to 1; at t = 0.5 it gives 1 + 0.03125 - 0.1875 = 0.84375, so
        // most of the change happens early.
        return Mathf.Clamp01(1.0f + 2.0f * Mathf.Pow(1.0f - t, 6) - 3.0f * Mathf.Pow(1.0f - t, 4));
    }
}
