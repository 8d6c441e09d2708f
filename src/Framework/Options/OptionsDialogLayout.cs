using System.Drawing;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Class containing the layout data of the options dialog that is needed to store the user layout of the dialog.
    /// </summary>
    public class OptionsDialogLayout
    {
        /// <summary>
        /// The stored layout of the options dialog tree view, size and location.
        /// </summary>
        public OptionsBaseControl.TreeViewLayout TreeViewLayout { get; set; }
        public Size Size { get; set; }
        public Point Location { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsDialogLayout"/> class.
        /// </summary>
        public OptionsDialogLayout()
        {
            TreeViewLayout = new Framework.OptionsBaseControl.TreeViewLayout();
            // The size and location start empty. A caller needs to tell these empty values apart
            // from a stored layout.
            Size = Size.Empty;
            Location = Point.Empty;
        }
    }
}
