
/*
 * Represents an input pin that refers to the output it is wired to; a null LinkedConnector marks
 * the pin as unwired, and each node's ProcessCycle decides what that means.
 */
namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Implements an input connector
    /// </summary>
    public class InputConnector : Connector
    {
        public OutputConnector LinkedConnector { get; set; }

        public string Title { get; set; }

        public InputConnector()
        {
            this.Title = "";
        }
        
    }
}
