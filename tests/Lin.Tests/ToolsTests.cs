/*
 * Tests the signal tools on inputs whose answers can be worked out by hand: pure sine tones, a
 * constant level, an impulse and a pulse train. Tones builds the one-row, channel-by-sample array
 * the tools take, and Row flattens row 0 back into a plain array so results can be searched or
 * compared. Each test checks one tool against expected bins, power ratios or counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREVEX.Framework.Tools;
using Xunit;

namespace Lin.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Each tone is a unit-peak sine, so its RMS is √0.5; with no frequencies every sample is
        /// zero.
        /// </summary>
        private static double[,] Tones(int count, double sampleRate, params double[] frequencies)
        {
            var data = new double[1, count];
            for (int i = 0; i < count; i++)
                data[0, i] = frequencies.Sum(f => Math.Sin(2 * Math.PI * f * i / sampleRate));
            return data;
        }

        /// <summary>
        /// Only channel 0 is read; the width comes from GetLength(1), so it also fits spectra.
        /// </summary>
        private static double[] Row(double[,] data)
        {
            return Enumerable.Range(0, data.GetLength(1)).Select(i => data[0, i]).ToArray();
        }

        [Fact]
        public void Fft_PutsSineRmsAtItsBinAndFindsItsFrequency()
        {
            // 8192 Hz over 1024 points gives 8 Hz per bin, so 1 kHz falls on bin 125.
            bool[] sign;
            var spectrum = FFT.RealFFT(Tones(1024, 8192, 1000), FFTWindow.FFTWindowType.Rectangular, out sign);
            var row = Row(spectrum);

            // 1024 real samples give 512 bins, half the input length.
            Assert.Equal(512, row.Length);
            Assert.Equal(125, Array.IndexOf(row, row.Max()));
            // The bin is expected to hold the tone's RMS, 1/√2 ≈ 0.7071, since 1 kHz lands exactly
            // on bin 125.
            Assert.Equal(Math.Sqrt(0.5), row[125], 6);
            Assert.Equal(1000, FFT.GetBaseFrequency(spectrum, 8192, 10, FFTWindow.FFTWindowType.Rectangular)[0], 3);
        }

        [Fact]
        public void AsyncFft_GivesTheSameSpectrumAndFrequencyAsFft()
        {
            bool[] sign;
            // With tones at 1 and 3 kHz, the base frequency expected below is the lower one, 1000
            // Hz.
            var data = Tones(1024, 8192, 1000, 3000);
            var expected = FFT.RealFFT(data, FFTWindow.FFTWindowType.Hanning, out sign);
            var actual = ASYNCFFT.RealFFT(data, FFTWindow.FFTWindowType.Hanning, out sign);

            // Spectra are compared element by element within 1e-9 through Tolerance.
            Assert.Equal(Row(expected), Row(actual), new Tolerance());
            Assert.Equal(1000, ASYNCFFT.GetBaseFrequency(expected, 8192, 10, FFTWindow.FFTWindowType.Hanning)[0], 3);

            // A constant level has no AC part, although rounding makes RMS² slightly below DC².
            var level = new double[1, 64];
            for (int i = 0; i < 64; i++)
                level[0, i] = 0.7;
            double[] peak, rms, dc, ac, fftAc;
            ASYNCFFT.CalculatePeakValues(level, out peak, out rms, out dc, out ac);
            // Both calls overwrite peak, rms and dc; only the AC outputs are kept apart for the
            // checks.
            FFT.CalculatePeakValues(level, out peak, out rms, out dc, out fftAc);
            // Exact equality: a level of 0.7 in every sample must give an AC of exactly zero.
            Assert.Equal(0.0, ac[0]);
            Assert.Equal(0.0, fftAc[0]);
        }

        private class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-9;
            /// <summary>
            /// A constant hash keeps hashing consistent with a tolerance-based Equals.
            /// </summary>
            public int GetHashCode(double obj) => 0;
        }

        [Fact]
        public void FirLowpass_RemovesHighToneAndKeepsLowTone()
        {
            var fir = new FIR();
            // One lowpass at 1000 Hz, order 101, on a 10 kHz rate.
            fir.Setup(10000, new[] {FilterType.Lowpass}, new[,] {{true}}, new[] {1000.0}, new[] {0.0}, new[] {101}, new[] {0.0}, 1000, FFTWindow.FFTWindowType.Hanning);
            var input = Tones(1000, 10000, 100, 3000);
            var output = Row(fir.Filter(input, false));

            // The 3 kHz tone's Goertzel power must fall below a thousandth of its input power.
            Assert.True(Goertzel.Calculate(output, 3000, 10000) < Goertzel.Calculate(Row(input), 3000, 10000) / 1000);
            // The 100 Hz tone must pass with a power ratio of 1 to two decimals.
            Assert.Equal(1, Goertzel.Calculate(output, 100, 10000) / Goertzel.Calculate(Row(input), 100, 10000), 2);

            // A triangle smoother of order 5 keeps an impulse's peak where it was.
            var smoother = new FIR();
            smoother.Setup(10000, new[] {FilterType.SmoothTriangle}, new[,] {{true}}, new[] {0.0}, new[] {0.0}, new[] {5}, new[] {0.0}, 32, FFTWindow.FFTWindowType.Hanning);
            var impulse = new double[1, 32];
            impulse[0, 10] = 1;
            var smoothed = Row(smoother.Filter(impulse, false));
            Assert.Equal(10, Array.IndexOf(smoothed, smoothed.Max()));
        }

        [Fact]
        public void Goertzel_PowerAtToneFrequencyFarExceedsOtherFrequency()
        {
            var power = Goertzel.Calculate(Tones(1000, 10000, 500), 500, 10000);
            var other = Goertzel.Calculate(Tones(1000, 10000, 500), 1500, 10000);

            // A full-scale tone over N samples gives (N/2)² at its own frequency.
            Assert.Equal(250000, power[0], 0);
            // 1500 Hz fits 150 whole cycles in 1000 samples, so the 500 Hz tone should leave
            // almost no power there.
            Assert.True(other[0] < power[0] / 1e6);
        }

        [Fact]
        public void PwmAnalysis_FindsFrequencyAndDutyCycleFraction()
        {
            // 100 Hz at 100 kHz: 1000 samples a period, high from 500 to 749 (25 %).
            var samples = Enumerable.Range(0, 5000).Select(i => i % 1000 >= 500 && i % 1000 < 750 ? 5.0 : 0.0).ToArray();
            PwmAnalysis.PwmAnalysisResult result;
            double[] pwm;

            Assert.True(PwmAnalysis.AnalyzePwmSignal(100000, samples, out result, false, false, out pwm));
            Assert.True(result.IsValid);
            // 5000 samples hold five rising edges (500, 1500, …, 4500), which bound four whole
            // periods.
            Assert.Equal(4, result.PeriodsCount);
            Assert.Equal(100, result.BaseFrequency, 6);
            // The duty cycle is a fraction, 250/1000 = 0.25, not a percentage.
            Assert.Equal(0.25, result.AverageDutyCycle, 6);
        }
    }
}
