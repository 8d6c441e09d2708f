/*
 * Runs the Goertzel recurrence to get the signal power at one frequency, either for each row of a
 * channel-by-sample array or for a single sample array. k is frequency divided by sampleRate and
 * is not rounded to a DFT bin, so any frequency can be probed.
 */
using System;

namespace LORREVEX.Framework.Tools
{
    public class Goertzel
    {
        public static double[] Calculate(double[,] samples, double frequency, double sampleRate)
        {
            int channels = samples.GetLength(0);
            int n = samples.GetLength(1);
            double[] magnitudes = new double[channels];
            double k = frequency / sampleRate;
            // Coefficient 2cos(2πk): for 1000 Hz sampled at 8000 Hz, k = 0.125 and cosine ≈ 1.414.
            double cosine = 2 * Math.Cos(2 * Math.PI * k);

            for (int c = 0; c < channels; c++)
            {
                double q1 = 0;
                double q2 = 0;

                for (int i = 0; i < n; i++)
                {
                    double q0 = samples[c, i] + cosine * q1 - q2;
                    q2 = q1;
                    q1 = q0;
                }
                // Squared magnitude q1² + q2² − coeff·q1·q2, with no square root taken; an empty
                // row gives 0.
                magnitudes[c] = (q2 * q2) + (q1 * q1) - ((cosine * q1) * q2);
            }
            return magnitudes;
        }

        public static double Calculate(double[] samples, double frequency, double sampleRate)
        {
            int n = samples.GetLength(0);

            double k = frequency / sampleRate;
            double cosine = 2 * Math.Cos(2 * Math.PI * k);

            double q1 = 0;
            double q2 = 0;

            for (int i = 0; i < n; i++)
            {
                double q0 = samples[i] + cosine * q1 - q2;
                q2 = q1;
                q1 = q0;
            }

            double magnitude = (q2 * q2) + (q1 * q1) - ((cosine * q1) * q2);

            return magnitude;
        }
    }
}
