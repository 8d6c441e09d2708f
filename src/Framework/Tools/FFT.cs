/*
 * Analyses sample matrices in which each row ("line") is one channel and each column is a sample
 * or a frequency bin. RealFFT windows each row and packs it as interleaved real/imaginary pairs.
 * It then runs an in-place radix-2 FFT (bit-reversal reorder, then butterfly passes) and turns the
 * result into scaled magnitudes and, optionally, phases aligned to the first row. GetRMS,
 * GetBaseFrequency, FFTAverage and FFTSmooth treat columns as frequency bins, while
 * CalculatePeakValues, AdjustBufferValues and CalculateSquareSignalParameters work on time-domain
 * rows. FFTAverage and AdjustBufferValues keep their history in a caller-owned list that must be
 * passed back on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORREVEX.Framework.Tools
{

	public static class FFT
	{

		#region Public methods

		/// <summary>
		/// Returns magnitudes with half as many columns as the largest power of two not above the
		/// input width; sign reports per row whether the real part of the DC bin is non-negative.
		/// </summary>
		public static double[,] RealFFT(double[,] realData, FFTWindow.FFTWindowType windowType, out bool[] sign)
		{
			var complexData = RealToComplex(realData, windowType);
			ComplexFFT(complexData, 1);
			var retval = ComplexToReal(complexData, windowType, out sign);
			return retval;
		}

		/// <summary>
		/// Same pipeline, also returning per-bin phases in degrees; refFreq caps how many low bins
		/// of row 0 set the phase alignment applied to every row.
		/// </summary>
		public static double[,] RealFFT(double[,] realData, out double[,] phaseData, int refFreq, FFTWindow.FFTWindowType windowType, out bool[] sign)
		{
			var complexData = RealToComplex(realData, windowType);
			ComplexFFT(complexData, 1);
			var retval = ComplexToReal(complexData, out phaseData, refFreq, windowType, out sign);
			return retval;
		}

		/// <summary>
		/// Transforms each row in place; rows hold interleaved real/imaginary pairs and are assumed
		/// to be twice a power of two wide. sign sets the direction of the rotation angle, and
		/// RealFFT passes 1.
		/// </summary>
		public static void ComplexFFT(double[,] data, int sign)
		{
			// The bit-reversal reorder has to run first, because the butterfly passes expect their
			// input in that order.
			SwapDataElements(data);
			Calculate(data, sign);
		}

		/// <summary>
		/// Splits each row's spectrum into fundamental, harmonics, DC and noise by root-sum-square,
		/// taking column i to lie at i*sampleRate/(2*columns) Hz and frequency[line] as that row's
		/// fundamental. window is the tolerance in Hz around each harmonic, and the return value is
		/// the total over all bins.
		/// </summary>
		public static double[] GetRMS(double[,] data, double[] frequency, double sampleRate, double window, out double[] rmsBase, out double[] thdAll, out double[] thdEven, out double[] thdOdd, out double[] noise, out double[] noiseTHD, out double[] dc, out double[] ac)
		{
			var retval = new double[data.GetLength(0)];
			thdAll = new double[data.GetLength(0)];
			thdEven = new double[data.GetLength(0)];
			thdOdd = new double[data.GetLength(0)];
			rmsBase = new double[data.GetLength(0)];
			noise = new double[data.GetLength(0)];
			noiseTHD = new double[data.GetLength(0)];
			dc = new double[data.GetLength(0)];
			ac = new double[data.GetLength(0)];

			//we can have different number of lines, but the number of frequencies should match
			for (int line = 0; line < data.GetLength(0); line++)
			{
				var rms = 0.0;
				var rmsthdEven = 0.0;
				var rmsthdOdd = 0.0;
				var rmsnoise = 0.0;
				double rmsdc = 0;
				// When the fundamental is not above the tolerance, harmonics can't be told apart,
				// so every bin is counted as DC.
				if (frequency[line] > window)
				{
					//we scan all points of the data
					for (int i = 0; i < data.GetLength(1); i++)
					{
						// Example: sampleRate 1000 with 500 columns gives 1 Hz per bin. With a 50
						// Hz fundamental and window 2, bin 101 gives n=2.02, which is 0.02*50=1 Hz
						// off, so it is the 2nd (even) harmonic; bin 75 gives n=1.5, 25 Hz off, so
						// it is noise.
						var f = i * (sampleRate / 2.0 / data.GetLength(1));
						var n = f / frequency[line];
						var n0 = Math.Round(n);
						var d = Math.Abs(n - n0);
						//we compare the distance of n0 to n in Hz
						if (d * frequency[line] <= window)
						{
							var _n0 = Convert.ToInt32(n0);
							// Harmonic 0 is DC and 1 is the fundamental; higher orders are split
							// by parity into even and odd distortion.
							switch (_n0)
							{
								case 0:
									rmsdc += Math.Pow(data[line, i], 2);
									break;
								case 1:
									rms += Math.Pow(data[line, i], 2);
									break;
								default:
									if ((_n0 % 2) == 0)
									{
										rmsthdEven += Math.Pow(data[line, i], 2);
									}
									else
									{
										rmsthdOdd += Math.Pow(data[line, i], 2);
									}
									break;

							}
						}
						else
						{
							rmsnoise += Math.Pow(data[line, i], 2);
						}
					}
				}
				else
				{
					for (int i = 0; i < data.GetLength(1); i++)
					{
						rmsdc += Math.Pow(data[line, i], 2);
					}
				}//count frequencies

				// Every output is the square root of summed squared magnitudes, not normalised by
				// bin count; ac leaves out only DC, and noiseTHD leaves out only the fundamental
				// and DC.
				thdAll[line] = Math.Sqrt(rmsthdEven + rmsthdOdd);
				thdOdd[line] = Math.Sqrt(rmsthdOdd);
				thdEven[line] = Math.Sqrt(rmsthdEven);

				rmsBase[line] = Math.Sqrt(rms);
				noise[line] = Math.Sqrt(rmsnoise);
				noiseTHD[line] = Math.Sqrt(rmsnoise + rmsthdEven + rmsthdOdd);

				dc[line] = Math.Sqrt(rmsdc);
				ac[line] = Math.Sqrt(rmsthdEven + rmsthdOdd + rmsnoise + rms);

				retval[line] = Math.Sqrt(rmsthdEven + rmsthdOdd + rmsnoise + rmsdc + rms);
			}//for every line
			return retval;
		}

		/// <summary>
		/// Measures rise, fall, high and low times in milliseconds, and the duty cycle, for each
		/// row of a time-domain square wave. min, max and ptop are per-row inputs such as
		/// CalculatePeakValues produces. lowerThreshold and upperThreshold are fractions of ptop
		/// above min. If sampleRate is not positive, all outputs stay 0.
		/// </summary>
		public static void CalculateSquareSignalParameters(double sampleRate, double[,] data, double[] min, double[] max, double[] ptop, out double[] riseTime, out double[] fallTime, out double[] highTime, out double[] lowTime, double lowerThreshold, double upperThreshold, out double[] dutyCycle)
		{
			var lines = data.GetLength(0);
			var time = data.GetLength(1);
			riseTime = new double[lines];
			fallTime = new double[lines];
			highTime = new double[lines];
			lowTime = new double[lines];
			dutyCycle = new double[lines];

			if (sampleRate > 0)
			{
				for (var line = 0; line < lines; line++)
				{
					var state = States.Unknown;
					// avg is the mid level that times the high and low phases, while lTh and hTh
					// bound the edges for rise and fall times. Example: min 0, max 5, ptop 5 and
					// thresholds 0.1/0.9 give lTh 0.5, hTh 4.5 and avg 2.5.
					var avg = (max[line] + min[line]) / 2.0;
					var lTh = min[line] + ptop[line] * lowerThreshold;
					var hTh = min[line] + ptop[line] * upperThreshold;


					// Sample indices set by the state machine: eRE and eFE are mid-level crossings
					// that start a high or low phase, and eFE2 and eRE2 the crossings that end
					// them. eRS/eFS mark where an edge leaves its starting threshold, and pHS/pLS
					// where it passes the far one.
					var eFE = 0;
					var eRE2 = 0;
					var eRE = 0;
					var eFE2 = 0;

					var pLS = 0;
					var pHS = 0;
					var eFS = 0;
					var eRS = 0;

					var i = 0;
					// The walk first waits for a level beyond either threshold, then follows edges
					// until a third edge passes its far threshold (Ready). Several ifs in one case
					// can fire on the same sample: a jump from above hTh to below lTh sets eFS,
					// eFE and pLS to one index, giving a 0 ms fall time. A sample that falls back
					// past the threshold it came from returns the walk to the previous phase
					// state.
					while (i < time && state != States.Ready)
					{
						var val = data[line, i];
						switch (state)
						{
							case States.Unknown:
								if (val > hTh)
									state = States.StartWithHigh;
								else if (val < lTh)
									state = States.StartWithLow;
								break;
							case States.StartWithHigh:
								if (val < hTh)
								{
									eFS = i;
									state = States.FirstEdgeFallingBegin;
								}
								if (val < avg)
								{
									eFE = i;
									state = States.FirstEdgeFallingEnd;
								}
								if (val < lTh)
								{
									pLS = i;
									state = States.FirstPhaseLow;
								}
								break;
							case States.StartWithLow:
								if (val > lTh)
								{
									eRS = i;
									state = States.FirstEdgeRisingBegin;
								}
								if (val > avg)
								{
									eRE = i;
									state = States.FirstEdgeRisingEnd;
								}
								if (val > hTh)
								{
									pHS = i;
									state = States.FirstPhaseHigh;
								}
								break;
							case States.FirstEdgeFallingBegin:
								if (val > hTh)
									state = States.StartWithHigh;
								if (val < avg)
								{
									eFE = i;
									state = States.FirstEdgeFallingEnd;
								}
								if (val < lTh)
								{
									pLS = i;
									state = States.FirstPhaseLow;
								}
								break;
							case States.FirstEdgeFallingEnd:
								if (val > hTh)
									state = States.StartWithHigh;
								if (val < lTh)
								{
									pLS = i;
									state = States.FirstPhaseLow;
								}
								break;
							case States.FirstEdgeRisingBegin:
								if (val < lTh)
									state = States.StartWithLow;
								if (val > avg)
								{
									eRE = i;
									state = States.FirstEdgeRisingEnd;
								}
								if (val > hTh)
								{
									pHS = i;
									state = States.FirstPhaseHigh;
								}
								break;
							case States.FirstEdgeRisingEnd:
								if (val < lTh)
									state = States.StartWithLow;
								if (val > hTh)
								{
									pHS = i;
									state = States.FirstPhaseHigh;
								}
								break;
							case States.FirstPhaseHigh:
								if (val < hTh)
								{
									eFS = i;
									state = States.SecondEdgeFallingBegin;
								}
								if (val < avg)
								{
									eFE2 = eFE = i;
									state = States.SecondEdgeFallingEnd;
								}
								if (val < lTh)
								{
									pLS = i;
									state = States.SecondPhaseLow;
								}
								break;
							case States.FirstPhaseLow:
								if (val > lTh)
								{
									eRS = i;
									state = States.SecondEdgeRisingBegin;
								}
								if (val > avg)
								{
									eRE2 = eRE = i;
									state = States.SecondEdgeRisingEnd;
								}
								if (val > hTh)
								{
									pHS = i;
									state = States.SecondPhaseHigh;
								}
								break;
							case States.SecondEdgeFallingBegin:
								if (val > hTh)
									state = States.FirstPhaseHigh;
								if (val < avg)
								{
									eFE2 = eFE = i;
									state = States.SecondEdgeFallingEnd;
								}
								if (val < lTh)
								{
									pLS = i;
									state = States.SecondPhaseLow;
								}
								break;
							case States.SecondEdgeFallingEnd:
								if (val > hTh)
									state = States.FirstPhaseHigh;
								if (val < lTh)
								{
									pLS = i;
									state = States.SecondPhaseLow;
								}
								break;
							case States.SecondEdgeRisingBegin:
								if (val < lTh)
									state = States.FirstPhaseLow;
								if (val > avg)
								{
									eRE2 = eRE = i;
									state = States.SecondEdgeRisingEnd;
								}
								if (val > hTh)
								{
									pHS = i;
									state = States.SecondPhaseHigh;
								}
								break;
							case States.SecondEdgeRisingEnd:
								if (val < lTh)
									state = States.FirstPhaseLow;
								if (val > hTh)
								{
									pHS = i;
									state = States.SecondPhaseHigh;
								}
								break;
							case States.SecondPhaseHigh:
								if (val < hTh)
									state = States.ThirdEdgeFallingBegin;
								if (val < avg)
								{
									eFE2 = i;
									state = States.ThirdEdgeFallingEnd;
								}
								if (val < lTh)
									state = States.Ready;
								break;
							case States.SecondPhaseLow:
								if (val > lTh)
									state = States.ThirdEdgeRisingBegin;
								if (val > avg)
								{
									eRE2 = i;
									state = States.ThirdEdgeRisingEnd;
								}
								if (val > hTh)
									state = States.Ready;
								break;
							case States.ThirdEdgeFallingBegin:
								if (val > hTh)
									state = States.SecondPhaseHigh;
								if (val < avg)
								{
									eFE2 = i;
									state = States.ThirdEdgeFallingEnd;
								}
								if (val < lTh)
									state = States.Ready;
								break;
							case States.ThirdEdgeFallingEnd:
								if (val > hTh)
									state = States.SecondPhaseHigh;
								if (val < lTh)
									state = States.Ready;
								break;
							case States.ThirdEdgeRisingBegin:
								if (val < lTh)
									state = States.SecondPhaseLow;
								if (val > avg)
								{
									eRE2 = i;
									state = States.ThirdEdgeRisingEnd;
								}
								if (val > hTh)
									state = States.Ready;
								break;
							case States.ThirdEdgeRisingEnd:
								if (val < lTh)
									state = States.SecondPhaseLow;
								if (val > hTh)
									state = States.Ready;
								break;
							default:
								break;
						}
						i++;
					}

					// Each guard leaves its output at 0 when the closing index never got past the
					// opening one, for instance when the row ends before the third edge. Example:
					// eRE 10 and eFE2 60 at 10000 samples/s give a high time of 5 ms.
					if (eFE2 > eRE)
					{
						highTime[line] = ((double)(eFE2 - eRE)) / sampleRate * 1000;
					}

					if (eRE2 > eFE)
					{
						lowTime[line] = ((double)(eRE2 - eFE)) / sampleRate * 1000;
					}

					if (pLS > eFS)
					{
						fallTime[line] = ((double)(pLS - eFS)) / sampleRate * 1000;
					}

					if (pHS > eRS)
					{
						riseTime[line] = ((double)(pHS - eRS)) / sampleRate * 1000;
					}

					// The duty cycle is the high time's share of high plus low time (0..1), left
					// at 0 when neither was measured.
					var time2 = lowTime[line] + highTime[line];
					if (time2 > 0)
					{
						dutyCycle[line] = highTime[line] / time2;
					}
				}
			}
		}

		/// <summary>
		/// Overload that discards the per-row minimum and maximum.
		/// </summary>
		public static void CalculatePeakValues(double[,] data, out double[] peak, out double[] rms, out double[] dc, out double[] ac)
		{
			double[] min, max;
			CalculatePeakValues(data, out peak, out rms, out dc, out ac, out min, out max);
		}

		/// <summary>
		/// Per row this computes min and max, peak as max minus min, rms as the root of the mean
		/// square, dc as the mean and ac from rms and dc, using every sample of the row.
		/// </summary>
		public static void CalculatePeakValues(double[,] data, out double[] peak, out double[] rms, out double[] dc, out double[] ac, out double[] min, out double[] max)
		{
			var lines = data.GetLength(0);
			var time = data.GetLength(1);
			min = new double[lines];
			max = new double[lines];
			rms = new double[lines];
			dc = new double[lines];
			ac = new double[lines];
			peak = new double[lines];
			for (int line = 0; line < lines; line++)
			{
				//init
				min[line] = Double.MaxValue;
				// Starting from the extreme doubles makes the first sample replace both.
				max[line] = Double.MinValue;
				for (int t = 0; t < time; t++)
				{
					if (data[line, t] < min[line])
					{
						min[line] = data[line, t];
					}
					if (data[line, t] > max[line])
					{
						max[line] = data[line, t];
					}

					rms[line] += Math.Pow(data[line, t], 2);
					dc[line] = dc[line] + data[line, t];
				}
				peak[line] = max[line] - min[line];
				rms[line] = Math.Sqrt(rms[line] / time);
				dc[line] = dc[line] / time;
				// AC is the square root of RMS² - DC², taken as 0 if rounding makes the
				// difference slightly negative.
				ac[line] = Math.Sqrt(Math.Max(0.0, Math.Pow(rms[line], 2.0) - Math.Pow(dc[line], 2.0)));
			}
		}

		/// <summary>
		/// Estimates each row's fundamental in Hz from a magnitude spectrum whose column i lies at
		/// i*sampleRate/(2*columns) Hz. Bins at or below firstIndex (1, 2 or 3 by window type) are
		/// never summed, and a window type not in the switch throws.
		/// </summary>
		public static double[] GetBaseFrequency(double[,] data, double sampleRate, double window, FFTWindow.FFTWindowType fftWindowType)
		{
			var retval = new double[data.GetLength(0)];
			int firstIndex;

			switch (fftWindowType)
			{
				default:
					throw new ArgumentOutOfRangeException();
				case FFTWindow.FFTWindowType.Rectangular:
					firstIndex = 1;
					break;
				case FFTWindow.FFTWindowType.Hanning:
				case FFTWindow.FFTWindowType.Hamming:
					firstIndex = 2;
					break;
				case FFTWindow.FFTWindowType.Blackman:
				case FFTWindow.FFTWindowType.Nuttall:
					firstIndex = 3;
					break;
			}

			// Converts the tolerance window from Hz to bins, with a minimum of 2; e.g. sampleRate
			// 1000 and 500 columns (1 Hz per bin) with window 3 give 6 bins.
			var windowScale = Math.Max(2, Convert.ToInt32(Math.Round(window * 2 * data.GetLength(1) / sampleRate)));
			for (int line = 0; line < data.GetLength(0); line++)
			{
				int p = 0;
				double pVal = 0.0;
				// Coarse search for the centre of the five-bin group with the largest summed
				// power. Starting and stopping windowScale bins from the row's ends keeps the
				// later ±windowScale sums inside the row.
				for (int i = windowScale + 1; i < (data.GetLength(1) - windowScale); i++)
				{
					var sum = 0.0;
					for (int j = -2; j <= 2; j++)
					{
						var ii = i + j;
						if (ii > firstIndex)
							sum += Math.Pow(data[line, ii], 2);
					}
					if (sum > pVal)
					{
						pVal = sum;
						p = i;

					}
				}

				// A peak within twice windowScale bins of DC, or no peak found (p stays 0), yields
				// 0 Hz.
				if (p > windowScale * 2)
				{
					pVal = 0;
					for (int i = -windowScale; i <= windowScale; i++)
					{
						var ii = p + i;
						if (ii > firstIndex)
							pVal += Math.Pow(data[line, ii], 2);
					}
					// Refines the peak to the power-weighted mean bin over p±windowScale and
					// converts it to Hz; e.g. equal power in bins 49, 50 and 51 gives bin 50, i.e.
					// 50 Hz at 1 Hz per bin.
					var val1 = 0.0;
					for (int i = -windowScale; i <= windowScale; i++)
					{
						var ii = p + i;
						if (ii > firstIndex)
							val1 += Math.Pow(data[line, ii], 2) * ii;
					}
					retval[line] = val1 * sampleRate / (2.0 * pVal * data.GetLength(1));

				}
				else
				{
					retval[line] = 0;
				}
			}//for line
			return retval;
		}

		/// <summary>
		/// Power-averages successive spectra: each point becomes the root mean square of that point
		/// across the last averageCount spectra held in buffer. With averageCount 1 or less, the
		/// input is returned unchanged and buffer isn't touched. Example: values 3 and 4 at one
		/// point average to sqrt((9+16)/2) ≈ 3.54.
		/// </summary>
		public static double[,] FFTAverage(double[,] realFFT, int averageCount, bool reset, List<double[,]> buffer)
		{
			if (averageCount > 1)
			{
				var lines = realFFT.GetLength(0);
				var points = realFFT.GetLength(1);

				//if reset is true, clear buffer
				if (reset)
				{
					buffer.Clear();
				}
				else
				{
					//we check if there are ffts in the buffer and the dimension matches
					if (buffer.Count > 0)
					{
						var firstFFT = buffer[0];
						// A spectrum of a different size starts the average over, since its points
						// can't be matched with the stored ones.
						if (firstFFT.GetLength(0) != lines || firstFFT.GetLength(1) != points)
						{
							buffer.Clear();
						}
					}
				}
				//we add the current value
				buffer.Add(realFFT);

				//keep due average limit
				if (buffer.Count > averageCount)
				{
					// At most one oldest entry is dropped per call. The list holds the passed
					// arrays by reference, so changing an input array later changes the averages
					// it takes part in.
					buffer.RemoveAt(0);
				}

				//calculate the avergae
				realFFT = new double[lines, points];
				// Squares of every buffered spectrum are summed into the newly allocated result;
				// the buffered arrays are only read.
				foreach (var fft in buffer)
				{
					for (int line = 0; line < lines; line++)
					{
						for (int point = 0; point < points; point++)
						{
							realFFT[line, point] += Math.Pow(fft[line, point], 2);
						}
					}
				}
				var divider = buffer.Count;
				for (int line = 0; line < lines; line++)
				{
					for (int point = 0; point < points; point++)
					{
						realFFT[line, point] = Math.Sqrt(realFFT[line, point] / divider);
					}
				}
			}
			return realFFT;
		}
		#endregion

		#region private methods
		/// <summary>
		/// States of the walk in CalculateSquareSignalParameters. The chain from StartWithLow runs
		/// rising edge, high, falling edge, low, rising edge; the chain from StartWithHigh mirrors
		/// it, and Ready ends the scan.
		/// </summary>
		private enum States
		{
			Unknown,
			StartWithLow,
			FirstEdgeRisingBegin,
			FirstEdgeRisingEnd,
			FirstPhaseHigh,
			SecondEdgeFallingBegin,
			SecondEdgeFallingEnd,
			SecondPhaseLow,
			ThirdEdgeRisingBegin,
			ThirdEdgeRisingEnd,
			StartWithHigh,
			FirstEdgeFallingBegin,
			FirstEdgeFallingEnd,
			FirstPhaseLow,
			SecondEdgeRisingBegin,
			SecondEdgeRisingEnd,
			SecondPhaseHigh,
			ThirdEdgeFallingBegin,
			ThirdEdgeFallingEnd,
			Ready
		}

		private static void Swap(ref double a, ref double b)
		{
			var t = a;
			a = b;
			b = t;
		}

		private static double[,] ComplexToReal(double[,] complexData, FFTWindow.FFTWindowType windowType, out bool[] sign)
		{
			var retval = ComplexToAbs(complexData, windowType, out sign);
			return retval;
		}

		/// <summary>
		/// Phases come from the same complex data and use the magnitudes to skip bins too weak to
		/// carry a phase.
		/// </summary>
		private static double[,] ComplexToReal(double[,] complexData, out double[,] phaseData, int refFreq, FFTWindow.FFTWindowType windowType, out bool[] sign)
		{
			var retval = ComplexToAbs(complexData, windowType, out sign);
			phaseData = ComplexToPhase(complexData, retval, refFreq);
			return retval;
		}

		/// <summary>
		/// Returns phases in degrees, -180..180, with numColumns/4 bins per row. Row 0 sets a slope
		/// adjust (degrees per bin) from its bins 1..refFreq, and every row's phase at bin f then
		/// has f*adjust subtracted, aligning all rows to row 0.
		/// </summary>
		private static double[,] ComplexToPhase(double[,] complexData, double[,] realData, int refFreq)
		{
			var numColumns = complexData.GetLength(1);
			var numRows = complexData.GetLength(0);
			var retval = new double[numRows, numColumns / 4];
			double adjust = 0;
			if (numRows > 0)
			{
				//calculate offset based in first signal
				refFreq = Math.Min(refFreq, numColumns / 4 - 1);
				// Each bin above 0.0001 magnitude adds its remaining phase divided by its bin
				// number. Example: bin 1 at 30° makes adjust 30; bin 2 at 70° then leaves
				// 70-60=10, so adjust becomes 35.
				for (var rf = 1; rf <= refFreq; rf++)
				{
					var a = realData[0, rf];
					if (a > 0.0001)
					{
						// Math.Atan2 gets the real part as its first argument and the imaginary
						// part as its second, and the result is converted to degrees.
						var ph = Math.Atan2(complexData[0, 2 * rf], complexData[0, 2 * rf + 1]) / Math.PI * 180;
						ph -= rf * adjust;
						// Truncating division brings ph into (-360, 360) with its sign kept, and
						// the two ifs fold it to -180..180; e.g. 400 becomes 40 and -200 becomes
						// 160.
						ph -= ((int)(ph / 360)) * 360;
						if (ph < -180)
							ph += 360;
						if (ph > 180)
						{
							ph -= 360;
						}
						adjust += ph / rf;
					}
				}
			}
			for (var ln = 0; ln < numRows; ln++)
			{
				// Bin 0 is never written and stays 0, as do bins too weak to carry a phase.
				var refFreq2 = numColumns / 4;
				for (var freq = 1; freq < refFreq2; freq++)
				{
					var a = realData[ln, freq];
					if (a > 0.0001)
					{
						var ph = Math.Atan2(complexData[ln, 2 * freq], complexData[ln, 2 * freq + 1]) / Math.PI * 180;
						ph -= freq * adjust;
						ph -= ((int)(ph / 360)) * 360;
						if (ph < -180)
							ph += 360;
						if (ph > 180)
						{
							ph -= 360;
						}
						retval[ln, freq] = ph;
					}
					else
					{
						retval[ln, freq] = 0;
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// Gives numColumns/4 magnitude bins per row, half the transform length. Each bin k&gt;0
		/// adds its mirror bin (columns numColumns-2k and the next), whose magnitude equals k's for
		/// real input, so the value is sqrt(2)·|X_k|. That value is divided by the transform length
		/// numColumns/2 and multiplied by the window's factor; bin 0 has no mirror.
		/// </summary>
		private static double[,] ComplexToAbs(double[,] complexData, FFTWindow.FFTWindowType windowType, out bool[] sign)
		{
			var numColumns = complexData.GetLength(1);
			var numRows = complexData.GetLength(0);
			var retval = new double[numRows, numColumns / 4];
			sign = new bool[numRows];
			for (var ln = 0; ln < numRows; ln++)
			{
				var refFreq = numColumns / 4;
				// A window type outside these cases leaves the factor at 0.
				var windowFactor = 0.0;
				switch (windowType)
				{
					case FFTWindow.FFTWindowType.Hanning:
						windowFactor = FFTWindow.HanningFactor;
						break;
					case FFTWindow.FFTWindowType.Hamming:
						windowFactor = FFTWindow.HammingFactor;
						break;
					case FFTWindow.FFTWindowType.Blackman:
						windowFactor = FFTWindow.BlackmanFactor;
						break;
					case FFTWindow.FFTWindowType.Rectangular:
						windowFactor = FFTWindow.RectangularFactor;
						break;
					case FFTWindow.FFTWindowType.Nuttall:
						windowFactor = FFTWindow.NuttallFactor;
						break;
				}
				var factor = numColumns / 2;

				retval[ln, 0] = Math.Sqrt(Math.Pow(complexData[ln, 0], 2) + Math.Pow(complexData[ln, 1], 2)) / factor * windowFactor;
				for (var freq = 1; freq < refFreq; freq++)
				{
					var j = 2 * freq;
					var value = Math.Sqrt(Math.Pow(complexData[ln, j], 2) + Math.Pow(complexData[ln, j + 1], 2) + Math.Pow(complexData[ln, numColumns - j], 2) + Math.Pow(complexData[ln, numColumns - j + 1], 2)) / factor;
					retval[ln, freq] = value * windowFactor;
				}
				//check sign
				sign[ln] = (complexData[ln, 0] >= 0);

			}
			return retval;
		}

		/// <summary>
		/// Runs the butterfly passes of an in-place radix-2 FFT on rows already in bit-reversed
		/// order. m is the current span in doubles (two per complex value) and doubles until it
		/// reaches the row width. i, j and k are 1-based, so real parts sit at index-1 and
		/// imaginary parts at index.
		/// </summary>
		private static void Calculate(double[,] data, int sign)
		{
			var mmax = data.GetLength(1);
			var lines = data.GetLength(0);

			for (var ln = 0; ln < lines; ln++)
			{
				var m = 2;
				while (mmax > m)
				{
					var istep = m << 1;
					var theta = sign * (2.0 * Math.PI / m);
					// The twiddle (sR, sI) is advanced by a recurrence with wpR = -2sin²(θ/2) =
					// cos θ - 1 and wpI = sin θ, so each pass needs only two Sin calls.
					var wtemp = Math.Sin(0.5 * theta);
					var wpR = -2.0 * wtemp * wtemp;
					var wpI = Math.Sin(theta);
					double sR = 1.0, sI = 0.0;
					double wtmp;
					for (var i = 1; i < m; i += 2)
					{
						for (var j = i; j <= mmax; j += istep)
						{
							var k = j + m;
							double rtp = sR * data[ln, k - 1] - sI * data[ln, k],
								itp = sR * data[ln, k] + sI * data[ln, k - 1];
							data[ln, k - 1] = data[ln, j - 1] - rtp;
							data[ln, k] = data[ln, j] - itp;

							data[ln, j - 1] += rtp;
							data[ln, j] += itp;
						}
						wtmp = sR;
						sR = sR * wpR - sI * wpI + sR;
						sI = sI * wpR + wtmp * wpI + sI;
					}
					m = istep;
				}
			}
		}

		/// <summary>
		/// Reorders each row's complex pairs into bit-reversed index order. The loop walks only the
		/// first half of positions, with i in doubles and j as its bit-reversed partner. Because
		/// reversing N-1-a gives N-1 minus the reversal of a, each swap of a first-half pair also
		/// swaps the mirrored pair counted from the end.
		/// </summary>
		private static void SwapDataElements(double[,] data)
		{
			var mmax = data.GetLength(1);
			var lines = data.GetLength(0);
			for (var ln = 0; ln < lines; ln++)
			{
				var j = 0;
				var n2 = mmax >> 1;
				for (var i = 0; i < n2; i += 2)
				{
					if (j > i)
					{
						Swap(ref data[ln, j], ref data[ln, i]);
						Swap(ref data[ln, j + 1], ref data[ln, i + 1]);
						// The mirrored swap is done only when j is also in the first half;
						// otherwise the mirrored pair's lower index lies in the first half, and
						// the loop reaches it itself.
						if ((j >> 1) < (mmax >> 2))
						{
							Swap(ref data[ln, mmax - (i + 2)], ref data[ln, mmax - (j + 2)]);
							Swap(ref data[ln, mmax - (i + 2) + 1], ref data[ln, mmax - (j + 2) + 1]);
						}
					}
					// Moves j to the bit-reversed successor: leading set bits are cleared from the
					// top while m halves, then the first clear bit is set.
					var m = n2;
					while (m >= 2 && j >= m)
					{
						j -= m;
						m = m >> 1;
					}
					j += m;
				}
			}
		}

		/// <summary>
		/// Applies the chosen window and packs each row as interleaved (value, 0) pairs. Only the
		/// first nn samples are used, nn being the largest power of two not above the row width;
		/// e.g. 1000 samples give nn 512, and the last 488 are dropped.
		/// </summary>
		private static double[,] RealToComplex(double[,] realData, FFTWindow.FFTWindowType windowType)
		{
			var numLines = realData.GetLength(0);
			var numColumns = realData.GetLength(1);
			var nn = 1 << ((int)Math.Log(numColumns, 2));
			var retval = new double[numLines, 2 * nn];
			for (var ln = 0; ln < numLines; ln++)
			{
				for (var t = 0; t < nn; t++)
				{
					var val = realData[ln, t];
					switch (windowType)
					{
						case FFTWindow.FFTWindowType.Hanning:
							retval[ln, 2 * t] = (val * (1.0 - Math.Cos(2.0 * Math.PI * t / nn)));
							break;
						case FFTWindow.FFTWindowType.Hamming:
							retval[ln, 2 * t] = (val * (1.0 - 0.8518518518518519 * Math.Cos(2.0 * Math.PI * t / nn)));
							break;
						case FFTWindow.FFTWindowType.Blackman:
							retval[ln, 2 * t] =
							(val *
							 (1.0 - 1.1904761904761905 * Math.Cos(2.0 * Math.PI * t / nn) +
							  0.19047619047619047 * Math.Cos(4.0 * Math.PI * t / nn)));
							break;
						case FFTWindow.FFTWindowType.Rectangular:
							retval[ln, 2 * t] = (val);
							break;
						case FFTWindow.FFTWindowType.Nuttall:
							retval[ln, 2 * t] =
							(val *
							 (0.355768 - 0.487396 * Math.Cos(2 * Math.PI * t / nn) +
							  0.144232 * Math.Cos(4.0 * Math.PI * t / nn) - 0.012604 * Math.Cos(6 * Math.PI * t / nn)));
							break;
					}
					retval[ln, 2 * t + 1] = 0;
				}

			}
			return retval;
		}
		#endregion

		//This functions add, for each line, min/max/peak/dc/rms values to the last
		//if there are a specified maximum count of buffer elements, it will remove elder ones
		public static void AdjustBufferValues(List<double[,]> buffer, int maxBufferCount, double[] min, double[] max, double[] peak, double[] rms, double[] dc, double[] ac)
		{
			// Each buffer entry is a rows×4 array with columns min, max, rms and dc; the peak and
			// ac inputs are not stored, only overwritten. All arrays must have one value per row
			// and the first buffered entry the same row count, or an ArgumentException is thrown.
			var lines = min.GetLength(0);
			if (max.GetLength(0) != lines || dc.GetLength(0) != lines || ac.GetLength(0) != lines || rms.GetLength(0) != lines || peak.GetLength(0) != lines)
				throw new ArgumentException("Length missmatch");
			if (buffer.Count > 0)
			{
				if (buffer[0].GetLength(0) != lines)
					throw new ArgumentException("Length missmatch");
			}

			var newValues = new double[lines, 4];
			for (int line = 0; line < lines; line++)
			{
				newValues[line, 0] = min[line];
				newValues[line, 1] = max[line];
				newValues[line, 3] = dc[line];
				newValues[line, 2] = rms[line];
			}
			buffer.Add(newValues);
			while (buffer.Count > maxBufferCount)
			{
				buffer.RemoveAt(0);
			}

			// min and max are folded in place, starting from the current values that the newest
			// entry also holds. dc becomes the mean and rms the root mean square of the stored
			// values; e.g. stored rms 3 and 4 give sqrt((9+16)/2) ≈ 3.54.
			for (int line = 0; line < lines; line++)
			{
				dc[line] = 0;
				rms[line] = 0;
			}
			foreach (var current in buffer)
			{
				for (int line = 0; line < lines; line++)
				{
					min[line] = Math.Min(min[line], current[line, 0]);
					max[line] = Math.Max(max[line], current[line, 1]);
					dc[line] += current[line, 3];
					rms[line] += Math.Pow(current[line, 2], 2);
				}
			}

			for (int line = 0; line < lines; line++)
			{
				peak[line] = max[line] - min[line];
				dc[line] = dc[line] / buffer.Count;
				rms[line] = Math.Sqrt(rms[line] / buffer.Count);
				ac[line] = Math.Sqrt(Math.Max(0.0, Math.Pow(rms[line], 2.0) - Math.Pow(dc[line], 2.0)));
			}

		}

		//Calculates the FFTSmooth
		//we get the lim base2 of smooth value
		public static double[,] FFTSmooth(double[,] fft, int smooth)
		{
			// Negative smooth returns the input unchanged. Otherwise smooth is an exponent:
			// 2^smooth neighbouring bins merge by root-sum-square, capped at len/16 so at least 16
			// points remain. Example: 1024 bins with smooth 3 give 128 points; smooth 10 is capped
			// to 64 bins, giving 16 points.
			if (smooth >= 0)
			{
				var lines = fft.GetLength(0);
				var len = fft.GetLength(1);

				smooth = (int)Math.Pow(2, smooth);

				//we use always at least 16 points
				smooth = Math.Min(smooth, len / 16);
				var retval = new double[lines, len / smooth];
				for (int line = 0; line < lines; line++)
				{
					for (int i = 0; i < len; i += smooth)
					{
						int index = i / smooth;
						for (int j = 0; j < smooth; j++)
						{
							retval[line, index] += Math.Pow(fft[line, i + j], 2);
						}
						retval[line, index] = Math.Sqrt(retval[line, index]);
					}
				}
				return retval;
			}//if calculate smooth
			else
			{
				return fft;
			}
		}


	}
}
