/*
 * Holds three plain integer color components R, G and B, with no range checks.
 */
namespace LORREVEX.Framework.LogicDesigner
{
	public class ColorHelper
	{
		public int R
		{
			get;
			set;
		}

		public int G
		{
			get;
			set;
		}

		public int B
		{
			get;
			set;
		}
	}
}
