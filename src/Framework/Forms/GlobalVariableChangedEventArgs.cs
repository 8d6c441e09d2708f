using System;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Raised by the global variable list when a variable is set or deleted.
    /// </summary>
    public class GlobalVariableChangedEventArgs : EventArgs
    {
        public GlobalVariableChangedEventArgs(string name, GlobalVariableType type, bool deleted)
        {
            Name = name;
            Type = type;
            Deleted = deleted;
        }

        public string Name { get; }

        public GlobalVariableType Type { get; }

        public bool Deleted { get; }
    }
}
