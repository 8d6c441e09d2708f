using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// This class contains the properties that a logic designer needs to save.
    /// </summary>
    [Serializable()]
    public class LogicDesignerOptions : CardParameter
    {
        /// <summary>
        /// Gets or sets the sort mode of the PropertyGrid control.
        /// </summary>
        /// <value>The sort mode of the PropertyGrid control.</value>
        public PropertySort PropertyGridSort { get; set; } = PropertySort.CategorizedAlphabetical;

        /// <summary>
        /// These names identify this card. The config is created so it is never null on a new
        /// instance.
        /// </summary>
        public LogicDesignerOptions()
        {
            DefaultName = "LogicDesigner";
            CardName = "Logic designer";

            LogicDesignerConfig = new LogicDesigner.LogicDesignerConfig();
        }
        #region Properties
        /// <summary>
        /// The XML element name differs from the property name. Keep it as is so stored files still
        /// load.
        /// </summary>
        [XmlElement(ElementName = "LayoutDesignerConfig")]
        public LogicDesigner.LogicDesignerConfig LogicDesignerConfig { get; set; }
        #endregion
    }
}
