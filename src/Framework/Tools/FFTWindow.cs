/*
 * Lists the window types the FFT routines accept and, per window, the amplitude factor
 * ComplexToAbs multiplies into every magnitude bin.
 */
namespace LORREVEX.Framework.Tools
{
	public class FFTWindow
	{
		public const double RectangularFactor = 1;
		public const double HanningFactor = 0.816496580927726;
		public const double HammingFactor = 0.8566034682170328;
		public const double BlackmanFactor = 0.7609994465068397;
		public const double NuttallFactor = 1.977083323356548;
		public enum FFTWindowType
		{
			Rectangular,
			Hanning,
			Hamming,
			Blackman,
			Nuttall
		};
	}
}
