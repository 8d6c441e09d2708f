using System.Text;

namespace LORREVEX.RunTime
{
    /// <summary>
    /// Files the program writes out at run time.
    /// </summary>
    public static class RunTimeResource
    {
        /// <summary>
        /// The general help document (a short HTML page).
        /// </summary>
        public static byte[] GeneralHelp
        {
            get
            {
                return Encoding.UTF8.GetBytes(@"<html><head><title>General help</title></head><body>
<h1>General help</h1>
<p>Project: save, save as and load the setup, choose a preset, load window positions, restore an
automatically saved setup, hide or exit.</p>
<p>Setup: options, local mode (manual operation; asks for the setup password when one is set),
remote mode (automatic operation), reset of the hardware interface.</p>
<p>Events: shows the logger, trace, virtual interface, global variables and the other windows;
Close all hides them.</p>
<p>Script: run and stop the user script, open its editor.</p>
<p>The windows dock in the main window or float; a closed window is shown again from its menu.</p>
</body></html>");
            }
        }

        // The reporting engine's libraries are not shipped. Null makes MainForm's extraction skip
        // them (Decompress fails and is caught) instead of writing empty DLL files.
        public static byte[] FastReport
        {
            get { return null; }
        }

        public static byte[] FastReport_Bars
        {
            get { return null; }
        }

        public static byte[] FastReport_Editor
        {
            get { return null; }
        }

        public static byte[] System_Windows_Forms_DataVisualization
        {
            get { return null; }
        }
    }
}
