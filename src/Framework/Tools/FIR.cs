/*
 * Smooths and FIR-filters blocks of multi-channel samples laid out as [channel, sample]. Setup
 * keeps a copy of its arguments for CompareSetup and marks which channels get a smoothing kernel
 * and which get a frequency filter. For the frequency filter it builds a per-bin gain table and
 * turns it into windowed symmetric taps in SetFrequencyResponse. Filter applies smoothing first
 * and the frequency filter second. In continuous mode it convolves causally, taking earlier
 * samples from the previous block held in lastData; otherwise it centres the kernel and repeats
 * edge samples. Setup must run before Filter uses an active stage, and Setup clears the stored
 * history.
 */
using System;
using System.Linq;

namespace LORREVEX.Framework.Tools
{
    public class FIR
    {
        public double[,] Coefficients
        {
            get
            {
                return coefficients;
            }
            set
            {
                coefficients = value;
            }
        }

        public bool FilterActiv { get; private set; }
        public bool SmoothActiv { get; private set; }

        /// <summary>
        /// These single-tap defaults stay in place until Setup replaces them.
        /// </summary>
        double[,] coefficients = new double[,] { { 1 }, { 1 } };
        private double[,] lastData;
        double[,] smooth = new double[,] { { 1 }, { 1 } };
        bool[] filterActivPerChannel;
        bool[] smoothActivPerChannel;

        /// <summary>
        /// When neither stage is active, the same input array object is returned. dataIn must have
        /// no more channels than the channel count given to Setup, because the per-channel flag
        /// arrays are indexed by channel.
        /// </summary>
        public double[,] Filter(double[,] dataIn, bool continuesData)
        {
            int channelCount = dataIn.GetLength(0);
            int count = dataIn.GetLength(1);

            // History is dropped when the caller says this block is not continuous, or when the
            // block's shape differs from the stored one.
            if (!continuesData || (lastData != null &&
                (lastData.GetLength(0) != channelCount || lastData.GetLength(1) != count)))
            {
                lastData = null;
            }

            if (SmoothActiv)
            {
                int order = smooth.GetLength(1);
                double[,] smoothed = new double[channelCount, count];

                for (int ch = 0; ch < channelCount; ch++)
                {
                    if (smoothActivPerChannel[ch])
                    {
                        // Continuous mode computes y[j] = Σ x[j−k]·h[k]. Samples before index 0
                        // come from the end of the previous block. For example, with count 100, j
                        // = 1 and k = 3, the code reads lastData[ch, 98]. Without history these
                        // terms are left out, which acts as zeros. Index count + j − k stays
                        // non-negative only while the kernel width does not exceed count.
                        if (continuesData)
                        {
                            for (int j = 0; j < count; j++)
                            {
                                double sum = 0;

                                for (int k = 0; k < order; k++)
                                {
                                    if (j >= k)
                                    {
                                        sum += dataIn[ch, j - k] * smooth[ch, k];
                                    }
                                    else
                                    {
                                        if (lastData != null)
                                        {
                                            // History of a different shape was dropped at the
                                            // start, so this index stays inside lastData.
                                            sum += lastData[ch, count + j - k] * smooth[ch, k];
                                        }
                                    }
                                }

                                smoothed[ch, j] = sum;
                            }
                        }
                        else
                        {
                            // Non-continuous mode pairs tap k with sample j + k − orderHalf and
                            // clamps the index to the block. With order 5 and j = 0, the indices
                            // −2, −1, 0, 1, 2 read x[0], x[0], x[0], x[1], x[2]. Taps run in
                            // forward order here, unlike the reversed order in continuous mode.
                            // For symmetric kernels the two give the same alignment.
                            int orderHalf = order / 2;

                            for (int j = 0; j < count; j++)
                            {
                                double sum = 0;

                                for (int k = 0; k < order; k++)
                                {
                                    int j2 = j + k - orderHalf;
                                    sum += dataIn[ch, Math.Min(count - 1, Math.Max(0, j2))] * smooth[ch, k];
                                }

                                smoothed[ch, j] = sum;
                            }
                        }
                    }
                    else
                    {
                        // Channels without a smoother are copied unchanged, so the output always
                        // has every channel.
                        for (int j = 0; j < count; j++)
                        {
                            smoothed[ch, j] = dataIn[ch, j];
                        }
                    }
                }

                dataIn = smoothed;
                // The stored history is the smoothed signal, so that the filter stage below sees a
                // continuous smoothed stream. With a frequency filter active, that stage stores it.
                if (!FilterActiv)
                {
                    lastData = dataIn;
                }
            }

            if (FilterActiv)
            {
                // The frequency stage uses the same convolution scheme as smoothing, with the tap
                // width taken from coefficients.
                int order = coefficients.GetLength(1);

                double[,] dataOut = new double[channelCount, count];

                for (int ch = 0; ch < channelCount; ch++)
                {
                    if (filterActivPerChannel[ch])
                    {
                        if (continuesData)
                        {
                            for (int j = 0; j < count; j++)
                            {
                                double sum = 0;

                                for (int k = 0; k < order; k++)
                                {
                                    if (j >= k)
                                    {
                                        sum += dataIn[ch, j - k] * coefficients[ch, k];
                                    }
                                    else
                                    {
                                        if (lastData != null)
                                        {
                                            sum += lastData[ch, count + j - k] * coefficients[ch, k];
                                        }
                                    }
                                }

                                dataOut[ch, j] = sum;
                            }
                        }
                        else
                        {
                            int orderHalf = order / 2;

                            for (int j = 0; j < count; j++)
                            {
                                double sum = 0;

                                for (int k = 0; k < order; k++)
                                {
                                    int j2 = j + k - orderHalf;
                                    sum += dataIn[ch, Math.Min(count - 1, Math.Max(0, j2))] * coefficients[ch, k];
                                }

                                dataOut[ch, j] = sum;
                            }
                        }
                    }
                    else
                    {
                        // Channels with no frequency filter pass through, and their coefficient
                        // rows stay zero.
                        for (int j = 0; j < count; j++)
                        {
                            dataOut[ch, j] = dataIn[ch, j];
                        }
                    }
                }

                // The history saved is this stage's input, which is the smoothed signal when
                // smoothing ran. A causal FIR convolution needs past inputs, not past outputs.
                lastData = dataIn;

                return dataOut;
            }
            else
            {
                return dataIn;
            }
        }

