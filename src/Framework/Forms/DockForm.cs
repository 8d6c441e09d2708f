using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.WinFormsUI.Docking;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A window of the main form that docks in its dock panel, floats, or is embedded into a
    /// host window. Closing it only hides it; the main form's menu shows it again. The main form
    /// hands its user level and test mode down to the controls that depend on them.
    /// </summary>
    public class DockForm : LORREVEXForm
    {
        private UserLevel userLevel = UserLevel.Operator;
        private TestMode testMode = TestMode.None;

        public DockForm()
        {
            HideOnClose = true;
            FirstEmbedding = true;
        }

        /// <summary>
        /// Set while the form is embedded into a host window (ShowWindow mode 11).
        /// </summary>
        public bool IsEmbedded { get; set; }

        /// <summary>
        /// An embedded form that fills its host window and follows its size.
        /// </summary>
        public bool IsDockFull { get; set; }

        /// <summary>
        /// True until the form has been embedded once.
        /// </summary>
        public bool FirstEmbedding { get; set; }

        /// <summary>
        /// Forms that are shown as a modal dialog from the menu instead of being docked.
        /// </summary>
        public bool ShowModalFromToolsMenu { get; set; }

        public bool IsFloat
        {
            get { return DockState == DockState.Float; }
        }

        public FormBorderStyle OldFormBorderStyle { get; set; }

        public Point OldLocation { get; set; }

        public Size OldSize { get; set; }

        /// <summary>
        /// Takes the form out of the dock panel, so it can be shown on its own or embedded.
        /// </summary>
        public void UnDock()
        {
            DockPanel = null;
        }

        /// <summary>
        /// Activates the form that holds this window (the main form or a float window).
        /// </summary>
        public void ActivateBaseForm()
        {
            Form baseForm = Pane != null ? Pane.ParentForm : DockPanel?.FindForm();
            baseForm?.Activate();
        }

        public UserLevel UserLevel
        {
            get { return userLevel; }
            set
            {
                userLevel = value;
                ApplyModes(Controls);
            }
        }

        public TestMode TestMode
        {
            get { return testMode; }
            set
            {
                testMode = value;
                ApplyModes(Controls);
            }
        }

        public override void Deinitialize()
        {
            DockPanel = null;
            base.Deinitialize();
        }

        private void ApplyModes(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (control is IMCDControlsUserLevelSupport userLevelSupport)
                {
                    userLevelSupport.UserLevel = userLevel;
                }
                if (control is IMCDControlsTestModeSupport testModeSupport)
                {
                    testModeSupport.TestMode = testMode;
                }
                ApplyModes(control.Controls);
            }
        }
    }
}
