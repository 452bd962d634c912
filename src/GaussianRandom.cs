/*
 * Draws normally distributed numbers using Unity's Random, and produces bell-shaped values inside
 * a range by rejecting draws that fall outside it.
 */
using UnityEngine;

public class GaussianRandom
{
    static float random()
    {
        float u, v, S;

        // Polar method: points in the square are drawn until one lies inside the unit circle but
        // not at its centre. Then u * fac is a standard normal value.
        do
        {
            u = 2.0f * Random.Range(0f, 1f) - 1.0f;
            v = 2.0f * Random.Range(0f, 1f) - 1.0f;
            S = u * u + v * v;
        }
        while (S >= 1.0f || S == 0);

        float fac = Mathf.Sqrt(-2.0f * Mathf.Log(S) / S);
        return u * fac;
    }

    public static float NextGaussian(float mean, float standard_deviation)
    {
        return mean + random() * standard_deviation;
    }

    public static float NextGaussian(float mean, float standard_deviation, float min, float max)
    {
        float x;
        do
        {
            x = NextGaussian(mean, standard_deviation);
        } while (x < min || x > max);

        return x;
    }

    public static float Range(float min, float max)
    {
        // A mean of 0.5 and a deviation of 0.5, truncated to [0, 1], peaks in the middle of the
        // range.
        return min + (max - min) * NextGaussian(0.5f, 0.5f, 0f, 1f);
    }

    public static int Range(int min, int max)
    {
        // The cast truncates: for 0 to 10, a draw of 0.73 gives 7, and max comes back only on a
        // draw of exactly 1.
        return min + (int)((max - min) * NextGaussian(0.5f, 0.5f, 0f, 1f));
    }

    public static float Range(float min, float max, float mean)
    {
        // mean is a fraction of the range, and the deviation is 1 - mean. A mean of 0.8 gives a
        // deviation of 0.2, peaking 80% of the way from min to max.
        return min + (max - min) * NextGaussian(mean, 1f - mean, 0f, 1f);
    }

    public static int Range(int min, int max, float mean)
    {
        return min + (int)((max - min) * NextGaussian(mean, 1f - mean, 0f, 1f));
    }
}
