/*
 * Keeps selection in sync across three grids: a nodes grid, a frames grid and a signals grid, each
 * taken from its form. InitializeSelectEvents caches each grid and hooks one handler to both its
 * SelectionChanged and RowHeaderMouseClick events. DeinitializeSelectEvents unhooks them from the
 * cached grids, so it must come after initialization. Each handler reads names from fixed column
 * positions in the rows of the selected cells and passes them to the forms' Mark methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Forms;

namespace LORREVEX.Controlling
{
    /// <summary>
    ///     Highlights Rows in Frames & Signals
    /// </summary>
    public class HighlightController
    {
        public static Color MarkColor = Color.LightYellow;

        private readonly FormFrames formFrames;

        /// <summary>
        ///     Dialogs used
        /// </summary>
        private readonly FormNodes formNodes;

        private readonly FormSignals formSignals;
        /// <summary>
        /// The grid fields stay null until InitializeSelectEvents runs; both the handlers and
        /// DeinitializeSelectEvents use them.
        /// </summary>
        private DataGridView framesDataGridView;
        private DataGridView nodesDataGridView;
        private DataGridView signalsDataGridView;

        /// <summary>
        ///     Default constructor of Highlight Controller
        /// </summary>
        /// <param name="formNodes"></param>
        /// <param name="formFrames"></param>
        /// <param name="formSignals"></param>
        public HighlightController(FormNodes formNodes, FormFrames formFrames, FormSignals formSignals)
        {
            this.formNodes = formNodes;
            this.formFrames = formFrames;
            this.formSignals = formSignals;
        }

        /// <summary>
        ///     Initializing of Highlight Envents.
        /// </summary>
        public void InitializeSelectEvents()
        {
            nodesDataGridView = formNodes.GetListView();
            // The same handler serves both events, so a row-header click also re-marks rows even
            // when the selection does not change.
            nodesDataGridView.SelectionChanged += NodesListView_SelectedIndexChanged;
            nodesDataGridView.RowHeaderMouseClick += NodesListView_SelectedIndexChanged;

            framesDataGridView = formFrames.GetListView();
            framesDataGridView.SelectionChanged += FramesListView_SelectedIndexChanged;
            framesDataGridView.RowHeaderMouseClick += FramesListView_SelectedIndexChanged;

            signalsDataGridView = formSignals.GetListView();
            signalsDataGridView.SelectionChanged += SignalsListView_SelectedIndexChanged;
            signalsDataGridView.RowHeaderMouseClick += SignalsListView_SelectedIndexChanged;
        }

        /// <summary>
        ///     Deinitializing of Highlight Envents.
        /// </summary>
        public void DeinitializeSelectEvents()
        {
            // Call this only after InitializeSelectEvents, since it removes handlers through the
            // cached grid fields.
            nodesDataGridView.SelectionChanged -= NodesListView_SelectedIndexChanged;
            nodesDataGridView.RowHeaderMouseClick -= NodesListView_SelectedIndexChanged;
            framesDataGridView.SelectionChanged -= FramesListView_SelectedIndexChanged;
            framesDataGridView.RowHeaderMouseClick -= FramesListView_SelectedIndexChanged;
            signalsDataGridView.SelectionChanged -= SignalsListView_SelectedIndexChanged;
            signalsDataGridView.RowHeaderMouseClick -= SignalsListView_SelectedIndexChanged;
        }

        /// <summary>
        ///     Eventhandler FramesListView Item selected
        /// </summary>
        private void FramesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedCells = framesDataGridView.SelectedCells;
            // The loop runs once per selected cell, not once per row. If three cells of one row
            // are selected, the same names are marked three times.
            foreach (DataGridViewCell selectedCell in selectedCells)
            {
                // In the frames grid, column 0 holds the frame name and column 2 the node name.
                // These cells must hold values, because ToString is called on each Value.
                var FrameName = framesDataGridView.Rows[selectedCell.RowIndex].Cells[0].Value.ToString();
                var NodeName = framesDataGridView.Rows[selectedCell.RowIndex].Cells[2].Value.ToString();

                formFrames.MarkFrames(FrameName);
                formNodes.MarkNodes(NodeName);
                // The signals form gets the frame name through its MarkFrames method.
                formSignals.MarkFrames(FrameName);
            }
        }

        /// <summary>
        ///     Eventhandler NodesListView Item selected
        /// </summary>
        private void NodesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedCells = nodesDataGridView.SelectedCells;
            foreach (DataGridViewCell selectedCell in selectedCells)
            {
                // In the nodes grid only column 0 is read, and that node name goes to the
                // MarkNodes method of all three forms.
                var NodeName = nodesDataGridView.Rows[selectedCell.RowIndex].Cells[0].Value.ToString();
                formFrames.MarkNodes(NodeName);
                formNodes.MarkNodes(NodeName);
                formSignals.MarkNodes(NodeName);
            }
        }

        /// <summary>
        ///     Eventhandler SignalsListView Item selected
        /// </summary>
        private void SignalsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedCells = signalsDataGridView.SelectedCells;
            foreach (DataGridViewCell selectedCell in selectedCells)
            {
                // In the signals grid, columns 0, 1 and 2 hold the signal, frame and node names.
                // Each name is passed to the form that lists that kind of item.
                var signalName = signalsDataGridView.Rows[selectedCell.RowIndex].Cells[0].Value.ToString();
                var FrameName = signalsDataGridView.Rows[selectedCell.RowIndex].Cells[1].Value.ToString();
                var NodeName = signalsDataGridView.Rows[selectedCell.RowIndex].Cells[2].Value.ToString();

                formFrames.MarkFrames(FrameName);
                formSignals.MarkSignals(signalName);
                formNodes.MarkNodes(NodeName);
            }
        }
    }
}
