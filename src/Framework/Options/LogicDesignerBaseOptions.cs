/*
 * Groups the saved options of all logic designers: a per-designer options array, a designer count
 * and the overview options, starting as an empty array, zero and a new overview object.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    [Serializable]
    public class LogicDesignerBaseOptions
    {
        #region Constructors
        public LogicDesignerBaseOptions()
        {
            NumberDesigners = 0;
            LogicDesignerOptions = new LogicDesignerOptions[0];
            LogicDesignersOverviewOptions = new LogicDesignersOverviewOptions();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Both the array and its items are written as LayoutDesignerOptions elements, so renaming
        /// either changes the stored XML.
        /// </summary>
        [XmlArray(ElementName = "LayoutDesignerOptions")]
        [XmlArrayItem("LayoutDesignerOptions")]
        public LogicDesignerOptions[] LogicDesignerOptions { get; set; }

        public int NumberDesigners { get; set; }

        public LogicDesignersOverviewOptions LogicDesignersOverviewOptions { get; set; }
        #endregion
    }
}
