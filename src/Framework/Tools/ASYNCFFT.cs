/*
 * Measures multi-channel sample blocks held as [channel, sample] arrays: a windowed power-of-two
 * FFT that yields RMS-scaled magnitude bins, a fundamental-frequency estimate and a harmonic,
 * noise and DC breakdown taken from such bins, min/max/RMS/DC/AC statistics, and square-wave edge
 * timing. Each public measurement allocates its result arrays, starts one asynchronous delegate
 * per channel through an Invoke helper and waits on every handle before returning. The per-channel
 * workers share those arrays without locking because each writes only its own channel's row or
 * element. FFTAverage, AdjustBufferValues and FFTSmooth work on finished results, the first two
 * carrying history between calls in a List the caller keeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LORREVEX.Framework.Interface;

namespace LORREVEX.Framework.Tools
{
    public static class ASYNCFFT
    {
        #region [整理]实信号FFT
        /// <summary>
        /// Only the first fftCalcSize samples are used, the largest power of two not above
        /// dataCount: for 1000 samples Log2 is about 9.97, truncated to 9, so 512 samples are
        /// transformed, complexData holds 1024 interleaved re/im values and each channel gets 256
        /// magnitude bins. sign receives, per channel, whether the real part of the windowed DC bin
        /// is zero or positive.
        /// </summary>
        public static double[,] RealFFT(double[,] realData, FFTWindow.FFTWindowType windowType, out bool[] sign)
        {
            int channelCount = realData.GetLength(0);
            int dataCount = realData.GetLength(1);
            int fftCalcSize = 1 << (int)Math.Log(dataCount, 2);
            int fftLength = fftCalcSize * 2; // 由于是实信号，需要转换成复信号，仅需要将内存提高两倍，不需要对原始数据补零
            double[,] complexData = new double[channelCount, fftLength];
            // Only bins below half the transform length are kept; the worker folds the power of
            // each mirrored upper-half bin into its lower-half partner.
            double[,] realFFT = new double[channelCount, fftLength / 4];
            bool[] sign2 = new bool[channelCount];
            // complexData is scratch space with one row per channel and is dropped once the
            // magnitudes have been taken from it.
            System.Threading.WaitHandle[] waitHandles = new System.Threading.WaitHandle[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                waitHandles[i] = InvokeRealFFT(realData, fftCalcSize, fftLength, i, windowType, complexData, realFFT, sign2);
            }
            for (int i = 0; i < channelCount; i++)
            {
                // Blocking on every handle is what makes the returned arrays complete; returning
                // earlier would hand back rows still being written.
                waitHandles[i].WaitOne();
            }

            sign = sign2;
            return realFFT;
        }
        #endregion

        #region [整理]FFT的RMS值及基波
        /// <summary>
        /// data holds magnitude bins whose squares add up to power, in RealFFT's layout, and
        /// frequency holds one fundamental per channel in Hz; window is the tolerance in Hz around
        /// each harmonic and maxFrequency the band limit, 0 meaning none. Every output is an
        /// absolute RMS value, not a ratio to the fundamental.
        /// </summary>
        public static double[] GetRMS(double[,] data, double[] frequency, double sampleRate, double window, out double[] rmsBase, out double[] thdAll, out double[] thdEven, out double[] thdOdd, out double[] noise, out double[] noiseTHD, out double[] dc, out double[] ac, double maxFrequency)
        {
            int channelCount = data.GetLength(0);
            int dataCount = data.GetLength(1);
            double[] rms = new double[channelCount];
            thdAll = new double[channelCount];
            thdEven = new double[channelCount];
            thdOdd = new double[channelCount];
            rmsBase = new double[channelCount];
            noise = new double[channelCount];
            noiseTHD = new double[channelCount];
            dc = new double[channelCount];
            ac = new double[channelCount];

            WaitHandle[] waitHandles = new WaitHandle[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                waitHandles[i] = InvokeGetRMS(data, i, frequency, window, dataCount, sampleRate, thdAll, thdOdd,
                    thdEven, rmsBase, noise, noiseTHD, dc, ac, rms, maxFrequency);
            }
            for (int i = 0; i < channelCount; i++)
            {
                waitHandles[i].WaitOne();
            }

            return rms;
        }
        #endregion

        #region 求基频
        public static double[] GetBaseFrequency(double[,] data, double sampleRate, double window, FFTWindow.FFTWindowType fftWindowType)
        {
            int channelCount = data.GetLength(0);
            int dataCount = data.GetLength(1);
            double[] frequency = new double[channelCount];
            int dcw;
            // dcw is the highest bin index the search ignores, so DC leaking through the window's
            // main lobe is not taken for the fundamental; windows with wider main lobes skip more
            // bins. Any other window type throws.
            switch (fftWindowType)
            {
                case FFTWindow.FFTWindowType.Rectangular:
                    dcw = 1;
                    break;
                case FFTWindow.FFTWindowType.Hanning:
                    dcw = 2;
                    break;
                case FFTWindow.FFTWindowType.Hamming:
                    dcw = 2;
                    break;
                case FFTWindow.FFTWindowType.Blackman:
                    dcw = 3;
                    break;
                case FFTWindow.FFTWindowType.Nuttall:
                    dcw = 3;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Converts the Hz tolerance into bins using the spacing sampleRate / (2·dataCount):
            // with 48000 Hz, 256 bins and window 100 Hz, 100·512/48000 ≈ 1.07 rounds to 1 and is
            // raised to the minimum of 2.
            int calcWindowSize = Math.Max(2, Convert.ToInt32(Math.Round(window * 2.0 * dataCount / sampleRate)));
            // Pass 1 of the search sums energy over 2·2+1 = 5 neighbouring bins to find the peak
            // region.
            int searchWindowSize = 2;
            WaitHandle[] waitHandles = new WaitHandle[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                waitHandles[i] = InvokeGetBaseFrequency(data, searchWindowSize, dataCount, sampleRate, i, calcWindowSize, dcw, frequency);
            }
            for (int i = 0; i < channelCount; i++)
            {
                waitHandles[i].WaitOne();
            }
            return frequency;
        }
        #endregion

        #region 峰峰值
        /// <summary>
        /// Results are per channel over the whole row: peak is max−min, rms the root mean square,
        /// dc the mean and ac the RMS with the DC part removed. The worker accumulates into rms and
        /// dc, which relies on these arrays being freshly allocated here as zeros.
        /// </summary>
        public static void CalculatePeakValues(double[,] data, out double[] peak, out double[] rms, out double[] dc, out double[] ac, out double[] min, out double[] max)
        {
            int channelCount = data.GetLength(0);
            int dataCount = data.GetLength(1);
            min = new double[channelCount];
            max = new double[channelCount];
            rms = new double[channelCount];
            dc = new double[channelCount];
            ac = new double[channelCount];
            peak = new double[channelCount];
            WaitHandle[] waitHandles = new WaitHandle[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                waitHandles[i] = InvokeCalculatePeakValues(data, i, min, max, dataCount, rms, dc, peak, ac);
            }
            for (int i = 0; i < channelCount; i++)
            {
                waitHandles[i].WaitOne();
            }
        }
        #endregion

        #region 方波
        /// <summary>
        /// min, max and ptop are per-channel inputs of the kind CalculatePeakValues returns as min,
        /// max and peak; lowerThreshold and upperThreshold are fractions of ptop above min. Times
        /// come back in milliseconds; with sampleRate not positive no worker runs and every output
        /// stays 0.
        /// </summary>
        public static void CalculateSquareSignalParameters(double sampleRate, double[,] data, double[] min, double[] max, double[] ptop,
            out double[] riseTime, out double[] fallTime, out double[] highTime, out double[] lowTime, double lowerThreshold, double upperThreshold, out double[] dutyCycle)
        {
            int channelCount = data.GetLength(0);
            int dataCount = data.GetLength(1);
            riseTime = new double[channelCount];
            fallTime = new double[channelCount];
            highTime = new double[channelCount];
            lowTime = new double[channelCount];
            dutyCycle = new double[channelCount];
            if (sampleRate > 0)
            {
                WaitHandle[] waitHandles = new WaitHandle[channelCount];
                for (int i = 0; i < channelCount; i++)
                {
                    waitHandles[i] = InvokeCalculateSquareSignalParameters(data, sampleRate, i, max, min, ptop, lowerThreshold, upperThreshold, dataCount, highTime, lowTime, fallTime, riseTime, dutyCycle);
                }
                for (int i = 0; i < channelCount; i++)
                {
                    waitHandles[i].WaitOne();
                }
            }
        }
        #endregion

        #region 以下为结构化调用方式
        /// <summary>
        /// Each Invoke helper wraps one call of the matching private worker in a VoidDelegate,
        /// starts it with BeginInvoke and returns only the wait handle that signals completion; the
        /// public methods block on these handles.
        /// </summary>
        private static WaitHandle InvokeCalculateSquareSignalParameters(double[,] data, double sampleRate, int channelIndex, double[] max, double[] min, double[] ptop, double lowerThreshold, double upperThreshold, int dataCount, double[] highTime, double[] lowTime, double[] fallTime, double[] riseTime, double[] dutyCycle)
        {
            return new VoidDelegate(
                delegate
                {
                    CalculateSquareSignalParameters(data, sampleRate, channelIndex, max, min, ptop, lowerThreshold, upperThreshold, dataCount, highTime, lowTime, fallTime, riseTime, dutyCycle);
                }).BeginInvoke(null, null).AsyncWaitHandle;
        }

        private static WaitHandle InvokeCalculatePeakValues(double[,] data, int channelIndex, double[] min, double[] max,
            int dataCount, double[] rms, double[] dc, double[] peak, double[] ac)
        {
            return new VoidDelegate(
                delegate
                {
                    CalculatePeakValues(data, channelIndex, min, max, dataCount, rms, dc, peak, ac);
                }).BeginInvoke(null, null).AsyncWaitHandle;
        }

        /// <summary>
        /// Parameter names follow the worker, not the caller: fftLength receives the sample count
        /// fftCalcSize and complexDataCount the interleaved length, twice that.
        /// </summary>
        private static WaitHandle InvokeRealFFT(double[,] realData, int fftLength, int complexDataCount, int channelIndex,
            FFTWindow.FFTWindowType windowType, double[,] complexData, double[,] realFFT, bool[] signt)
        {
            return new VoidDelegate(
                delegate
                {
                    RealFFT(realData, fftLength, complexDataCount, channelIndex, windowType, complexData, realFFT, signt);
                }).BeginInvoke(null, null).AsyncWaitHandle;
        }

        private static WaitHandle InvokeGetRMS(double[,] data, int i, double[] frequency, double window,
            int dataCount, double sampleRate, double[] thdAll, double[] thdOdd, double[] thdEven, double[] rmsBase,
            double[] noise, double[] noiseTHD, double[] dc, double[] ac, double[] rms, double maxFrequency)
        {
            return new VoidDelegate(
                delegate
                {
                    GetRMS(data, i, frequency, window, dataCount, sampleRate, thdAll,
                        thdOdd, thdEven, rmsBase, noise, noiseTHD, dc, ac, rms, maxFrequency);
                }).BeginInvoke(null, null).AsyncWaitHandle;
        }

        private static WaitHandle InvokeGetBaseFrequency(double[,] data, int searchWindowSize, int dataCount,
            double sampleRate, int channelIndex, int calcWindowSize, int dcw, double[] frequency)
        {
            return new VoidDelegate(
                delegate
                {
                    GetBaseFrequency(data, searchWindowSize, dataCount, sampleRate,
                        channelIndex, calcWindowSize, dcw, frequency);
                }).BeginInvoke(null, null).AsyncWaitHandle;
        }
        #endregion

        #region 以下为实际实现函数
        /// <summary>
        /// Windows and transforms one channel in place in complexData, where complex value m sits
        /// at 2m (real) and 2m+1 (imaginary), fftLength is the sample count N and complexDataCount
        /// is 2N. It runs an in-place radix-2 FFT, bit-reversal first and butterflies after, then
        /// writes N/2 RMS-scaled magnitudes into realFFT.
        /// </summary>
        private static void RealFFT(double[,] realData, int fftLength, int complexDataCount, int channelIndex,
            FFTWindow.FFTWindowType windowType, double[,] complexData, double[,] realFFT, bool[] sign)
        {

            // Only the first N samples of the row are read; samples past N are dropped, not
            // averaged in.
            for (int i = 0; i < fftLength; i++)
            {
                // 拷贝并处理每个通道
                double vell = realData[channelIndex, i];
                // The Hanning, Hamming and Blackman formulas have a constant term of 1, so the
                // window averages 1 over the N points and a steady component keeps its level; the
                // Nuttall formula keeps its own scale and is adjusted only through alfa below.
                switch (windowType)
                {
                    case FFTWindow.FFTWindowType.Hanning:
                        complexData[channelIndex, 2 * i] = vell * (1.0 - Math.Cos(2 * Math.PI * i / fftLength));
                        break;
                    case FFTWindow.FFTWindowType.Hamming:
                        complexData[channelIndex, 2 * i] = vell * (1.0 - 0.8518518518518519 * Math.Cos(2 * Math.PI * i / fftLength));
                        break;
                    case FFTWindow.FFTWindowType.Blackman:
                        complexData[channelIndex, 2 * i] = vell * (1.0 - 1.1904761904761905 * Math.Cos(2 * Math.PI * i / fftLength) + 0.19047619047619047 * Math.Cos(4 * Math.PI * i / fftLength));
                        break;
                    case FFTWindow.FFTWindowType.Rectangular:
                        complexData[channelIndex, 2 * i] = vell;
                        break;
                    case FFTWindow.FFTWindowType.Nuttall:
                        complexData[channelIndex, 2 * i] = vell * (0.355768 - 0.487396 * Math.Cos(2 * Math.PI * i / fftLength) + 0.144232 * Math.Cos(4 * Math.PI * i / fftLength) - 0.012604 * Math.Cos(6 * Math.PI * i / fftLength));
                        break;
                }
                // The input is real, so every imaginary part starts at zero.
                complexData[channelIndex, 2 * i + 1] = 0.0;
            }

            // Normal Order Bit Reversal
            int j = 0, k;
            // j is the bit-reversed partner of i, both counted in interleaved doubles, so re/im
            // pairs move together. The loop walks only the first half; when j also lies in the
            // first half, the mirrored pair at 2N−(i+2) and 2N−(j+2) is swapped too, covering the
            // second half. For N = 8 (16 doubles) it visits i = 0, 2, 4, 6 with j = 0, 8, 4, 12
            // and swaps complex values 1↔4 and 3↔6.
            for (int i = 0; i < (complexDataCount >> 1); i += 2) // special case [0]
            {
                if (j > i)
                {
                    double temp;
                    temp = complexData[channelIndex, j];
                    complexData[channelIndex, j] = complexData[channelIndex, i];
                    complexData[channelIndex, i] = temp;
                    temp = complexData[channelIndex, j + 1];
                    complexData[channelIndex, j + 1] = complexData[channelIndex, i + 1];
                    complexData[channelIndex, i + 1] = temp;

                    // Mirror data
                    if ((j >> 1) < (complexDataCount >> 2))
                    {
                        temp = complexData[channelIndex, (complexDataCount - (i + 2))];
                        complexData[channelIndex, (complexDataCount - (i + 2))] = complexData[channelIndex, (complexDataCount - (j + 2))];
                        complexData[channelIndex, (complexDataCount - (j + 2))] = temp;
                        temp = complexData[channelIndex, (complexDataCount - (i + 2)) + 1];
                        complexData[channelIndex, (complexDataCount - (i + 2)) + 1] = complexData[channelIndex, (complexDataCount - (j + 2)) + 1];
                        complexData[channelIndex, (complexDataCount - (j + 2)) + 1] = temp;
                    }
                }
                // Find next BitReversed "j"
                for (k = (complexDataCount >> 1); k >= 2 && k <= j; k >>= 1) { j -= k; }
                j += k;
            }
            // end special case [0]

            // FFT Calculator
            int le = 2, le2;
            double sr, si, ur, ui, tr, ti;
            // le is the distance between butterfly partners in doubles, starting at one complex
            // value and doubling each pass until it spans the whole array, log2 N passes in all.
            for (int i = 0; complexDataCount > le; i++)
            {
                le2 = le << 1;
                // The twiddle step angle θ is π per complex span, 2π/le in double units. ur =
                // −2·sin²(θ/2) equals cos θ − 1 and ui = sin θ, so the update below multiplies
                // (sr, si) by (cos θ, sin θ) while losing less precision than adding cos θ
                // directly.
                sr = 1.0 * (2.0 * Math.PI / le);
                ur = Math.Sin(0.5 * sr);
                ur = -2.0 * ur * ur;
                ui = Math.Sin(sr);

                // The twiddle factor starts at 1 + 0i for the first offset in each block.
                sr = 1.0;
                si = 0.0;
                // j walks the odd 1-based positions, one per complex offset inside a block of span
                // le; ip−1 is a real slot, ip its imaginary slot, and ip + le the partner one span
                // further on.
                for (j = 1; j < le; j += 2)
                {
                    for (int ip = j; ip <= complexDataCount; ip += le2)
                    {
                        int temp1 = ip + le;
                        // Butterfly: the partner is multiplied by the twiddle, then subtracted
                        // into the partner slot before being added into the first slot, so both
                        // results use the old first value.
                        tr = sr * complexData[channelIndex, temp1 - 1] - si * complexData[channelIndex, temp1];
                        ti = sr * complexData[channelIndex, temp1] + si * complexData[channelIndex, temp1 - 1];
                        complexData[channelIndex, temp1 - 1] = complexData[channelIndex, ip - 1] - tr;
                        complexData[channelIndex, temp1] = complexData[channelIndex, ip] - ti;
                        complexData[channelIndex, ip - 1] += tr;
                        complexData[channelIndex, ip] += ti;
                    }
                    // Advances the twiddle by θ with the recurrence w += w·(ur + i·ui).
                    tr = sr * ur - si * ui + sr;
                    si = si * ur + sr * ui + si;
                    sr = tr;
                }
                le = le2;
            }

            // Get the power^2 from the complex numbers (moving down)
            int halfFFTLenth = complexDataCount / 4;
            // 窗系数矫正
            double alfa = 0;
            // alfa scales every output bin by a per-window constant; the rectangular window uses
            // 1, leaving its bins unchanged.
            switch (windowType)
            {
                case FFTWindow.FFTWindowType.Hanning:
                    alfa = Math.Sqrt(8.0 / 3.0) / 2;
                    break;
                case FFTWindow.FFTWindowType.Hamming:
                    alfa = 0.8566034682170328;
                    break;
                case FFTWindow.FFTWindowType.Blackman:
                    alfa = 0.7609994465068397;
                    break;
                case FFTWindow.FFTWindowType.Rectangular:
                    alfa = 1;
                    break;
                case FFTWindow.FFTWindowType.Nuttall:
                    alfa = 1.977083323356548;
                    break;
            }
            // n is the sample count N; dividing by it undoes the summation the transform performs.
            int n = complexDataCount / 2;
            // DC
            double re = complexData[channelIndex, 0];
            double im = complexData[channelIndex, 1];
            // Bin 0 is the DC term and has no mirror, so it is |X0|/N·alfa: a constant 2.0 under
            // the rectangular window gives 2·N/N = 2.
            realFFT[channelIndex, 0] = Math.Sqrt(re * re + im * im) / n * alfa;
            // Bins 1 to N/2−1 add the power of X[i] and its mirror X[N−i], whose real part sits at
            // 2N − 2i; the Nyquist bin N/2 is not output. For real input both magnitudes match, so
            // a rectangular-windowed sine of amplitude A on bin i gives √2·(A·N/2)/N = A/√2, its
            // RMS value: for N = 8 and A = 1, √(16+16)/8 ≈ 0.707.
            for (int i = 1; i < halfFFTLenth; i++)
            {
                int indexi = 2 * i;
                double reN = complexData[channelIndex, indexi];
                double imN = complexData[channelIndex, indexi + 1];
                double reMinusN = complexData[channelIndex, (complexDataCount - indexi)];
                double imMinusN = complexData[channelIndex, (complexDataCount - indexi + 1)];
                double eNorme = Math.Sqrt(reN * reN + imN * imN + reMinusN * reMinusN + imMinusN * imMinusN) / n;
                realFFT[channelIndex, i] = eNorme * alfa;
            }
            // re still holds the real part of the DC bin, so sign reports whether the windowed sum
            // of the samples is zero or positive.
            sign[channelIndex] = re >= 0;
        }

        /// <summary>
        /// Sorts every bin of one channel into DC, fundamental, even harmonics, odd harmonics,
        /// in-band noise or out-of-band, adding squared magnitudes, then takes square roots so each
        /// output is the combined RMS of its group.
        /// </summary>
        private static void GetRMS(double[,] data, int channelIndex, double[] frequency, double window,
            int dataCount, double sampleRate, double[] thdAll, double[] thdOdd, double[] thdEven, double[] rmsBase,
            double[] noise, double[] noiseTHD, double[] dc, double[] ac, double[] rms, double maxFrequency)
        {
            double rms0 = 0; // Base Frequency
            double rms1 = 0; // Even
            double rms2 = 0; // Odd
            double rms3 = 0; // Noise
            double rms4 = 0; // DC
            double rms5 = 0; // Out
            // A fundamental at or below the tolerance, including the 0 that GetBaseFrequency
            // reports when it finds no peak, makes every bin count as DC.
            if (frequency[channelIndex] > window)
            {
                // 统计所有基频
                for (int i = 0; i < dataCount; i++)
                {
                    // dataCount here is the bin count, so the spacing is sampleRate/(2·dataCount):
                    // 48000 Hz over 256 bins gives 93.75 Hz per bin.
                    double f = i * (sampleRate / (2.0 * dataCount));
                    double n = f / frequency[channelIndex];  // N次谐波
                    // Math.Round rounds halves to the even integer by default, so a bin exactly
                    // between harmonics 2 and 3 (n = 2.5) is measured against harmonic 2.
                    double hn = Math.Round(n); // 四舍五入的值
                    double d = Math.Abs(n - hn);
                    double value1 = data[channelIndex, i];
                    double value = value1 * value1;
                    // d·f0 is the distance in Hz from the nearest harmonic: with f0 = 1000 Hz,
                    // window 50 Hz and f = 2031.25 Hz, n = 2.03125, the distance is 31.25 Hz and
                    // the bin counts as even harmonic 2; at f = 2093.75 Hz it is 93.75 Hz away and
                    // counts as noise.
                    if (d * frequency[channelIndex] <= window) // in window
                    {
                        int hni = Convert.ToInt32(hn);
                        switch (hni)
                        {
                            // Harmonic 0 means the bin lies within the tolerance of 0 Hz and is
                            // counted as DC; it and the fundamental ignore maxFrequency.
                            case 0:
                                rms4 += value;
                                break;
                            case 1:
                                rms0 += value;
                                break;
                            default:
                                if (hni % 2 == 0) // even
                                {
                                    // Harmonics above maxFrequency go to the out-of-band sum
                                    // instead, which only ac and rms include.
                                    if (maxFrequency == 0 || f <= maxFrequency)
                                    {
                                        rms1 += value;
                                    }
                                    else
                                    {
                                        rms5 += value;
                                    }
                                }
                                else // odd
                                {
                                    if (maxFrequency == 0 || f <= maxFrequency)
                                    {
                                        rms2 += value;
                                    }
                                    else
                                    {
                                        rms5 += value;
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Bins between harmonics are noise inside the band and out-of-band above
                        // it.
                        if (maxFrequency == 0 || f <= maxFrequency)
                        {
                            rms3 += value;
                        }
                        else
                        {
                            rms5 += value;
                        }
                    }
                }

            }
            else
            {
                // With no usable fundamental the whole spectrum is summed as DC, so dc equals rms
                // and ac is 0.
                for (int i = 0; i < dataCount; i++)
                {
                    double value1 = data[channelIndex, i];
                    rms4 += value1 * value1;
                }
            }
            // 统计结果
            thdAll[channelIndex] = Math.Sqrt((rms1 + rms2));
            // These values, and thdAll above, are absolute RMS values of in-band harmonics from 2
            // upward, not ratios to rmsBase; noiseTHD adds in-band noise to them, ac leaves out
            // only the DC group and rms includes every bin.
            thdOdd[channelIndex] = Math.Sqrt(rms2);
            thdEven[channelIndex] = Math.Sqrt(rms1);
            rmsBase[channelIndex] = Math.Sqrt(rms0);
            noise[channelIndex] = Math.Sqrt(rms3);
            noiseTHD[channelIndex] = Math.Sqrt(rms3 + rms1 + rms2);
            dc[channelIndex] = Math.Sqrt(rms4);
            ac[channelIndex] = Math.Sqrt(rms1 + rms2 + rms3 + rms0 + rms5);
            rms[channelIndex] = Math.Sqrt(rms1 + rms2 + rms3 + rms4 + rms0 + rms5);
        }

        /// <summary>
        /// Scans one channel with the States machine until it has passed one full low and one full
        /// high interval, or the row ends, recording sample indices at threshold crossings; the
        /// times are index differences converted to milliseconds.
        /// </summary>
        private static void CalculateSquareSignalParameters(double[,] data, double sampleRate, int channelIndex, double[] max, double[] min, double[] ptop, double lowerThreshold, double upperThreshold, int dataCount, double[] highTime, double[] lowTime, double[] fallTime, double[] riseTime, double[] dutyCycle)
        {
            States state = States.Unknown;
            // rmsLow is the midpoint between max and min, the 50% level at which high and low
            // durations are measured.
            double rmsLow = (max[channelIndex] + min[channelIndex]) / 2;
            // Thresholds are fractions of the peak-to-peak span above min: min 0, ptop 5,
            // fractions 0.1 and 0.9 give 0.5 and 4.5, with the midpoint at 2.5.
            double threshLow = min[channelIndex] + ptop[channelIndex] * lowerThreshold;
            double threshHigh = min[channelIndex] + ptop[channelIndex] * upperThreshold;
            int index_FirstEdgeFallingEnd = 0;
            int index_FirstEdgeRisingEnd = 0;
            int index_SecondEdgeFallingEnd = 0;
            int index_SecondEdgeRisingEnd = 0;
            int index_FirstEdgeFallingBegin = 0;
            int index_FirstEdgeRisingBegin = 0;
            int index_FirstPhaseLow = 0;
            int index_FirstPhaseHigh = 0;
            // Stops as soon as Ready is reached, so only the first full cycle after the start is
            // measured.
            for (int i = 0; i < dataCount && state != States.Ready; i++)
            {
                double dTemp = data[channelIndex, i];
                // Inside each state the checks run in order and a later one overrides an earlier
                // one, so a sample that jumps past all levels at once lands in the furthest state
                // and records every index on the way at that sample.
                switch (state)
                {
                    // Samples between the thresholds are ignored until the signal is clearly high
                    // or low, which picks one of the two mirrored paths.
                    case States.Unknown:
                        if (dTemp > threshHigh)
                        {
                            state = States.StartWithHigh;
                        }
                        else if (dTemp < threshLow)
                        {
                            state = States.StartWithLow;
                        }
                        break;
                    // High-start path: falling edge (below upper, below mid, below lower), low
                    // phase, rising edge, high phase, then a falling edge to Ready.
                    case States.StartWithHigh:
                        if (dTemp < threshHigh)
                        {
                            index_FirstEdgeFallingBegin = i;
                            state = States.FirstEdgeFallingBegin;
                        }
                        if (dTemp < rmsLow)
                        {
                            index_FirstEdgeFallingEnd = i;
                            state = States.FirstEdgeFallingEnd;
                        }
                        if (dTemp < threshLow)
                        {
                            index_FirstPhaseLow = i;
                            state = States.FirstPhaseLow;
                        }
                        break;
                    // Low-start path, the mirror image: rising edge, high phase, falling edge, low
                    // phase, then a rising edge to Ready.
                    case States.StartWithLow:
                        if (dTemp > threshLow)
                        {
                            index_FirstEdgeRisingBegin = i;
                            state = States.FirstEdgeRisingBegin;
                        }
                        if (dTemp > rmsLow)
                        {
                            index_FirstEdgeRisingEnd = i;
                            state = States.FirstEdgeRisingEnd;
                        }
                        if (dTemp > threshHigh)
                        {
                            index_FirstPhaseHigh = i;
                            state = States.FirstPhaseHigh;
                        }
                        break;
                    case States.FirstEdgeFallingBegin:
                        // Climbing back above the upper threshold before reaching the lower one
                        // returns to the previous phase, so a partial dip is not taken as an edge.
                        if (dTemp > threshHigh)
                        {
                            state = States.StartWithHigh;
                        }
                        if (dTemp < rmsLow)
                        {
                            index_FirstEdgeFallingEnd = i;
                            state = States.FirstEdgeFallingEnd;
                        }
                        if (dTemp < threshLow)
                        {
                            index_FirstPhaseLow = i;
                            state = States.FirstPhaseLow;
                        }
                        break;
                    case States.FirstEdgeFallingEnd:
                        if (dTemp > threshHigh)
                        {
                            state = States.StartWithHigh;
                        }
                        if (dTemp < threshLow)
                        {
                            index_FirstPhaseLow = i;
                            state = States.FirstPhaseLow;
                        }
                        break;
                    case States.FirstEdgeRisingBegin:
                        if (dTemp < threshLow)
                        {
                            state = States.StartWithLow;
                        }
                        if (dTemp > rmsLow)
                        {
                            index_FirstEdgeRisingEnd = i;
                            state = States.FirstEdgeRisingEnd;
                        }
                        if (dTemp > threshHigh)
                        {
                            index_FirstPhaseHigh = i;
                            state = States.FirstPhaseHigh;
                        }
                        break;
                    case States.FirstEdgeRisingEnd:
                        if (dTemp < threshLow)
                        {
                            state = States.StartWithLow;
                        }
                        if (dTemp > threshHigh)
                        {
                            index_FirstPhaseHigh = i;
                            state = States.FirstPhaseHigh;
                        }
                        break;
                    case States.FirstPhaseHigh:
                        if (dTemp < threshHigh)
                        {
                            index_FirstEdgeFallingBegin = i;
                            state = States.SecondEdgeFallingBegin;
                        }
                        if (dTemp < rmsLow)
                        {
                            // The falling mid crossing after a high phase both closes the high
                            // interval and opens the low one, so it feeds highTime through
                            // index_SecondEdgeFallingEnd and lowTime through
                            // index_FirstEdgeFallingEnd.
                            index_FirstEdgeFallingEnd = index_SecondEdgeFallingEnd = i;
                            state = States.SecondEdgeFallingEnd;
                        }
                        if (dTemp < threshLow)
                        {
                            index_FirstPhaseLow = i;
                            state = States.SecondPhaseLow;
                        }
                        break;
                    case States.FirstPhaseLow:
                        if (dTemp > threshLow)
                        {
                            index_FirstEdgeRisingBegin = i;
                            state = States.SecondEdgeRisingBegin;
                        }
                        if (dTemp > rmsLow)
                        {
                            // Likewise the rising mid crossing after a low phase closes the low
                            // interval and opens the high one, feeding both index variables.
                            index_FirstEdgeRisingEnd = index_SecondEdgeRisingEnd = i;
                            state = States.SecondEdgeRisingEnd;
                        }
                        if (dTemp > threshHigh)
                        {
                            index_FirstPhaseHigh = i;
                            state = States.SecondPhaseHigh;
                        }
                        break;
                    case States.SecondEdgeFallingBegin:
                        if (dTemp > threshHigh)
                        {
                            state = States.FirstPhaseHigh;
                        }
                        if (dTemp < rmsLow)
                        {
                            index_FirstEdgeFallingEnd = index_SecondEdgeFallingEnd = i;
                            state = States.SecondEdgeFallingEnd;
                        }
                        if (dTemp < threshLow)
                        {
                            index_FirstPhaseLow = i;
                            state = States.SecondPhaseLow;
                        }
                        break;
                    case States.SecondEdgeFallingEnd:
                        if (dTemp > threshHigh)
                        {
                            state = States.FirstPhaseHigh;
                        }
                        if (dTemp < threshLow)
                        {
                            index_FirstPhaseLow = i;
                            state = States.SecondPhaseLow;
                        }
                        break;
                    case States.SecondEdgeRisingBegin:
                        if (dTemp < threshLow)
                        {
                            state = States.FirstPhaseLow;
                        }
                        if (dTemp > rmsLow)
                        {
                            index_FirstEdgeRisingEnd = index_SecondEdgeRisingEnd = i;
                            state = States.SecondEdgeRisingEnd;
                        }
                        if (dTemp > threshHigh)
                        {
                            index_FirstPhaseHigh = i;
                            state = States.SecondPhaseHigh;
                        }
                        break;
                    case States.SecondEdgeRisingEnd:
                        if (dTemp < threshLow)
                        {
                            state = States.FirstPhaseLow;
                        }
                        if (dTemp > threshHigh)
                        {
                            index_FirstPhaseHigh = i;
                            state = States.SecondPhaseHigh;
                        }
                        break;
                    // The falling mid crossing here closes the high interval of the high-start
                    // path, and dropping below the lower threshold ends the scan; no begin index
                    // is kept because only the first edges give fall and rise times.
                    case States.SecondPhaseHigh:
                        if (dTemp < threshHigh)
                        {
                            state = States.ThirdEdgeFallingBegin;
                        }
                        if (dTemp < rmsLow)
                        {
                            index_SecondEdgeFallingEnd = i;
                            state = States.ThirdEdgeFallingEnd;
                        }
                        if (dTemp < threshLow)
                        {
                            state = States.Ready;
                        }
                        break;
                    case States.SecondPhaseLow:
                        if (dTemp > threshLow)
                        {
                            state = States.ThirdEdgeRisingBegin;
                        }
                        if (dTemp > rmsLow)
                        {
                            index_SecondEdgeRisingEnd = i;
                            state = States.ThirdEdgeRisingEnd;
                        }
                        if (dTemp > threshHigh)
                        {
                            state = States.Ready;
                        }
                        break;
                    case States.ThirdEdgeFallingBegin:
                        if (dTemp > threshHigh)
                        {
                            state = States.SecondPhaseHigh;
                        }
                        if (dTemp < rmsLow)
                        {
                            index_SecondEdgeFallingEnd = i;
                            state = States.ThirdEdgeFallingEnd;
                        }
                        if (dTemp < threshLow)
                        {
                            state = States.Ready;
                        }
                        break;
                    case States.ThirdEdgeFallingEnd:
                        if (dTemp > threshHigh)
                        {
                            state = States.SecondPhaseHigh;
                        }
                        if (dTemp < threshLow)
                        {
                            state = States.Ready;
                        }
                        break;
                    case States.ThirdEdgeRisingBegin:
                        if (dTemp < threshLow)
                        {
                            state = States.SecondPhaseLow;
                        }
                        if (dTemp > rmsLow)
                        {
                            index_SecondEdgeRisingEnd = i;
                            state = States.ThirdEdgeRisingEnd;
                        }
                        if (dTemp > threshHigh)
                        {
                            state = States.Ready;
                        }
                        break;
                    case States.ThirdEdgeRisingEnd:
                        if (dTemp < threshLow)
                        {
                            state = States.SecondPhaseLow;
                        }
                        if (dTemp > threshHigh)
                        {
                            state = States.Ready;
                        }
                        break;
                }
            }
            // Each result is written only when its end index lies after its start index, so a row
            // that ends before an edge is found leaves that output at 0. A high interval from a
            // mid crossing at sample 100 to one at sample 600 at 100 kHz is 500/100000·1000 = 5
            // ms.
            if (index_SecondEdgeFallingEnd > index_FirstEdgeRisingEnd) // TH = TSEF - TFER
            {
                highTime[channelIndex] = (index_SecondEdgeFallingEnd - index_FirstEdgeRisingEnd) / sampleRate*1000;
            }
            if (index_SecondEdgeRisingEnd > index_FirstEdgeFallingEnd) // TL = TSER - TFEF
            {
                lowTime[channelIndex] = (index_SecondEdgeRisingEnd - index_FirstEdgeFallingEnd) / sampleRate*1000;
            }
            // Fall and rise times run from leaving one threshold to passing the other, for the
            // first falling and first rising edge only.
            if (index_FirstPhaseLow > index_FirstEdgeFallingBegin) // Tf = TFPL - TFEB
            {
                fallTime[channelIndex] = (index_FirstPhaseLow - index_FirstEdgeFallingBegin) / sampleRate*1000;
            }
            if (index_FirstPhaseHigh > index_FirstEdgeRisingBegin) // Tr = TFPH - TFER
            {
                riseTime[channelIndex] = (index_FirstPhaseHigh - index_FirstEdgeRisingBegin) / sampleRate*1000;
            }
            // Duty cycle is high/(high+low): 5 ms high and 15 ms low give 0.25; it stays 0 when
            // neither interval was measured.
            double sum = lowTime[channelIndex] + highTime[channelIndex];
            if (sum > 0)
            {
                dutyCycle[channelIndex] = highTime[channelIndex] / sum;// high/(high+low)
            }
        }

        /// <summary>
        /// Same as the full overload, with min and max discarded.
        /// </summary>
        public static void CalculatePeakValues(double[,] data, out double[] peak, out double[] rms, out double[] dc, out double[] ac)
        {
            double[] min;
            double[] max;
            CalculatePeakValues(data, out peak, out rms, out dc, out ac, out min, out max);
        }

        /// <summary>
        /// Sums squares and values first, then turns them into mean-based results: samples 1 and 3
        /// give peak 2, dc 2, rms √5 ≈ 2.236 and ac √(5−4) = 1. With dataCount 0 the divisions give
        /// NaN.
        /// </summary>
        private static void CalculatePeakValues(double[,] data, int channelIndex, double[] min, double[] max, int dataCount, double[] rms, double[] dc, double[] peak, double[] ac)
        {
            // Seeding min with MaxValue and max with MinValue lets the first sample replace both.
            min[channelIndex] = double.MaxValue;
            max[channelIndex] = double.MinValue;
            for (int i = 0; i < dataCount; i++)
            {
                double value = data[channelIndex, i];
                if (value < min[channelIndex])
                {
                    min[channelIndex] = value;
                }
                if (value > max[channelIndex])
                {
                    max[channelIndex] = value;
                }
                rms[channelIndex] += value * value;
                dc[channelIndex] += value;
            }
            peak[channelIndex] = max[channelIndex] - min[channelIndex];
            rms[channelIndex] = Math.Sqrt(rms[channelIndex] / dataCount);
            dc[channelIndex] = dc[channelIndex] / dataCount;
            var rms2 = rms[channelIndex]; var dc2 = dc[channelIndex];
            // rms² − dc² can come out slightly negative from rounding when the signal is nearly
            // constant; Max(0, …) keeps the square root real.
            ac[channelIndex] = Math.Sqrt(Math.Max(0.0, rms2*rms2 - dc2*dc2));
        }

        /// <summary>
        /// Finds the fundamental in one channel's magnitude spectrum in two passes: a coarse search
        /// for the strongest 5-bin region, then a power-weighted centroid around it that can fall
        /// between bins.
        /// </summary>
        private static void GetBaseFrequency(double[,] data, int searchWindowSize, int dataCount, double sampleRate, int channelIndex,
            int calcWindowSize, int dcw, double[] frequency)
        {
            // pass 1
            int result = 0;
            double ssum = 0;
            // The candidate centre stays calcWindowSize bins clear of both ends so pass 2's
            // ±calcWindowSize window stays inside the row; bins at or below dcw are left out of
            // every sum, and the strict > keeps the lowest-index peak on ties.
            for (int i = calcWindowSize + 1; i < dataCount - calcWindowSize; i++)  // 最靠近中间
            {
                double sum = 0;
                for (int j = -searchWindowSize; j <= searchWindowSize; j++)  // 对称区域内
                {
                    int wi = i + j;
                    if (wi > dcw)
                    {
                        double value = data[channelIndex, wi];
                        sum += value * value;
                    }
                }
                if (sum > ssum)
                {
                    ssum = sum;
                    result = i;
                }
            }
            // pass 2
            if (result > calcWindowSize * 2)
            {
                // Pass 2 runs only when the peak lies more than 2·calcWindowSize bins up; a lower
                // peak, or none at all (result still 0 when every sum is 0), yields frequency 0,
                // which GetRMS treats as no fundamental.
                ssum = 0;
                for (int j = -calcWindowSize; j <= calcWindowSize; j++)  // 对称区域内
                {
                    int wi = result + j;
                    if (wi > dcw)
                    {
                        double value = data[channelIndex, wi];
                        ssum += value * value;
                    }
                }
                // sum/ssum is the power-weighted mean bin index: bins 10, 11, 12 with squared
                // magnitudes 1, 4, 1 give (10+44+12)/6 = 11.
                double sum = 0;
                for (int j = -calcWindowSize; j <= calcWindowSize; j++)  // 对称区域内
                {
                    int wi = result + j;
                    if (wi > dcw)
                    {
                        double value = data[channelIndex, wi];
                        sum += value * value * wi;
                    }
                }
                // Multiplying the bin index by the spacing sampleRate/(2·dataCount) turns it into
                // Hz: bin 11 at 48000 Hz with 256 bins is 1031.25 Hz.
                frequency[channelIndex] = sum * sampleRate / (2.0 * ssum * dataCount);
            }
            else
            {
                frequency[channelIndex] = 0;
            }
        }

        /// <summary>
        /// Keeps a running power average of the last averageCount spectra in the caller-held
        /// buffer: each result bin is √(mean of squares) over the stored frames, so frames with 3
        /// and 4 in a bin give √12.5 ≈ 3.54. With averageCount 1 or less the input is returned and
        /// the buffer left untouched.
        /// </summary>
        public static double[,] FFTAverage(double[,] realFFT, int averageCount, bool reset, List<double[,]> buffer)
        {
            if (averageCount > 1)
            {
                int channelCount = realFFT.GetLength(0);
                int selectedCount = realFFT.GetLength(1);
                // reset, or a change in channel or bin count, empties the history so frames of
                // different shapes are never mixed.
                if (reset)
                {
                    buffer.Clear();
                }
                else if (buffer.Count > 0)
                {
                    var data = buffer[0];
                    if (data.GetLength(0) != channelCount || data.GetLength(1) != selectedCount)
                    {
                        buffer.Clear();
                    }
                }
                // The array itself is stored, so changing it later changes the history; the method
                // returns a new array and never writes into stored frames.
                buffer.Add(realFFT);
                // One frame is added per call, so one removal trims one frame; if averageCount
                // shrinks between calls the buffer shrinks by one per call.
                if (buffer.Count > averageCount)
                {
                    buffer.RemoveAt(0);
                }
                realFFT = new double[channelCount, selectedCount];
                foreach (double[,] segment in buffer)
                {
                    for (int i = 0; i < channelCount; i++)
                    {
                        for (int j = 0; j < selectedCount; j++)
                        {
                            realFFT[i, j] += Math.Pow(segment[i, j], 2);
                        }
                    }
                }
                double bufferCount = buffer.Count;
                for (int i = 0; i < channelCount; i++)
                {
                    for (int j = 0; j < selectedCount; j++)
                    {
                        realFFT[i, j] = Math.Sqrt(realFFT[i, j] / bufferCount);
                    }
                }
            }
            return realFFT;
        }

        /// <summary>
        /// Merges the current min, max, rms and dc of each channel with up to maxBufferCount stored
        /// snapshots and rewrites those arrays in place as statistics over the whole history; peak
        /// and ac are outputs whose incoming contents are read only for their length.
        /// </summary>
        public static void AdjustBufferValues(List<double[,]> buffer, int maxBufferCount, double[] min, double[] max, double[] peak, double[] rms, double[] dc, double[] ac)
        {
            int count = min.GetLength(0);
            // All arrays must share one channel count, as must stored snapshots, or
            // ArgumentException is thrown before anything changes.
            if (max.GetLength(0) != count || dc.GetLength(0) != count || ac.GetLength(0) != count || rms.GetLength(0) != count || peak.GetLength(0) != count) throw new ArgumentException("Length missmatch");
            if (buffer.Count > 0)
            {
                if (buffer[0].GetLength(0) != count) throw new ArgumentException("Length missmatch");
            }

            // Each snapshot stores, per channel, min in column 0, max in 1, rms in 2 and dc in 3.
            double[,] segment = new double[count, 4];
            for (int i = 0; i < count; i++)
            {
                segment[i, 0] = min[i];
                segment[i, 1] = max[i];
                segment[i, 3] = dc[i];
                segment[i, 2] = rms[i];
            }
            buffer.Add(segment);
            while (buffer.Count > maxBufferCount)
            {
                buffer.RemoveAt(0);
            }
            // dc and rms are zeroed to serve as accumulators, but min and max are not: they still
            // hold the current values, already in the new snapshot, so folding the history into
            // them gives the extremes over all snapshots.
            for (int i = 0; i < count; i++)
            {
                dc[i] = 0;
                rms[i] = 0;
            }
            foreach (double[,] values in buffer)
            {
                for (int i = 0; i < count; i++)
                {
                    min[i] = Math.Min(min[i], values[i, 0]);
                    max[i] = Math.Max(max[i], values[i, 1]);
                    dc[i] += values[i, 3];
                    // rms combines as power and dc as a plain mean: snapshots with rms 3 and 4
                    // give √12.5 ≈ 3.54.
                    rms[i] += Math.Pow(values[i, 2], 2);
                }
            }
            for (int i = 0; i < count; i++)
            {
                peak[i] = max[i] - min[i];
                dc[i] /= buffer.Count;
                rms[i] = Math.Sqrt(rms[i] / buffer.Count);
                // ac follows from rms and dc as in CalculatePeakValues: rms 5 and dc 3 give 4.
                ac[i] = Math.Sqrt(Math.Pow(rms[i], 2) - Math.Pow(dc[i], 2));
            }
        }

        /// <summary>
        /// smooth is an exponent: bins are merged in groups of 2^smooth, capped at one sixteenth of
        /// the bin count, and each group becomes √(sum of squares), the combined RMS of its bins
        /// rather than their mean. With 256 bins, smooth 3 gives groups of 8 and 32 outputs; smooth
        /// 6 asks for 64, is capped at 16 and gives 16 outputs. Smooth 0 copies absolute values; a
        /// negative smooth returns the input array itself.
        /// </summary>
        public static double[,] FFTSmooth(double[,] fft, int smooth)
        {
            if (smooth >= 0)
            {
                int channelCount = fft.GetLength(0);
                int dataCount = fft.GetLength(1);

                smooth = (int)Math.Pow(2, smooth);
                smooth = Math.Min(smooth, dataCount / 16);
                double[,] sFFT = new double[channelCount, dataCount / smooth];

                for (int i = 0; i < channelCount; i++)
                {
                    // j advances a whole group per step, so index = j/smooth is the output bin;
                    // the square root is taken once the group is summed.
                    for (int j = 0; j < dataCount;)
                    {
                        int index = j / smooth;
                        for (int k = 0; k < smooth; k++)
                        {
                            sFFT[i, index] += Math.Pow(fft[i, j + k], 2);
                        }
                        sFFT[i, index] = Math.Sqrt(sFFT[i, index]);
                        j += smooth;
                    }
                }
                return sFFT;
            }
            else
            {
                return fft;
            }
        }
        #endregion

        #region 枚举
        /// <summary>
        /// 方波状态
        /// </summary>
        private enum States
        {
            /// <summary>
            /// States are only tested for equality, so their order in this list carries no meaning
            /// beyond listing each path in scan order.
            /// </summary>
            Unknown,
            /// <summary>
            /// StartWithLow to ThirdEdgeRisingEnd form the path for a signal first seen below the
            /// lower threshold.
            /// </summary>
            StartWithLow,
            FirstEdgeRisingBegin,
            FirstEdgeRisingEnd,
            FirstPhaseHigh,
            SecondEdgeFallingBegin,
            SecondEdgeFallingEnd,
            SecondPhaseLow,
            ThirdEdgeRisingBegin,
            ThirdEdgeRisingEnd,
            /// <summary>
            /// StartWithHigh to ThirdEdgeFallingEnd mirror them for a signal first seen above the
            /// upper threshold.
            /// </summary>
            StartWithHigh,
            FirstEdgeFallingBegin,
            FirstEdgeFallingEnd,
            FirstPhaseLow,
            SecondEdgeRisingBegin,
            SecondEdgeRisingEnd,
            SecondPhaseHigh,
            ThirdEdgeFallingBegin,
            ThirdEdgeFallingEnd,
            Ready,
        }
        #endregion
    }
}