        /// <summary>
        /// These fields are public copies of the last Setup arguments. StoreSetup writes them and
        /// CompareSetup reads them, so CompareSetup needs Setup to have run once. The orders are
        /// stored as doubles, and the int arguments are widened when compared.
        /// </summary>
        public double SamplesPerSecond;
        public FilterType[] FilterType;
        public bool[,] ChannelActive;
        public double[] FrequencyStart;
        public uint BufferSize;
        public FFTWindow.FFTWindowType WindowType;
        public double[] FrequencyStop;
        public double[] FilterOrder;
        public double[] Level;

        /// <summary>
        /// Returns true only if every scalar, array length and element equals the stored setup.
        /// Doubles are compared exactly. A true result means Setup with these arguments would
        /// rebuild the same filter.
        /// </summary>
        public bool CompareSetup(double samplesPerSecond, FilterType[] filterType, bool[,] channelActive, double[] frequencyStart,
            double[] frequencyStop, int[] filterOrder, double[] level, uint bufferSize, FFTWindow.FFTWindowType windowType)
        {
            if (SamplesPerSecond != samplesPerSecond)
            {
                return false;
            }

            if (BufferSize != bufferSize)
            {
                return false;
            }

            if (WindowType != windowType)
            {
                return false;
            }

            if (FilterType.Length != filterType.Length)
            {
                return false;
            }

            for (int i = 0; i < filterType.Length; i++)
            {
                if (FilterType[i] != filterType[i])
                {
                    return false;
                }
            }

            if (ChannelActive.GetLength(0) != channelActive.GetLength(0))
            {
                return false;
            }

            if (ChannelActive.GetLength(1) != channelActive.GetLength(1))
            {
                return false;
            }

            for (int i = 0; i < channelActive.GetLength(0); i++)
            {
                for (int j = 0; j < channelActive.GetLength(1); j++)
                {
                    if (ChannelActive[i, j] != channelActive[i, j])
                    {
                        return false;
                    }
                }
            }

            if (FrequencyStart.Length != frequencyStart.Length)
            {
                return false;
            }

            for (int i = 0; i < frequencyStart.Length; i++)
            {
                if (FrequencyStart[i] != frequencyStart[i])
                {
                    return false;
                }
            }

            if (FrequencyStop.Length != frequencyStop.Length)
            {
                return false;
            }

            for (int i = 0; i < frequencyStop.Length; i++)
            {
                if (FrequencyStop[i] != frequencyStop[i])
                {
                    return false;
                }
            }

            if (FilterOrder.Length != filterOrder.Length)
            {
                return false;
            }

            for (int i = 0; i < filterOrder.Length; i++)
            {
                if (FilterOrder[i] != filterOrder[i])
                {
                    return false;
                }
            }

            if (Level.Length != level.Length)
            {
                return false;
            }

            for (int i = 0; i < level.Length; i++)
            {
                if (Level[i] != level[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Per-filter arrays are indexed by filter i. channelActive is [filter, channel], and the
        /// channel count comes from its second dimension.
        /// </summary>
        public void Setup(double samplesPerSecond, FilterType[] filterType, bool[,] channelActive, double[] frequencyStart,
            double[] frequencyStop, int[] filterOrder, double[] level, uint bufferSize, FFTWindow.FFTWindowType windowType)
        {
            StoreSetup(samplesPerSecond, bufferSize, windowType, filterType, channelActive, frequencyStart,
                frequencyStop, filterOrder, level);

            int filterCount = filterType.GetLength(0);
            int channelCount = channelActive.GetLength(1);

            FilterActiv = false;
            filterActivPerChannel = new bool[channelCount];

            SmoothActiv = false;
            smoothActivPerChannel = new bool[channelCount];

            // This first pass only decides which stages are active. A filter type outside the six
            // listed cases activates neither stage.
            for (int i = 0; i < filterCount; i++)
            {
                for (int j = 0; j < channelCount; j++)
                {
                    if (channelActive[i, j])
                    {
                        switch (filterType[i])
                        {
                            case Tools.FilterType.Lowpass:
                            case Tools.FilterType.Highpass:
                            case Tools.FilterType.Bandpass:
                            case Tools.FilterType.Bandstop:
                                {
                                    FilterActiv = true;
                                    break;
                                }

                            case Tools.FilterType.SmoothRectangle:
                            case Tools.FilterType.SmoothTriangle:
                                {
                                    SmoothActiv = true;
                                    break;
                                }
                        }
                    }
                }
            }

            if (FilterActiv)
            {
                // The tap budget starts at 3 and rises to the largest order of any active filter,
                // smoothers included. It is then capped at half the buffer. For example, orders 31
                // and 7 give 31 with bufferSize 1024, but only 20 with bufferSize 40.
                int filterOrderMax = 3;

                for (int i = 0; i < filterCount; i++)
                {
                    for (int j = 0; j < channelCount; j++)
                    {
                        if (channelActive[i, j])
                        {
                            filterOrderMax = Math.Max(filterOrderMax, filterOrder[i]);
                        }
                    }
                }

                filterOrderMax = Math.Min((int)bufferSize / 2, filterOrderMax);

                // This gives the largest power of two not above bufferSize. For bufferSize 1000,
                // (int)log2 is 9, so there are 512 bins.
                int realFrequencyResponseCount = 1 << (int)Math.Log(bufferSize, 2);

                double[,] realFrequencyResponse = new double[channelCount, realFrequencyResponseCount];

                // Every bin starts at gain 1, and each active filter multiplies its stop region by
                // level/100. Filters on one channel therefore combine by multiplication: level 0
                // removes a region, 100 leaves it unchanged.
                for (int j = 0; j < realFrequencyResponseCount; j++)
                {
                    for (int ch = 0; ch < channelCount; ch++)
                    {
                        realFrequencyResponse[ch, j] = 1;
                    }
                }

                for (int i = 0; i < filterCount; i++)
                {
                    bool filterActivInChannel = false;

                    for (int ch = 0; ch < channelCount; ch++)
                    {
                        if (channelActive[i, ch])
                        {
                            filterActivInChannel = true;
                        }
                    }

                    if (filterActivInChannel)
                    {
                        // The bins span 0 to the Nyquist frequency, so index = frequency · 2 ·
                        // bins / samplesPerSecond, truncated. With 512 bins at 1000 samples/s, 100
                        // Hz gives 102.4, which becomes bin 102.
                        int frequencyStartIndex = (int)(realFrequencyResponseCount / samplesPerSecond * 2 * frequencyStart[i]);

                        int frequencyStopIndex = (int)(realFrequencyResponseCount / samplesPerSecond * 2 * frequencyStop[i]);

                        switch (filterType[i])
                        {
                            // A lowpass attenuates from the start index up to the last bin, and
                            // the stop frequency is not used. A channel is marked as filtered only
                            // inside the bin loop. A range covering no bins, such as a start at or
                            // above Nyquist, leaves the channel unfiltered.
                            case Tools.FilterType.Lowpass:
                                {
                                    for (int ch = 0; ch < channelCount; ch++)
                                    {
                                        if (channelActive[i, ch])
                                        {
                                            for (int j = frequencyStartIndex; j < realFrequencyResponseCount; j++)
                                            {
                                                realFrequencyResponse[ch, j] *= level[i] / 100;
                                                filterActivPerChannel[ch] = true;
                                            }
                                        }
                                    }
                                    break;
                                }

                            // A highpass attenuates the bins below the start index, and the stop
                            // frequency is not used.
                            case Tools.FilterType.Highpass:
                                {
                                    for (int ch = 0; ch < channelCount; ch++)
                                    {
                                        if (channelActive[i, ch])
                                        {
                                            {
                                                for (int j = 0; j < frequencyStartIndex; j++)
                                                {
                                                    realFrequencyResponse[ch, j] *= level[i] / 100;
                                                    filterActivPerChannel[ch] = true;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }

                            // A bandpass attenuates below the start index and again from the stop
                            // index upward, keeping the bins in between.
                            case Tools.FilterType.Bandpass:
                                {
                                    for (int ch = 0; ch < channelCount; ch++)
                                    {
                                        if (channelActive[i, ch])
                                        {
                                            {
                                                for (int j = 0; j < frequencyStartIndex; j++)
                                                {
                                                    realFrequencyResponse[ch, j] *= level[i] / 100;
                                                    filterActivPerChannel[ch] = true;
                                                }
                                            }
                                        }
                                    }

                                    for (int ch = 0; ch < channelCount; ch++)
                                    {
                                        if (channelActive[i, ch])
                                        {
                                            {
                                                for (int j = frequencyStopIndex; j < realFrequencyResponseCount; j++)
                                                {
                                                    realFrequencyResponse[ch, j] *= level[i] / 100;
                                                    filterActivPerChannel[ch] = true;
                                                }
                                            }
                                        }
                                    }

                                    break;
                                }

                            // A bandstop attenuates bins from the start index up to, but not
                            // including, the stop index. A stop at or below the start touches
                            // nothing.
                            case Tools.FilterType.Bandstop:
                                {
                                    for (int ch = 0; ch < channelCount; ch++)
                                    {
                                        if (channelActive[i, ch])
                                        {
                                            for (int j = frequencyStartIndex; j < frequencyStopIndex; j++)
                                            {
                                                realFrequencyResponse[ch, j] *= level[i] / 100;
                                                filterActivPerChannel[ch] = true;
                                            }
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }

                // One tap budget is shared by all channels, so every coefficient row has the same
                // width.
                SetFrequencyResponse(realFrequencyResponse, filterOrderMax, windowType);
            }

            if (SmoothActiv)
            {
                // The smoothing width uses the same scheme as the frequency stage: a floor of 3,
                // the largest active order, and a cap of half the buffer.
                int smoothOrderMax = 3;

                for (int i = 0; i < filterCount; i++)
                {
                    for (int j = 0; j < channelCount; j++)
                    {
                        if (channelActive[i, j])
                        {
                            smoothOrderMax = Math.Max(smoothOrderMax, filterOrder[i]);
                        }
                    }
                }

                smoothOrderMax = Math.Min((int)bufferSize / 2, smoothOrderMax);

                // The kernel is sized for the largest order, and an order above the cap is cut to
                // it. Shorter kernels leave zero taps at their end.
                smooth = new double[channelCount, smoothOrderMax];

                for (int i = 0; i < filterCount; i++)
                {
                    for (int j = 0; j < channelCount; j++)
                    {
                        if (channelActive[i, j])
                        {
                            switch (filterType[i])
                            {
                                case Tools.FilterType.SmoothRectangle:
                                    {
                                        // A rectangular kernel of order n gets n − 1 equal taps of
                                        // 1/(n − 1), which sum to 1. Order 5 gives four taps of
                                        // 0.25, with the fifth tap left at zero. Order 1 writes no
                                        // taps.
                                        int order = Math.Min(filterOrder[i], smoothOrderMax);

                                        for (int k = order - 1, j2 = 0; j2 < k; j2++)
                                        {
                                            smooth[j, j2] += 1.0 / k;
                                        }

                                        // Each channel allows one smoother. A second one throws
                                        // after its taps have been added to the first.
                                        if (smoothActivPerChannel[j])
                                        {
                                            throw new Exception("Only one smooth filter supported per channel");
                                        }

                                        smoothActivPerChannel[j] = true;

                                        break;
                                    }

                                case Tools.FilterType.SmoothTriangle:
                                    {
                                        int order = Math.Min(filterOrder[i], smoothOrderMax);

                                        // A triangular kernel has odd length 2m + 1, where m =
                                        // (order − 1) / 2, so even orders round down: order 6
                                        // gives length 5. For order 5, m is 2 and the denominator
                                        // is 12, giving taps 1/12, 2/12, 0.5, 2/12, 1/12, which
                                        // sum to 1. Orders 1 and 2 give a single tap of 0.5.
                                        int m = (order - 1) / 2;
                                        for (int k = (order - 1) / 2 * 2 + 1, j2 = 0; j2 < k; j2++)
                                        {
                                            if (j2 == m)
                                            {
                                                smooth[j, j2] = 0.5;
                                            }
                                            else if (j2 < m)
                                            {
                                                smooth[j, j2] = (j2 + 1) / (2.0 * m * (m + 1));
                                            }
                                            else if (j2 > m)
                                            {
                                                smooth[j, j2] = (k - j2) / (2.0 * m * (m + 1));
                                            }
                                        }

                                        if (smoothActivPerChannel[j])
                                        {
                                            throw new Exception("Only one smooth filter supported per channel");
                                        }

                                        smoothActivPerChannel[j] = true;

                                        break;
                                    }
                            }
                        }
                    }
                }
            }

            // Clearing the history keeps the next Filter call from mixing in samples from before
            // the new setup.
            lastData = null;
        }

        /// <summary>
        /// Fresh arrays are filled element by element. Later changes to the caller's arrays
        /// therefore cannot alter the stored setup that CompareSetup checks.
        /// </summary>
        private void StoreSetup(double samplesPerSecond, uint bufferSize, FFTWindow.FFTWindowType windowType, FilterType[] filterType, bool[,] channelActive, double[] frequencyStart,
            double[] frequencyStop, int[] filterOrder, double[] level)
        {
            SamplesPerSecond = samplesPerSecond;
            BufferSize = bufferSize;
            WindowType = windowType;
            FilterType = new FilterType[filterType.Length];
            for (int i = 0; i < filterType.Length; i++)
            {
                FilterType[i] = filterType[i];
            }
            ChannelActive = new bool[channelActive.GetLength(0), channelActive.GetLength(1)];
            for (int i = 0; i < channelActive.GetLength(0); i++)
            {
                for (int j = 0; j < channelActive.GetLength(1); j++)
                {
                    ChannelActive[i, j] = channelActive[i, j];
                }
            }
            FrequencyStart = new double[frequencyStart.Length];
            for (int i = 0; i < frequencyStart.Length; i++)
            {
                FrequencyStart[i] = frequencyStart[i];
            }
            FrequencyStop = new double[frequencyStop.Length];
            for (int i = 0; i < frequencyStop.Length; i++)
            {
                FrequencyStop[i] = frequencyStop[i];
            }
            FilterOrder = new double[filterOrder.Length];
            for (int i = 0; i < filterOrder.Length; i++)
            {
                FilterOrder[i] = filterOrder[i];
            }
            Level = new double[level.Length];
            for (int i = 0; i < level.Length; i++)
            {
                Level[i] = level[i];
            }
        }

        /// <summary>
        /// This method relies on filterActivPerChannel from Setup to choose which channels get
        /// taps. The order becomes (order + 1) / 2 taps per side, capped at the bin count, for 2h −
        /// 1 taps in all. Order 31 gives h = 16 and 31 taps; order 20 gives h = 10 and 19 taps.
        /// </summary>
        public void SetFrequencyResponse(double[,] realFrequencyResponse, int filterOrder, FFTWindow.FFTWindowType windowType)
        {
            int channelCount = realFrequencyResponse.GetLength(0);
            int realFrequencyResponseCount = realFrequencyResponse.GetLength(1);
            filterOrder = Math.Min(realFrequencyResponseCount, (filterOrder + 1) / 2);

            coefficients = new double[channelCount, 2 * filterOrder - 1];

            for (int ch = 0; ch < channelCount; ch++)
            {
                if (filterActivPerChannel[ch])
                {
                    // The buffer holds 2N points for N bins, and the code treats even indices as
                    // real parts. Bin j is written at position j and mirrored at 2N − j, so the
                    // spectrum is real and even. The Nyquist point stays zero.
                    double[,] fftBuffer = new double[1, 4 * realFrequencyResponseCount];

                    for (int j = 0; j < realFrequencyResponseCount; j++)
                    {
                        fftBuffer[0, 2 * j] = realFrequencyResponse[ch, j];
                        if (j > 0)
                        {
                            fftBuffer[0, realFrequencyResponseCount * 4 - 2 * j] = realFrequencyResponse[ch, j];
                        }
                    }

                    FFT.ComplexFFT(fftBuffer, -1);

                    int k = 0;

                    // The kernel mirrors the transformed points around index 0. Read points h − 1
                    // down to 0, then 1 up to h − 1, so the centre tap sits at position h − 1. For
                    // h = 3, the taps come from points 2, 1, 0, 1, 2. Dividing by 2N scales the
                    // transform result.
                    for (int j = filterOrder - 1; j >= 0; j--)
                    {
                        coefficients[ch, k++] = fftBuffer[0, j * 2] / (2.0 * realFrequencyResponseCount);
                    }

                    for (int j = 1; j < filterOrder; j++)
                    {
                        coefficients[ch, k++] = fftBuffer[0, j * 2] / (2.0 * realFrequencyResponseCount);
                    }

                    // n is the last tap index. The Hanning weight 0.5·(1 − cos 2πk/n) is zero at
                    // both ends and 1 in the centre. For n = 4, the weights are 0, 0.5, 1, 0.5, 0.
                    int n = 2 * filterOrder - 2;

                    switch (windowType)
                    {
                        case FFTWindow.FFTWindowType.Hanning:
                            {
                                for (k = 0; k <= n; k++)
                                {
                                    coefficients[ch, k] *= (0.5 * (1.0 - Math.Cos(2 * Math.PI * k / n)));
                                }

                                break;
                            }
                        case FFTWindow.FFTWindowType.Rectangular:
                            break;

                        // Only Hanning and Rectangular windows are accepted. Any other type
                        // throws, but only when at least one channel has a frequency filter.
                        default:
                            throw new NotSupportedException("Filter FFTWindowType");
                    }
                }
            }
        }
    }
}
