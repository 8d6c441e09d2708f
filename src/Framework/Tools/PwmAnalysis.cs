/*
 * Turns a sampled two-level signal into PWM statistics: double samples are first thresholded with
 * hysteresis into booleans, then AnalyzePwmSignal scans for rising edges, treating each span from
 * one rising edge to the next as a period whose pulse lasts until the falling edge. Each complete
 * period's length is fed to a PeriodsLengthsHistogramm, which estimates a base period from the
 * lengths close to the shortest one and says how many base periods a longer span holds. In
 * pseudo-period mode such spans, and long enough stretches before the first and after the last
 * rising edge, are cut into synthetic sub-periods by SplitInt and GetPeriod. Kept periods go into
 * a PwmAnalysisResult through AddPeriod, whose running sums of period and pulse samples yield
 * frequency, duty cycle and their spreads on demand, while the same call fills a per-sample array
 * with the duty cycle of the real period covering each sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace LORREVEX.Framework.Tools
{
    /// <summary>
    /// Класс, реализующий механизм расчета частоты входного сигнала и анализа диаграмм PWM-сигнала.
    /// </summary>
    public static class PwmAnalysis
    {
        /// <summary>
        /// Выделение части массива значений
        /// </summary>
        /// <param name="data">Массив</param>
        /// <param name="index">Индекс начала подмассива</param>
        /// <param name="length">Длина подмассива</param>
        /// <returns></returns>
        public static bool[] SubArray(bool[] data, int index, int length)
        {
            // Returns a new copy of length elements starting at index; Array.Copy throws if index
            // and length reach past the end of data, and a length of 0 gives an empty array.
            bool[] result = new bool[length];

            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Rebuilds one detected period as PulseLength true values followed by false ones, which
        /// matches the real span because between two rising edges the signal is one high run and
        /// then one low run, and cuts it into count consecutive sub-periods placed at the period's
        /// StartIndex. For example 20 samples with a 6-sample pulse split into 2 give (start, 10,
        /// pulse 6) and (start + 10, 10, pulse 0): the whole pulse stays in the first piece.
        /// </summary>
        public static List<PeriodInfo> SplitPseudoPeriod(PeriodInfo period, int count)
        {
            int pseudoStartIndex = period.StartIndex;

            bool[] pseudosamples = new bool[period.PeriodLength];
            for (int i = 0; i < period.PulseLength; i++)
            {
                pseudosamples[i] = true;
            }
            return SplitPseudoPeriod(pseudosamples, count, pseudoStartIndex);
        }

        /// <summary>
        /// Cuts samples into count consecutive slices whose lengths come from SplitInt, reads each
        /// slice with GetPeriod and shifts its StartIndex by startIndexOffset so it points into the
        /// full signal. A slice that steps from false to true makes GetPeriod throw, so callers
        /// pass only spans without an inner rising edge; count below 1 yields an empty list.
        /// </summary>
        private static List<PeriodInfo> SplitPseudoPeriod(bool[] samples, int count, int startIndexOffset = 0)
        {
            List<PeriodInfo> result = new List<PeriodInfo>();

            int currIndex = 0;
            foreach (int peiodLen in SplitInt(samples.Length, count))
            {
                PeriodInfo pi = GetPeriod(samples, currIndex, peiodLen); 
                pi.StartIndex += startIndexOffset;
                result.Add(pi);
                currIndex += peiodLen;
            }
            return result;
        }

        /// <summary>
        /// Расчет PWM-характеристик сигнала: вычисление диаграммы PWM, поиск и расчет параметров волновых фронтов, вычисление тактовой частоты
        /// </summary>
        /// <param name="samplingFrequencyHz">Частота дискретизации сигнала в Герцах</param>
        /// <param name="samplesArray">Массив значений сигнала</param>
        /// <param name="invert">Параметр, указывающий на необходимость инвертирования всех значений сигнала перед анализом</param>
        /// <param name="result"></param>
        /// <param name="analysePseudoPeriods"></param>
        /// <param name="pwm"></param>
        /// <returns></returns>
        public static bool AnalyzePwmSignal(double samplingFrequencyHz, bool[] samplesArray, out PwmAnalysisResult result, bool analysePseudoPeriods, bool invert, out double[] pwm)
        {
            // One slot per input sample; slots not covered by a detected period stay 0.
            pwm = new double[samplesArray.Length];

            // Inversion is done in place, so with invert the caller's array is changed too; the
            // double overload passes a freshly binarized array, so its input stays as it was.
            if (invert) InvertBoolArray(samplesArray);
            List<PeriodInfo> periods = new List<PeriodInfo>();
            // StartIndex -1 marks that no rising edge has been seen yet, so the first rise only
            // opens a period instead of closing one. PeriodInfo is a struct, so each periods.Add
            // stores a copy and reusing this variable leaves stored entries unchanged.
            PeriodInfo period = new PeriodInfo(-1);
            PeriodsLengthsHistogramm phis = new PeriodsLengthsHistogramm();

            // Reading element 0 requires a non-empty array. Because scanning starts at 1, a rise
            // can only be detected from index 1, and a high run at the very start belongs to no
            // period.
            bool buff = samplesArray[0];
            int calcStartPos = 1;

            // Created before the scan so the out parameter is set even when false is returned;
            // that empty result has PeriodsCount 0 and so IsValid is false.
            result = new PwmAnalysisResult(samplingFrequencyHz, samplesArray.Length); // = not valid result

            for (int i = calcStartPos; i < samplesArray.Length; i++)
            {
                bool val = samplesArray[i];

                if ((buff) && (!val)) // Falling
                {
                    // Counts the true samples from the opening rise up to this falling edge; a
                    // rise at 1 and a fall at 3 give a pulse of 2.
                    period.PulseLength = i - period.StartIndex;
                }
                else if ((!buff & val)) // Rising
                {
                    // A period is closed only by the next rising edge: rises at 1 and 5 give
                    // PeriodLength 4. The stretch after the last rise never closes here and is
                    // left to the last-pseudoperiod step.
                    if (period.StartIndex > -1)
                    {
                        period.PeriodLength = i - period.StartIndex;
                        periods.Add(period);
                        phis.Add(period.PeriodLength);
                    }
                    period.InitValues(i, 0, 0);
                }
                buff = val;
            }

            // Fewer than two rising edges means no complete period: result stays empty and pwm
            // stays all zeros.
            if (periods.Count == 0) return false; // no PWM (or incorrect)

            #region work with pseudo periods

            if (analysePseudoPeriods)
            {
                for (int i = 0; i < periods.Count; i++)
                {
                    PeriodInfo op = periods[i];

                    // The histogram tells how many base periods this span holds; with a base of
                    // 10.25 samples a 21-sample span gives round(2.05) = 2, so it is reported as
                    // two sub-periods.
                    int subperiodd = phis.GetSubPeriodsCount(op.PeriodLength);

                    if (subperiodd == 1)
                    {
                        result.AddPeriod(op);
                    }
                    else   // ... divide it to subperiods
                    {
                        // SplitInt sizes the pieces, so 21 samples into 2 give 11 and 10; a count
                        // of 0 would give no pieces and nothing would be added.
                        List<PeriodInfo> subpr =   SplitPseudoPeriod(op, subperiodd);
                        foreach (PeriodInfo ppi in subpr)
                        {
                            result.AddPeriod(ppi);
                        }
                    }
                } // for periods list

                #region analyse and append first and last pseudoperiods
                // first pseudoperiod
                PeriodInfo firstPeriod = periods[0];
                // Samples before the first rising edge hold no rise, so GetPeriod can read them
                // without throwing; they are used only when there are at least as many as the
                // shortest full period. The count of base periods is truncated, not rounded, and
                // the length is capped at the samples available: StartIndex 25, average 10 and
                // minimum 9 give 2 sub-periods over 20 samples, the slice 5..24 split into 10 and
                // 10, and the earliest 5 samples are dropped.
                if (firstPeriod.StartIndex >= phis.MinimumPeriodLength)
                {
                    double firstPeriodLenth = firstPeriod.StartIndex * 1.0 / phis.AveragePeriodLength;
                    int subperiodsCount = Math.Max((int)firstPeriodLenth, 1);
                    int firstPseudLength = Math.Max((int)(subperiodsCount * phis.AveragePeriodLength), phis.MinimumPeriodLength);
                    firstPseudLength = Math.Min(firstPseudLength, firstPeriod.StartIndex);
                    List<PeriodInfo> subpr = SplitPseudoPeriod(
                        SubArray(samplesArray, firstPeriod.StartIndex - firstPseudLength, firstPseudLength), subperiodsCount, firstPeriod.StartIndex - firstPseudLength);
                    foreach (PeriodInfo ppi in subpr)
                    {
                        // Passing true places these pieces in front of the periods already in the
                        // result.
                        result.AddPeriod(ppi, true);
                    }
                }
                // last pseudoperiod
                PeriodInfo lastPeriod = periods[periods.Count - 1];
                // LastIndex + 1 is the rising edge that opened the unfinished trailing period, so
                // this counts that edge and everything after it; 100 samples with LastIndex 79
                // leave 20.
                int remainedSamples = samplesArray.Length - (lastPeriod.LastIndex + 1);
                if (remainedSamples >= phis.MinimumPeriodLength)
                {
                    // Sized like the first pseudoperiod: 25 remaining samples with an average of
                    // 10 give 2 pieces over 20 samples and the last 5 are not used. The slice has
                    // no further rise, so GetPeriod reads it without throwing.
                    int subperiodsCount = Math.Max((int)(remainedSamples * 1.0 / phis.AveragePeriodLength), 1);
                    int lastPseudLength = Math.Max((int)(subperiodsCount * phis.AveragePeriodLength), phis.MinimumPeriodLength);
                    lastPseudLength = Math.Min(lastPseudLength, remainedSamples);

                    List<PeriodInfo> subpr = SplitPseudoPeriod(
                        SubArray(samplesArray, lastPeriod.LastIndex + 1, lastPseudLength), subperiodsCount, lastPeriod.LastIndex + 1);
                    foreach (PeriodInfo ppi in subpr)
                    {
                        result.AddPeriod(ppi);
                    }
                }
                #endregion
            }
            #endregion

            #region regular and simple analasys
            else
            {
                // Without pseudo-periods only the complete periods between rising edges are
                // reported, each as found.
                for (int i = 0; i < periods.Count; i++)
                {
                    PeriodInfo op = periods[i];
                    result.AddPeriod(op);
                }
            } // regular vs pseudoperiod analasys
            #endregion

            #region building pwn array
            // The per-sample array uses only the real periods from the scan, never the
            // pseudo-periods, so it comes out the same in both modes.
            foreach (PeriodInfo p in periods)
            {
                // The bound LastIndex + 2 also writes the sample after the period's end; that is
                // the next period's start and is overwritten when that period is processed in
                // order, so only the last period leaves its value one sample beyond its span. The
                // length check keeps that extra slot inside the array.
                for (int i = p.StartIndex; i < p.LastIndex + 2; i++)
                {
                    if (pwm.Length > i)
                    {
                        pwm[i] = p.DutyCycle;
                    }
                }
            }
            #endregion

            return true;
        } // AnalyzePwmSignal(bool[] ....

        /// <summary>
        /// Инвертирование значений массива значений сигнала.
        /// </summary>
        /// <param name="samplesArray"></param>
        private static void InvertBoolArray(bool[] samplesArray)
        {
            for (int i = 0, arrayLen = samplesArray.Length; i < arrayLen; i++)
            {
                samplesArray[i] = !samplesArray[i];
            }
        }

        /// <summary>
        /// Разбиение целочисленного значения на заданное число целочисленных субпериодов.
        /// </summary>
        /// <param name="val">Разбиваемое значение</param>
        /// <param name="subParts">Число частей</param>
        /// <returns>Массив частей</returns>
        private static List<int> SplitInt(int val, int subParts)
        {
            // Splits val recursively: the first part is val / subParts rounded half away from zero
            // and the rest is split among subParts - 1 parts, so the parts always sum to val. 10
            // into 3: 3.33 gives 3, then 7 into 2: 3.5 gives 4, then 3, giving [3, 4, 3].
            if (subParts < 1)
                return new List<int>();
            else if (subParts == 1)
                return new List<int>() { val };
            else
            {
                
                double oneSubDoub = val / (double) subParts;
                int oneSub = (int)Math.Round(oneSubDoub, MidpointRounding.AwayFromZero); 
                int remain = val - oneSub;
               
                List<int> result = new List<int>() { oneSub }; // append 1 of k parts of original value

                result.AddRange(SplitInt(remain, subParts - 1));// append remain (length-k) and reduce k

                return result;
            }
        }

        /// <summary>
        /// получение PeriodInfo из массива samples начиная с индекса periodsStartIndex (включительно)
        /// периоды periodsLen. 1/0/0/0/0/0/0/1 - 8. Ширина - число с единицы до единицы (или до конца)
        /// </summary>
        /// <param name="samples"></param>
        /// <param name="periodsStartIndex"></param>
        /// <param name="periodsLen"></param>
        /// <returns></returns>
        private static PeriodInfo GetPeriod(bool[] samples, int periodsStartIndex, int periodsLen)
        {
            // The first sample counts toward the pulse when true and each later true adds one, so
            // PulseLength is the number of true samples in the slice. Any false-to-true step
            // inside the slice throws, as a period here may hold only a leading high run.
            bool buff = samples[periodsStartIndex];
            PeriodInfo result = new PeriodInfo() {
                StartIndex = periodsStartIndex, PeriodLength = periodsLen,
                PulseLength = buff ? 1 : 0}; // start pulse == 1

            for (int i = periodsStartIndex + 1; i < periodsStartIndex + periodsLen; i++)
            {
                bool val = samples[i];

                if (val) result.PulseLength++;
                if (val && !buff) { throw new Exception("Incorrect periods structure: illegal Raising edge in the middle of a period. Error in the calling method"); }
                buff = val;

            }

            return result;
        }

        /// <summary>
        /// Расчет PWM-характеристик сигнала (версия этого метода для double-данных - сначала выполняет бинаризацию массива данных).
        /// </summary>
        /// <param name="samplingFrequencyHz">Частота дискретизации сигнала в Герцах</param>
        /// <param name="samplesArray">Массив значений сигнала</param>
        /// <param name="result"></param>
        /// <param name="analysePseudoPeriods"></param>
        /// <param name="invert">Параметр, указывающий на необходимость инвертирования всех значений сигнала перед анализом</param>
        /// <param name="pwm"></param>
        /// <returns></returns>
        public static bool AnalyzePwmSignal(double samplingFrequencyHz, double[] samplesArray, out PwmAnalysisResult result, bool analysePseudoPeriods, bool invert, out double[] pwm)
        {
            // Thresholds with the default 1/3 band before running the boolean analysis.
            return AnalyzePwmSignal(samplingFrequencyHz, BinarizeSamplesArray(samplesArray), out result, analysePseudoPeriods, invert, out pwm);
        }

        /// <summary>
        /// Бинаризация массива значений сигнала - применение порогового преобразования. Параметры порогового преобразования определяет данный метод.
        /// </summary>
        /// <param name="samplesArray">Массив значений</param>
        /// <param name="threshold">Порог для преобразования</param>
        /// <returns></returns>
        public static bool[] BinarizeSamplesArray(double[] samplesArray, double threshold = 1.0 / 3.0)
        {
            // Finds the signal range in one pass; each threshold sits threshold × range in from
            // its end, so values 0..3 with 1/3 give 1 and 2. A constant signal has range 0, both
            // thresholds equal the value, and every sample becomes true, which leaves no edges to
            // analyse.
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (double v in samplesArray)
            {
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
            double ampl = max - min;
            double thresholdMin = min + ampl * threshold;
            double thresholdMax = max - ampl * threshold;

            return BinarizeSamplesArray(samplesArray, thresholdMin, thresholdMax);
        }

        /// <summary>
        /// Бинаризация массива значений сигнала - применение порогового преобразования.
        /// </summary>
        /// <param name="samplesArray">Массив значений</param>
        /// <param name="thresholdMin">Минимальный порог для преобразования</param>
        /// <param name="thresholdMax">Максимальный порог для преобразования</param>
        /// <returns></returns>
        public static bool[] BinarizeSamplesArray(double[] samplesArray, double thresholdMin, double thresholdMax)
        {
            // Resizing an empty array gives a new all-false array of the input's length.
            bool[] result = new bool[0];
            Array.Resize(ref result, samplesArray.Length);

            // Hysteresis: at or above thresholdMax gives true, at or below thresholdMin gives
            // false, and values in between repeat the previous result, starting from false, so
            // noise inside the band makes no extra edges. The upper test comes first, so if the
            // thresholds cross, a value matching both becomes true.
            bool prev = false;
            for (int i = 0; i < samplesArray.Length; i++)
            {
                double samp = samplesArray[i];
                bool r = prev;
                if (samp >= thresholdMax)
                {
                    r = true;
                }
                else if (samp <= thresholdMin)
                {
                    r = false;
                }
                result[i] = r;
                prev = r;
            }
            return result;
        }

        /// <summary>
        /// Бинаризация массива значений сигнала - применение порогового преобразования. Параметры порогового преобразования определяет данный метод.
        /// </summary>
        /// <param name="samplesArray">Массив значений</param>
        /// <returns></returns>
        public static double[] BinarizeSamplesToDoubleArray(double[] samplesArray)
        {
            // Same range and 1/3 band as BinarizeSamplesArray, but the result holds 1.0 and 0.0
            // instead of booleans.
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (double v in samplesArray)
            {
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
            double ampl = max - min;
            double thresholdMin = min + ampl / 3.0;
            double thresholdMax = max - ampl / 3.0;

            return BinarizeSamplesToDoubleArray(samplesArray, thresholdMin, thresholdMax);
        }

        /// <summary>
        /// Бинаризация массива значений сигнала - применение порогового преобразования.
        /// </summary>
        /// <param name="samplesArray">Массив значений</param>
        /// <param name="thresholdMin">Минимальный порог для преобразования</param>
        /// <param name="thresholdMax">Максимальный порог для преобразования</param>
        /// <returns></returns>
        public static double[] BinarizeSamplesToDoubleArray(double[] samplesArray, double thresholdMin, double thresholdMax)
        {
            double[] result = new double[0];
            Array.Resize(ref result, samplesArray.Length);

            // Same hysteresis rule as the boolean version, with in-band samples at the start
            // reading 0.0.
            bool prev = false;
            for (int i = 0; i < samplesArray.Length; i++)
            {
                double samp = samplesArray[i];
                bool r = prev;
                if (samp >= thresholdMax)
                {
                    r = true;
                }
                else if (samp <= thresholdMin)
                {
                    r = false;
                }
                result[i] = r ? 1.0 : 0.0;
                prev = r;
            }
            return result;
        }


        /// <summary>
        /// Структура, описывающая информацию о периоде сигнала.
        /// </summary>
        public struct PeriodInfo
        {
            /// <summary>
            /// Индекс в массиве сэмплированных значений начала периода (PWM-волны)
            /// </summary>
            public int StartIndex;

            /// <summary>
            /// Длина PWM-волны
            /// </summary>
            public int PeriodLength;

            /// <summary>
            /// Длина пульса внутри PWM-волны
            /// </summary>
            public int PulseLength;

            /// <summary>
            /// Индекс в массиве сэмплированных значений, соответствующий концу PWM-волны
            /// </summary>
            public int LastIndex
            {
                get {
                    // Inclusive end index: start 1 with length 4 ends at 4, one before the next
                    // rising edge at 5.
                    return StartIndex + PeriodLength - 1;
                }
            }

            /// <summary>
            /// Скважность (PWM) волны
            /// </summary>
            public double DutyCycle
            {
                get
                {
                    // A PeriodLength of 0 gives NaN or infinity; AddPeriod refuses such periods,
                    // and periods from the scan always have positive length.
                    return PulseLength / (double)PeriodLength;
                }
            }

            /// <summary>
            /// Длина паузы внутри PWM-волны
            /// </summary>
            public int LowLength
            {
                get
                {
                    return PeriodLength - PulseLength;
                }
            }

            public void InitValues()
            {
                // Restores the same "no period yet" state as the constructor with -1; the struct's
                // default value has StartIndex 0 instead.
                StartIndex = -1;
                PeriodLength = 0;
                PulseLength = 0;
            }

            public void InitValues(int startIndex, int periodLength, int pulseLength)
            {
                StartIndex = startIndex;
                PeriodLength = periodLength;
                PulseLength = pulseLength;
            }

            public PeriodInfo(int startIndex)
            {
                this.StartIndex = startIndex;
                PeriodLength = 0;
                PulseLength = 0;
            }

            public override string ToString()
            {
                // Keeps the default struct text if building the detailed one throws.
                string result= base.ToString();
                try
                {
                    result = "PWM-period {start index: " + StartIndex + "; " +
                        "total length: " + PeriodLength + "; " +
                        "pulse length: " + PulseLength + "; " +
                        "last index: " + LastIndex + "; " +
                        "duty cycle: " + Math.Round(DutyCycle, 4) + "}";
                }catch(Exception e)
                {
                }
                return result;
            }
        }

        /// <summary>
        /// Класс, содержащий результаты PWM-анализа.
        /// </summary>
        public class PwmAnalysisResult
        {
            /// <summary>
            /// Running sums kept by AddPeriod, over all added periods, of period samples and pulse
            /// samples; the frequency and duty-cycle members derive from them.
            /// </summary>
            private int usedSamplesCount;
            private int totalPulseLength;

            public readonly double BaseFrequencyHzMinimumAllowed;
            public readonly double BaseFrequencyHzMaximumAllowed;

            /// <summary>
            /// Используемая при вычислениях частота дискретизации
            /// </summary>
            public readonly double UsedSamplingFrequency;

            /// <summary>
            /// Количество сэмплов, подвергнутых анализу
            /// </summary>
            public readonly int InputSamplesCount;

            /// <summary>
            /// Список скважностей волн (см. DutyCycle в PeriodInfo)
            /// </summary>
            public readonly List<double> PeriodsDutyCycles;

            /// <summary>
            /// Список длин PWM-волн (PeriodLength)
            /// </summary>
            public readonly List<double> PeriodsLength;

            /// <summary>
            /// Массив информации о волнах (PWM-волны)
            /// </summary>
            public readonly List<PeriodInfo> PeriodsList;

            public double MeasurementAccuracyAbs
            {
                get
                {
                    // Works out to PeriodsCount / UsedSamplesCount, one over the average period in
                    // samples: 10 periods over 1000 samples give 0.01.
                    return BaseFrequency / UsedSamplingFrequency;
                }
            }

            public double MeasurementAccuracyRel
            {
                get
                {
                    // Divided once more by PeriodsCount, which leaves 1 / UsedSamplesCount: 0.001
                    // for the same example.
                    return BaseFrequency / UsedSamplingFrequency * (1.0 / PeriodsCount);
                }
            }

            public int UsedSamplesCount
            {
                get { return usedSamplesCount; }
            }

            /// <summary>
            /// Суммарная длина импульсов (PulseLength) в PWM-волнах
            /// </summary>
            public int TotalPulseLength
            {
                get { return totalPulseLength; }
            }
            /// <summary>
            /// Число волн
            /// </summary>
            public int PeriodsCount
            {
                get { return PeriodsList.Count; }
            }


            /// <summary>
            /// Skips periods of zero or negative length so averages never count empty spans.
            /// Otherwise it adds the period to the running sums and to the three parallel lists,
            /// appended or, with atTheBeginning, inserted at the front, which keeps the lists equal
            /// in length as IsValid checks, and bumps the count for its length.
            /// </summary>
            internal void AddPeriod(PeriodInfo pi, bool atTheBeginning = false)
            {
                if (pi.PeriodLength <= 0) return;
                usedSamplesCount += pi.PeriodLength;
                totalPulseLength += pi.PulseLength;

                if (atTheBeginning)
                {
                    PeriodsList.Insert(0, pi);
                    PeriodsDutyCycles.Insert(0, pi.DutyCycle);
                    PeriodsLength.Insert(0, pi.PeriodLength);
                }
                else
                {
                    PeriodsList.Add(pi);
                    PeriodsDutyCycles.Add(pi.DutyCycle);
                    PeriodsLength.Add(pi.PeriodLength);
                }

                // Inside this class the name resolves to the length-to-count dictionary field
                // below, not to the nested histogram class.
                if (!PeriodsLengthsHistogramm.ContainsKey(pi.PeriodLength))
                {
                    PeriodsLengthsHistogramm.Add(pi.PeriodLength, 0);
                }
                PeriodsLengthsHistogramm[pi.PeriodLength]++;
            }

            /// <summary>
            /// Средняя скважность (PWM) сигнала
            /// </summary>
            public double AverageDutyCycle
            {
                get
                {
                    // Weighted by samples rather than a mean of per-period duty cycles: periods
                    // with pulse 1 of 2 and 3 of 4 give 4/6 ≈ 0.667, not 0.625. With no periods
                    // the result is NaN.
                    return totalPulseLength / (double)UsedSamplesCount;
                }
            }
            /// <summary>
            /// Длительность одного сэмпла
            /// </summary>
            public double SampleDuration
            {
                get
                {
                    return 1 / UsedSamplingFrequency;
                }
            }
            /// <summary>
            /// Средняя длительность волны (в секундах)
            /// </summary>
            private double AveragePeriodDuration
            {
                get
                {
                    // Mean period in samples times one sample's duration: 1000 samples over 10
                    // periods at 10 kHz is 100 × 0.0001 = 0.01 s, so BaseFrequency is 100 Hz.
                    return UsedSamplesCount / (double)PeriodsCount * SampleDuration;
                }
            }
            /// <summary>
            /// Тактовая частота сигнала
            /// </summary>
            public double BaseFrequency
            {
                get {
                    return 1 / AveragePeriodDuration;
                }
            }

            public readonly Dictionary<int, int> PeriodsLengthsHistogramm = new Dictionary<int, int>();

            public bool IsValid
            {
                get
                {
                    bool result = false;

                    try
                    {
                        // The empty result left when AnalyzePwmSignal returns false already fails
                        // the PeriodsCount test; a set of periods with no pulse samples at all
                        // fails too.
                        result = 
                            (UsedSamplingFrequency > 0) && (PeriodsCount > 0) && (InputSamplesCount >= UsedSamplesCount) &&
                            (UsedSamplesCount >= totalPulseLength) && (totalPulseLength > 0) &&
                            (PeriodsCount == PeriodsDutyCycles.Count) && (PeriodsCount == PeriodsLength.Count);
                    }catch(Exception e)
                    { }
                    return result;
                }
            }

            /// <summary>
            /// The allowed-frequency bounds default to 0; sums start at zero and lists empty, so
            /// the result stays invalid until AddPeriod has run.
            /// </summary>
            public PwmAnalysisResult(double usedSamplingFrequency, int inputSamplesCount, double baseFrequencyHzMinimumAllowed = 0, double baseFrequencyMaximumAllowed = 0)
            {
                BaseFrequencyHzMinimumAllowed = baseFrequencyHzMinimumAllowed;
                BaseFrequencyHzMaximumAllowed = baseFrequencyMaximumAllowed;
                this.usedSamplesCount = 0;
                this.totalPulseLength = 0;
                UsedSamplingFrequency = usedSamplingFrequency;
                InputSamplesCount = inputSamplesCount;
                PeriodsList = new List<PeriodInfo>();
                PeriodsDutyCycles = new List<double>();
                PeriodsLength = new List<double>();
            }

            /// <summary>
            /// Дисперсия периода в сэмплах.
            /// </summary>
            /// <returns></returns>
            public double FrequencyVarianceSamplesPerPeriod()
            {
                int n = PeriodsCount;
                double sumPwSquares = 0;
                // Population variance (divided by n, not n - 1) of period lengths around their
                // mean UsedSamplesCount / n: lengths 9, 10 and 11 give 2/3. With no periods the
                // divisions give NaN.
                double expectedValue = usedSamplesCount / (double)n;

                foreach (PeriodInfo pwm in PeriodsList)
                {
                    sumPwSquares += Math.Pow(pwm.PeriodLength - expectedValue, 2);
                }
                double variancePwm = sumPwSquares / (double)n;
                return variancePwm;
            }

            public double DutyCycleVariance()
            {
                int n = PeriodsCount;
                double sumPwSquares = 0;
                // Centred on the sample-weighted AverageDutyCycle rather than the plain mean of
                // the duty cycles, and divided by the period count.
                double expectedValue = totalPulseLength / (double)UsedSamplesCount;

                foreach (PeriodInfo pwm in PeriodsList)
                {
                    sumPwSquares += Math.Pow(pwm.DutyCycle - expectedValue, 2);
                }
                double variancePwm = sumPwSquares / (double)n;
                return variancePwm;
            }

            /// <summary>
            /// Дисперсия частоты
            /// </summary>
            /// <returns></returns>
            public double FrequencyVarianceHz()
            {
                double sumPwSquares = 0;
                // Each period's own frequency, 1 / (length × sample duration), is compared with
                // BaseFrequency, which comes from the mean period: periods of 9 and 11 samples at
                // 1 kHz give 111.1 and 90.9 Hz around a base of 100 Hz.
                double expectedValue = this.BaseFrequency;

                foreach (PeriodInfo pwm in PeriodsList)
                {
                    double curPeriodHz = pwm.PeriodLength * SampleDuration;
                    double curFrequencyHz = 1.0 / curPeriodHz;
                    sumPwSquares += Math.Pow(curFrequencyHz - expectedValue, 2);
                }
                double variancePwm = sumPwSquares / (double)PeriodsCount;
                return variancePwm;
            }

            public double FrequencyStandardDeviationHz()
            {
                return Math.Sqrt(FrequencyVarianceHz());
            }

            public double DutyCycleStandardDeviationHz()
            {
                // Square root of DutyCycleVariance, so the spread is in duty-cycle fraction.
                return Math.Sqrt(DutyCycleVariance());
            }

            public double FrequencyStandardDeviationSamplesPerPeriod()
            {
                return Math.Sqrt(FrequencyVarianceSamplesPerPeriod());
            }
        }

        /// <summary>
        /// One bin per period length: how many periods had it, and how many base periods Calculate
        /// decided it holds, -1 until Calculate runs.
        /// </summary>
        public class HistogrammValue
        {
            public int FoundPeriodsCount;
            public int CalculatedSubPeriodsCount;
            public HistogrammValue()
            {
                FoundPeriodsCount = 0;
                CalculatedSubPeriodsCount = -1;
            }
        }

        public class PeriodsLengthsHistogramm
        {
            /// <summary>
            /// averagePeriodLength and the bins' sub-period counts are current only while dirtyFlag
            /// is false; Add sets it, and the readers recompute on demand.
            /// </summary>
            Dictionary<int, HistogrammValue> dict = new Dictionary<int, HistogrammValue>();
            private double averagePeriodLength;
            private bool dirtyFlag = true;
            private int minLen = int.MaxValue;
            private int maxLen = int.MinValue;

            public void Reset()
            {
                dict.Clear();
                minLen = int.MaxValue;
                maxLen = int.MinValue;
                averagePeriodLength = 0;
            }

            public int Count { get { return dict.Count; } }

            public void Add(int periodLength)
            {
                if (!dict.ContainsKey(periodLength))
                {
                    dict.Add(periodLength, new HistogrammValue());
                }
                dict[periodLength].FoundPeriodsCount++;

                // minLen feeds Calculate's choice of which lengths form the base period, and the
                // first/last pseudoperiod thresholds.
                minLen = Math.Min(minLen, periodLength);
                maxLen = Math.Max(maxLen, periodLength);
                dirtyFlag = true;
            }

            public int MinimumPeriodLength
            {
                get { return minLen;}
            }
            public int MaximumPeriodLength
            {
                get { return maxLen; }
            }
            public double MaxMinQuotient
            {
                // Minimum 10 and maximum 21 give 2.1; a zero minimum gives NaN.
                get { return minLen != 0 ? maxLen / (double)minLen : double.NaN; }
            }

            public double AveragePeriodLength
            {
                get {
                    // Without bins no average exists, so NaN is returned without calculating.
                    if (dict == null || dict.Count == 0) return double.NaN;
                    if (dirtyFlag) Calculate();
                    return averagePeriodLength;
                }
            }

            private void Calculate()
            {
                // calculate average
                // первый рассчет - на основе минимального значения

                int countSum = 0;
                int lengthSum = 0;

                foreach (KeyValuePair<int, HistogrammValue> kvp in dict)
                {
                    // The base period is the count-weighted mean of lengths whose ratio to the
                    // minimum rounds to 1, i.e. lengths below 1.5 × the minimum (exactly 1.5 ×
                    // rounds away to 2). Lengths 10 ×3, 11 ×1 and 21 ×1 give (30 + 11) / 4 =
                    // 10.25, leaving 21 out.
                    if (1 == (int) Math.Round(kvp.Key / (double) minLen, MidpointRounding.AwayFromZero))
                    {
                        countSum += kvp.Value.FoundPeriodsCount;
                        lengthSum += kvp.Key * kvp.Value.FoundPeriodsCount;
                    }
                }

                averagePeriodLength = lengthSum / (double)countSum;

                foreach (KeyValuePair<int, HistogrammValue> kvp in dict)
                {
                    // Each bin gets its length over that average rounded half away from zero: 10
                    // and 11 give 1, 21 gives 2.
                    kvp.Value.CalculatedSubPeriodsCount = (int)Math.Round(kvp.Key / (double)averagePeriodLength, MidpointRounding.AwayFromZero);
                }
                dirtyFlag = false;
            }

            public int GetSubPeriodsCount(int length)
            {
                if (dirtyFlag)
                {
                    Calculate();
                }

                // Lengths that were added use the count cached by Calculate; other lengths are
                // rounded against the current average on the spot and not stored.
                if (dict.ContainsKey(length))
                {
                    return dict[length].CalculatedSubPeriodsCount;
                }
                else return (int)Math.Round(length / averagePeriodLength, MidpointRounding.AwayFromZero);
            }
        }
    }
}
