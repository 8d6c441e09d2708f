namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// The output of a logic block; linked inputs read its Status.
    /// </summary>
    public class OutputConnector : Connector
    {
    }
}
