using System;
using System.Collections.Generic;

namespace LORREVEX.Framework.Designer
{
    /// <summary>
    /// One control type the designer's toolbox offers.
    /// </summary>
    public class ToolboxItem
    {
        private string name;

        public Type Type { get; set; }

        /// <summary>
        /// The caption; without one set, the type's name.
        /// </summary>
        public string Name
        {
            get { return name ?? Type?.Name; }
            set { name = value; }
        }
    }

    public class ToolboxItemCollection : List<ToolboxItem>
    {
    }
}
