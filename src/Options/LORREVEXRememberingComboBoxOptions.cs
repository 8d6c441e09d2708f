using System;
using System.Collections.Generic;

namespace LORREVEX.Options
{
    /// <summary>
    /// History of a remembering combo box, newest entry first.
    /// </summary>
    [Serializable]
    public class LORREVEXRememberingComboBoxOptions
    {
        public List<string> RemeberedItems { get; set; } = new List<string>();
    }
}
