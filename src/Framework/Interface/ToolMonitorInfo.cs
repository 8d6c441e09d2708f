/*
 * Gives callers the tool's global information and its options; the global info object is created
 * once and shared.
 */
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.Interface
{
    public class ToolMonitorInfo
    {
        private readonly Program program;
        private readonly MainForm mainForm;
        private readonly ToolMonitorGlobalInfo toolMonitorGlobalInfo;

        public ToolMonitorGlobalInfo GlobalInfo
        {
            get { return this.toolMonitorGlobalInfo; }
        }

        public object Options
        {
            // Each read calls Clone on the main form's options with the program's OptionsType.
            get { return this.mainForm.Options.Clone(this.program.OptionsType); }
        }
        
        public ToolMonitorInfo(Program program, MainForm mainForm)
        {
            this.program = program;
            this.mainForm = mainForm;
            this.toolMonitorGlobalInfo = new ToolMonitorGlobalInfo(program, mainForm);
        }

    }
}
