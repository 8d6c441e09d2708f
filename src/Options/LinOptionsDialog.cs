using System.ComponentModel;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Options
{
    /// <summary>
    /// Options dialog that adds a general LIN page and then one page per configured line.
    /// </summary>
    public class LinOptionsDialog : OptionsDialog
    {
        private LINOptionsControlBase linOptionsControlBase;
        private LINOptionsControl[] linOptionsControls;

        /// <summary>
        /// Instantiates the Lin options dialog
        /// </summary>
        /// <param name="mainForm">main form</param>
        /// <param name="defaultFileName">options file</param>
        public LinOptionsDialog(MainForm mainForm, string defaultFileName) : base(mainForm, defaultFileName)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Adds Pages to the OptionsDialog
        /// </summary>
        public override void InitializeDialog()
        {
            InitLIN();
        }

        /// <summary>
        /// init the LIN options
        /// </summary>
        private void InitLIN()
        {
            // Any exception while pages are built is discarded, so pages added before it stay in
            // the dialog and the rest are not added.
            try
            {
                var numberLin = 100000;
              
                linOptionsControls = new LINOptionsControl[numberLin];
                linOptionsControlBase = new LINOptionsControlBase();
                AddOptionsControl(linOptionsControlBase);

                var linesOptions = ((LinOptionsData)OptionsData).LinesOptions;
                for (var i = 0; i < linesOptions.Count; i++)
                {
                    if (linesOptions.LineOptions[i].CardName == string.Empty)
                    {
                        linesOptions.LineOptions[i].CardName = "LIN " + (i + 1);
                    }

                    // Page i uses the LDF selection at index i, so that list has to follow the
                    // same order as the lines.
                    linOptionsControls[i] = new LINOptionsControl(((LinOptionsData)OptionsData).LDFSelectionOptions[i]) { InstanceNumber = i, InstanceName = "LIN " + (i + 1) };
                    AddOptionsControl(linOptionsControls[i]);
                }       
            }
            catch
            { }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LinOptionsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
            this.ClientSize = new System.Drawing.Size(775, 548);
            this.Name = "LinOptionsDialog";
            this.ResumeLayout(false);

        }
        #endregion

        private IContainer components = null;
    }
}
