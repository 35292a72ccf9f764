/*
 * Static easing curves that map an input, mostly between 0 and 1, to an output for animation. Some
 * pin the ends at 0 and 1, and others swing out through 1 and -1 and back.
 */
using UnityEngine;
/*
	Easings
*/
public class Functions
{
    public static float e = Constants.e;

    // Linear
    public static float Linear(float x)
    {
        return x;
    }

    public static float Cubed(float x)
    {
        return x * x * x;
    }

    public static float FifthPower(float x)
    {
        return x * x * x * x * x;
    }

    public static float Sine01(float x)
    {
        // A half sine wave shifted up: 0 gives 0, 0.5 gives 0.5 and 1 gives 1.
        return Mathf.Sin(x * Mathf.PI - Mathf.PI / 2) / 2 + 0.5f;
    }

    // Smoothstep
    public static float EaseInOut(float x)
    {
        // Clamped smoothstep, 3x^2 - 2x^3, so x = 0.25 gives 0.15625.
        if (x >= 1)
            return 1.0f;

        if (x <= 0)
            return 0;

        return x * x * (3 - 2 * x);
    }

    public static float EaseInOut_Gradual(float x)
    {
        // Not clamped. Its slope and curvature are both zero at 0 and 1, and x = 0.5 gives 0.5.
        return 6 * Mathf.Pow(x, 5) - 15 * Mathf.Pow(x, 4) + 10 * Mathf.Pow(x, 3);
    }

    public static float Sigmoid(float x)
    {
        return Sigmoid(x, 1);
    }

    public static float Sigmoid(float x, float scalar)
    {
        // The ends are returned exactly. Elsewhere the curve is centered on x = 0.5, where the
        // exponent is 0 and the result is 0.5.
        if (x == 0.0f)
            return 0;

        if (x == 1.0f)
            return 1.0f;

        return 1 / (1 + Mathf.Pow(e, (-(x - 0.5f) * 12f * scalar)));
    }

    public static float KevinsSpecialty(float x)
    {
        // Runs from 0 at x = 0 to 1 at x = 1 and gives 0.84375 at x = 0.5.
        return 1 + 2 * Mathf.Pow(1 - x, 6) - 3 * Mathf.Pow(1 - x, 4);
    }

    public static float KevinsSpecialtyDerivative(float x)
    {
        // The exact derivative of the curve above, written in terms of (x - 1); it is 0 at both
        // ends.
        return 12 * Mathf.Pow(x - 1, 5) - 12 * Mathf.Pow(x - 1, 3);
    }

    public static float Sine010(float x)
    {
        // A full sine period lifted into the range 0 to 1: 0 at both ends and 1 at x = 0.5.
        return (Mathf.Sin(2 * x * Mathf.PI - Mathf.PI / 2) + 1) / 2;
    }

    public static float HeartbeatStiff(float x)
    {
        float timeAdjustment = -0.5f;//The y interval for the first rising point
        float stiffnessAdjustment = 5.2f;//The steepness of the first rising point
        float exponent = 6f;//The strength of the final value root
        float frequencyAdjustment = 0.58f;//This moves forward everything at all points

        // Zero at x = 0.5 and odd around that point, because the numerator changes sign there
        // while the sixth-power denominator does not.
        return stiffnessAdjustment * (x + timeAdjustment) / (Mathf.Pow(stiffnessAdjustment * (x + timeAdjustment), exponent) + frequencyAdjustment);
    }

    public static float HeartbeatSineQuarterHalfQuarter(float x)
    {
        // The pieces join up: 0 rises to 1 by x = 0.25, falls through 0 at x = 0.5 to -1 at x =
        // 0.75, and returns to 0 at x = 1.
        if (x < 0.25f)
            return Mathf.Sin(4 * x * Mathf.PI - Mathf.PI / 2) / 2 + 0.5f;
        else if (x < 0.75f)
            return -Mathf.Sin(2 * x * Mathf.PI + Mathf.PI);
        else
            return -Mathf.Sin(4 * x * Mathf.PI - Mathf.PI / 2) / 2 - 0.5f;
    }

    public static float HeartbeatSineThirds(float x)
    {
        // The same 0, 1, -1, 0 shape split into equal thirds.
        if (x < 1f / 3f)
            return Mathf.Sin(3 * x * Mathf.PI - Mathf.PI / 2) / 2 + 0.5f;
        else if (x < 2f / 3f)
            return -Mathf.Sin(3 * x * Mathf.PI + Mathf.PI / 2);
        else
            return Mathf.Sin(3 * x * Mathf.PI - Mathf.PI / 2) / 2 - 0.5f;
    }

    public static float SineCustomRange(float x, float maxY)
    {
        return Mathf.Sin(x * Mathf.PI - Mathf.PI / 2) / 2 * maxY + maxY / 2;
    }

    public static float UnderAndOvershoot(float x, float overshoot, float relativeEndingHeight, float underAndOvershootFraction)
    {
        x = Mathf.Clamp01(x);

        float underAmount = -overshoot / 2;
        float halfRelativeEndingHeight = relativeEndingHeight / 2;

        // Three pieces. The curve dips from 0 to -overshoot by underAndOvershootFraction, then
        // rises to relativeEndingHeight + overshoot by one minus that fraction, then settles at
        // relativeEndingHeight. With 0.2, 1 and 0.2 the values are 0, -0.2, 1.2 and 1. The
        // fraction must stay below 0.5.
        if (x < underAndOvershootFraction)
        {
            return underAmount * (Mathf.Sin((x / underAndOvershootFraction - 0.5f) * Mathf.PI) + 1);
        }
        else if (x < (1 - underAndOvershootFraction))
        {
            float returnValue = Mathf.Sin(1 / (1 - 2 * underAndOvershootFraction) * (x - 0.5f) * Mathf.PI) * (halfRelativeEndingHeight + overshoot) + halfRelativeEndingHeight;
            Debug.Log("When x = " + x + ", value is " + returnValue);
            return returnValue;
        }
        else
        {
            return underAmount * (Mathf.Sin((1 / underAndOvershootFraction * (x - 1) + 0.5f) * Mathf.PI) - 1) + relativeEndingHeight;
        }
    }
}
