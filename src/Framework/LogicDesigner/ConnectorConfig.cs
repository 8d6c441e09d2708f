/*
 * Holds a connector's Invert flag and the integer LinkedLocigNode for saving.
 */
namespace LORREVEX.Framework.LogicDesigner
{
	public class ConnectorConfig
	{
		public bool Invert
		{
			get;
			set;
		}

		public int LinkedLocigNode
		{
			get;
			set;
		}
	}
}
