/*
 * Plays LIN schedules: the left list shows the names of the schedules, and the right list shows
 * the elements of the selected schedule with their delays. The Windows Forms timer sends one
 * element's frame per tick through the LIN line form and then waits that element's delay before
 * the next tick. Playback either loops over the schedule or stops after one pass.
 * currentScheduleIndex, selectedScheduleIndex, cyclic and status are shared by the toolbar
 * handlers, the timer, the diagnostics event and the virtual interface, which all drive the same
 * start, pause, stop and abort methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Controlling;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Model;
using LORREVEX.Options;

namespace LORREVEX.Forms
{
    public partial class FormScheduler : Card
    {
        /// <summary>
        /// Provides the array of LDF data controllers that this card reads through the index.
        /// </summary>
        private readonly LinMainForm mainForm;
        private readonly FormLINLine formLinLine;
        private readonly int index;

        /// <summary>
        /// When true, playback wraps to the first element after the last one; stopSchedule clears
        /// it so the current pass runs to its end.
        /// </summary>
        private bool cyclic = false;
        /// <summary>
        /// Only reported through the Status virtual value; playback itself is driven by
        /// currentScheduleIndex and the timer.
        /// </summary>
        private ScheduleStatus status = ScheduleStatus.Undefined;
        /// <summary>
        /// Index of the next element to send; -1 means idle, so the next start begins at element 0,
        /// while a paused run keeps its value and resumes there.
        /// </summary>
        int currentScheduleIndex = -1;
        /// <summary>
        /// Row in the selection list, which equals the position in schedules because SetSchedules
        /// adds the rows in list order.
        /// </summary>
        int selectedScheduleIndex = -1;
        List<Schedule> schedules = new List<Schedule>();

        public FormScheduler(LinMainForm mainForm, Logger logger, Trace trace, SchedulerOptions schedulerOptions, 
            FormLINLine formLinLine, FormDiagnosticsLine diagnosticsLine, int index) : base (logger, trace, schedulerOptions.CardName, schedulerOptions)
        {
            this.mainForm = mainForm;
            this.formLinLine = formLinLine;
            this.index = index;

            // The designer leaves DoubleBuffered false, so it is switched on afterwards for the
            // schedule list; at first only the start buttons are enabled.
            InitializeComponent();
            Text = schedulerOptions.CardName;
            TabText = schedulerOptions.CardName;
            initializeScheduleListViewHeader();
            setButtonEnable(true, false, false);
            scheduleLorrevexListView.DoubleBuffered = true;

            // Incoming diagnostics data can start the tester present schedule automatically.
            diagnosticsLine.DataReceived += DiagnosticsLine_DataReceived;
        }

        /// <summary>
        /// Starts the tester present schedule cyclically when data arrives and nothing is playing;
        /// once a run is active, currentScheduleIndex is at least 0 and later events are ignored.
        /// </summary>
        private void DiagnosticsLine_DataReceived(object sender, EventArgs e)
        {
            try
            {
                Schedule currentSchedule = LDFDataController.TesterPresentSchedule;
                if(currentSchedule != null && currentScheduleIndex < 0)
                {
                    // Throws if the schedule name is not in the selection list; the exception is
                    // only logged.
                    SelectSchedule(currentSchedule.Name);
                    startSchedule(true);
                }
            }
            catch (Exception exception)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exception);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exception.StackTrace);
            }
        }

        #region Properties
        /// <summary>
        /// Looked up again on each access, so it follows whatever controller the main form holds at
        /// this index.
        /// </summary>
        public LDFDataController LDFDataController
        {
            get => mainForm.ldfDataController[index];
        }
        #endregion

        #region Methods
        /// <summary>
        /// Uses the first row whose text equals the name and the first schedule with that name, so
        /// with duplicate names the first one wins.
        /// </summary>
        public void SelectSchedule(string name)
        {
            foreach (ListViewItem item in selectionLorrevexListView.Items.Cast<ListViewItem>()
                .Where(item => name == item.SubItems[0].Text))
            {
                selectedScheduleIndex = item.Index;
                setSchedule(schedules.FirstOrDefault(s => s.Name == name));
                item.Selected = true;
                return;
            }
            // Reached only when no row matched, leaving the selection and the element list as they
            // were.
            throw new Exception("Schedule not found");
        }

        /// <summary>
        /// Replaces the list reference and rebuilds the selection rows in the same order, so row
        /// index and list index stay equal; currentScheduleIndex is not reset here.
        /// </summary>
        public void SetSchedules(List<Schedule> schedules)
        {
            this.schedules = schedules;
            this.selectionLorrevexListView.Items.Clear();

            foreach (var schedule in schedules)
            {
                selectionLorrevexListView.Items.Add(schedule.Name);
            }

            if(this.schedules.Count > 0)
            {
                // With an empty list, no row is selected here. The selection event does not come
                // while the window has no handle, so the first table's elements are listed here.
                selectionLorrevexListView.Items[0].Selected = true;
                selectedScheduleIndex = 0;
                setSchedule(this.schedules[0]);
            }
        }
        #endregion

        #region form handling
        #region oberverride methods

        /// <summary>
        /// Stops the timer before the card is torn down, so no tick sends a frame afterwards.
        /// </summary>
        public override void Deinitialize()
        {
            abortSchedule();
            base.Deinitialize();
        }

        #endregion

        #region button handler


        private void abortToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                abortSchedule();

            }
            catch (Exception exc)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exc);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
            }
        }

        /// <summary>
        /// Resetting the index to -1 makes the next tick or start begin at element 0 instead of
        /// resuming.
        /// </summary>
        private void abortSchedule()
        {
            status = ScheduleStatus.Abort;
            scheduleTimer.Stop();
            setButtonEnable(true, false, false);
            currentScheduleIndex = -1;
        }

        /// <summary>
        /// Reads the element from the selected schedule, not from the rows shown, so the two must
        /// match; that holds because setSchedule fills the rows from that schedule.
        /// </summary>
        private ScheduleElement getCurrentScheduleElement()
        {
            if (currentScheduleIndex < 0)
            {
                throw new Exception("No current schedule element defined");
            }

            int scheduleIndex = getSelectedSchedule();
            return schedules[scheduleIndex].Elements[currentScheduleIndex];
        }

        //returns the index of the selected schedule, or -1 if no schedule is selected
        private int getSelectedSchedule()
        {
            return selectedScheduleIndex;
        }

        /// <summary>
        /// The element list shows name and delay in ms; the selection list shows a single column
        /// with the schedule names.
        /// </summary>
        private void initializeScheduleListViewHeader()
        {
            scheduleLorrevexListView.View = View.Details;
            selectionLorrevexListView.View = View.Details;

            scheduleLorrevexListView.Columns.Add("Name", 100);
            scheduleLorrevexListView.Columns.Add("Delay (ms)", 100);

            selectionLorrevexListView.Columns.Add("Schedules", 100);
        }

        private void pauseToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                pauseSchedule();
            }
            catch (Exception exc)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exc);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
            }
        }

        /// <summary>
        /// Stops the timer but keeps currentScheduleIndex, so Run or Run once resumes at the next
        /// element; all buttons stay enabled.
        /// </summary>
        private void pauseSchedule()
        {
            status = ScheduleStatus.Pause;
            setButtonEnable(true, true, true);
            scheduleTimer.Stop();
        }

        private void runOnceButton_Click(object sender, EventArgs e)
        {
            try
            {
                startSchedule(false);
            }
            catch (Exception exc)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exc);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
            }
        }

        /// <summary>
        /// The timer is stopped first, so a slow send cannot overlap with the next tick; it is
        /// restarted only when the step asks to go on, so after an exception or the end of a pass
        /// it stays stopped.
        /// </summary>
        private void scheduleTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                scheduleTimer.Stop();
                if (!doSingleStep())
                {
                    return;
                }
                scheduleTimer.Start();
            }
            catch (Exception exc)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exc);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
            }
        }

        /// <summary>
        /// Sends one element and returns true if the timer should fire again; false means playback
        /// has ended.
        /// </summary>
        private bool doSingleStep()
        {
            if(currentScheduleIndex == -1)
            {
                setButtonEnable(true, false, false);
                return false;
            }
            
            int scheduleIndex = getSelectedSchedule();
            int c = schedules[scheduleIndex].Elements.Count;
            // Progress is the percentage of elements already sent: with 4 elements and index 2,
            // 100.0 / 4 * 2 = 50; it is clamped to 0–100.
            int progress = (int)(100.0 / c * currentScheduleIndex);
            if (progress > 100) progress = 100;
            if (progress < 0) progress = 0;
            toolStripProgressBar.Maximum = progress + 1;
            toolStripProgressBar.Value = progress + 1;
            toolStripProgressBar.Maximum = progress;

            // The index is compared against the rows shown, which setSchedule filled from the
            // selected schedule's elements.
            if (currentScheduleIndex >= scheduleLorrevexListView.Items.Count)
            {
                if (cyclic)
                {
                    // Cyclic runs wrap to the first element and send it in this same step.
                    currentScheduleIndex = 0;
                }
                else
                {
                    setButtonEnable(true, false, false);
                    currentScheduleIndex = -1;
                    return false;
                }
            }

            var element = getCurrentScheduleElement();
            // Delay is held in seconds: 0.25 gives 250 ms, while 0.005 gives 5 and is raised to
            // the 10 ms minimum; it sets the wait after this frame, before the next element.
            int delay = (int)(element.Delay * 1000);
            scheduleTimer.Interval = delay > 10 ? delay : 10;

            string frame = element.LINFrame.ToSendString();
            formLinLine.PortWrite(TraceLevel.Normal, "Send schedule element", frame, "Send schedule Element " + element.Name);

            // A frame marked as the last entry of a free format schedule ends playback right after
            // it is sent, even in a cyclic run.
            if (element.LINFrame.LastFrameForFreeFormatScheduleEntry)
            {
                abortSchedule();
                return false;
            }

            currentScheduleIndex++;
            // Runs after each sent element, so the row colors follow the current no-answer frames.
            checkNoAns();
            return true;
        }

        /// <summary>
        /// Colors rows red for elements whose frame is in the controller's no-answer list and white
        /// otherwise; BackColor is written only when it changes.
        /// </summary>
        private void checkNoAns()
        {
            //set background-color for "No Ans" frames
            List<LINFrame> noAnsFrames = LDFDataController.GetNoAnsFrames();

            int scheduleIndex = getSelectedSchedule();
            // Returns early when no schedule is selected, since the index would be -1.
            if (scheduleIndex < 0)
                return;
            Schedule selectedSchedule = schedules[scheduleIndex];

            // Row i is taken to show element i, which holds while the rows come from the selected
            // schedule.
            for (int i = 0; i < selectedSchedule.Elements.Count; i++)
            {
                ScheduleElement currentElement = selectedSchedule.Elements[i];
                Color color = noAnsFrames.Contains(currentElement.LINFrame) ? Color.IndianRed : Color.White;

                if (scheduleLorrevexListView.Items[i].BackColor != color)
                    scheduleLorrevexListView.Items[i].BackColor = color;
            }
        }

        private void selectionLorrevexListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Ignores events with no selected row, which happen while the selection changes;
                // MultiSelect is off, so more than one row cannot be selected.
                if(selectionLorrevexListView.SelectedIndices.Count != 1 || selectionLorrevexListView.SelectedIndices[0] < 0)
                {
                    return;
                }
                int selectionIndex = selectionLorrevexListView.SelectedIndices[0];
                SelectSchedule(selectionLorrevexListView.Items[selectionIndex].Text);
            }
            catch (Exception exc)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exc);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
            }
        }

        /// <summary>
        /// The selection list is enabled together with the start buttons, so the schedule cannot be
        /// changed from the list while one is running; each property is set only if it differs.
        /// </summary>
        private void setButtonEnable(bool start, bool stopAndpause, bool abort)
        {
            if (runOnceToolStripButton.Enabled != start)
                runOnceToolStripButton.Enabled = start;
            if (runToolStripButton.Enabled != start)
                runToolStripButton.Enabled = start;
            if (pauseToolStripButton.Enabled != stopAndpause)
                pauseToolStripButton.Enabled = stopAndpause;
            if (stopToolStripButton.Enabled != stopAndpause)
                stopToolStripButton.Enabled = stopAndpause;
            if (selectionLorrevexListView.Enabled != start)
                selectionLorrevexListView.Enabled = start;
            if (abortToolStripButton.Enabled != abort)
                abortToolStripButton.Enabled = abort;
        }

        /// <summary>
        /// Rebuilds the element rows; the delay column truncates to whole ms, so 0.0125 s shows as
        /// 12.
        /// </summary>
        private void setSchedule(Schedule schedule)
        {
            scheduleLorrevexListView.Items.Clear();
            foreach (var element in schedule.Elements)
            {
                scheduleLorrevexListView.Items.Add(new ListViewItem(new[] { element.Name, ((int)(element.Delay * 1000)).ToString() }));
            }
        }

        /// <summary>
        /// Clears the red marks from the last run; only a fresh start resets the index and uses a
        /// 10 ms first interval, while resuming after a pause keeps the interval of the last
        /// element.
        /// </summary>
        private void startSchedule(bool isCyclic)
        {
            status = isCyclic ? ScheduleStatus.Start : ScheduleStatus.StartOnce;
            foreach (ListViewItem item in scheduleLorrevexListView.Items)
            {
                item.BackColor = Color.White;
            }
            cyclic = isCyclic;
            if (currentScheduleIndex < 0)
            {
                currentScheduleIndex = 0;
                scheduleTimer.Interval = 10;
            }
            setButtonEnable(false, true, true);
            scheduleTimer.Start();
        }

        private void startToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                startSchedule(true);
            }
            catch (Exception exc)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exc);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
            }
        }

        private void stopToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                stopSchedule();
            }
            catch (Exception exc)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, exc);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, exc.StackTrace);
            }
        }

        /// <summary>
        /// Clearing cyclic lets the run reach the end of the current pass, where doSingleStep
        /// resets the buttons and the index; only Abort stays enabled until then.
        /// </summary>
        private void stopSchedule()
        {
            status = ScheduleStatus.StopCycle;
            setButtonEnable(false, false, true);
            cyclic = false;
        }
        #endregion
        #endregion
        #region virtual interface

        /// <summary>
        /// Names that external control can use; each one is handled in one of the overrides below,
        /// by name.
        /// </summary>
        public enum VirtualInterfaceNames
        {
            Start,
            StartOnce,
            StopCycle,
            Abort,
            Pause,
            TesterPresent,
            TesterPresentCycleTime,
            Select,
            Status
        }

        public override void RegisterVirtualInterface()
        {
            RegisterVirtualInterfaceName(typeof (VirtualInterfaceNames));
        }

        /// <summary>
        /// Returns the number of names handled, 1 or 0; with query set it only reports support and
        /// leaves value at 0.
        /// </summary>
        public override int GetValue(string name, out double value, bool query, bool stored)
        {
            int erg = 0;
            value = 0;

            bool existsInEnum = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (existsInEnum)
            {
                VirtualInterfaceNames ename = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (ename)
                {
                    case VirtualInterfaceNames.TesterPresentCycleTime:
                        erg++;
                        if (!query)
                        {
                            Schedule s = LDFDataController.TesterPresentSchedule;
                            if(s == null)
                            {
                                throw new Exception("No TesterPresent Frame defined");
                            }
                            // The cycle time is the delay of the last element in the tester
                            // present schedule, in ms: 0.5 s gives 500.
                            value = s.Elements[s.Elements.Count - 1].Delay * 1000;
                        }
                        break;
                }
            }
            return erg;
        }

        /// <summary>
        /// Same pattern as the numeric overload: the result counts whether the name was handled,
        /// and query skips the read.
        /// </summary>
        public override int GetValue(string name, out string value, bool query, bool stored)
        {
            int erg = 0;
            value = "";

            bool existsInEnum = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (existsInEnum)
            {
                VirtualInterfaceNames ename = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (ename)
                {
                    case VirtualInterfaceNames.TesterPresent:
                        erg++;
                        if (!query)
                        {
                            Schedule s = LDFDataController.TesterPresentSchedule;
                            if (s == null)
                            {
                                throw new Exception("No TesterPresent Frame defined");
                            }
                            LINFrame frame = s.Elements[0].LINFrame;
                            // Frame ID in hex, then a space, then the frame's current value as a
                            // hex string.
                            value = frame.ID.ToString("X") + " ";
                            value += frame.CurrentValue.ByteArrayToHexString();
                        }
                        break;
                    case VirtualInterfaceNames.Status:
                        erg++;
                        if (!query)
                        {
                            // Reports the last status set by start, pause, stop or abort; status
                            // is not reset when a run ends on its own.
                            value = status.ToString();
                        }
                        break;
                    case VirtualInterfaceNames.Select:
                        erg++;
                        if (!query)
                        {
                            int selectionIndex = getSelectedSchedule();
                            if (selectionIndex < 0)
                                throw new Exception("No schedule selected");

                            // Gives the row text of the selected schedule, which is its name.
                            value = selectionLorrevexListView.Items[selectionIndex].Text;
                        }
                        break;
                }
            }
            return erg;
        }

        /// <summary>
        /// Maps event names to the same methods the toolbar buttons call; names that are not
        /// handled return 0.
        /// </summary>
        public override int SetEvent(string name, bool query, bool store)
        {
            int erg = 0;

            bool existsInEnum = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (existsInEnum)
            {
                VirtualInterfaceNames ename = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (ename)
                {
                    case VirtualInterfaceNames.Start:
                        erg++;
                        if (!query)
                        {
                            startSchedule(true);
                        }
                        break;
                    case VirtualInterfaceNames.StartOnce:
                        erg++;
                        if (!query)
                        {
                            startSchedule(false);
                        }
                        break;
                    case VirtualInterfaceNames.StopCycle:
                        erg++;
                        if (!query)
                        {
                            stopSchedule();
                        }
                        break;
                    case VirtualInterfaceNames.Abort:
                        erg++;
                        if (!query)
                        {
                            abortSchedule();
                        }
                        break;
                    case VirtualInterfaceNames.Pause:
                        erg++;
                        if (!query)
                        {
                            pauseSchedule();
                        }
                        break;
                }
            }
            return erg;
        }

        /// <summary>
        /// Writes tester present data, the cycle time or the selection; names that are not handled
        /// return 0.
        /// </summary>
        public override int SetValue(string name, string value, bool query, bool store)
        {
            int erg = 0;

            bool existsInEnum = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (existsInEnum)
            {
                VirtualInterfaceNames ename = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
                switch (ename)
                {
                    case VirtualInterfaceNames.TesterPresent:
                        erg++;
                        if (!query)
                        {
                            // Playback is aborted before the tester present schedule is replaced,
                            // so the timer stops first.
                            abortSchedule();
                            Schedule s = LDFDataController.TesterPresentSchedule;
                            // Keeps the old cycle time for the new frame, or 0 ms if there was no
                            // tester present schedule before.
                            int time = 0;
                            if(s != null)
                            {
                                time = (int)(LDFDataController.TesterPresentSchedule.Elements[LDFDataController.TesterPresentSchedule.Elements.Count - 1].Delay * 1000);
                                LDFDataController.RemoveTesterPresent();
                            }
                            LINFrame newTesterPresentFrame = LDFDataController.BuildTesterPresentFrame(value);
                            LDFDataController.AddTesterPresent(newTesterPresentFrame, time, false);
                            // Rebuilds both lists from the current schedules list and selects the
                            // first schedule again.
                            SetSchedules(schedules);
                        }
                        break;
                    case VirtualInterfaceNames.TesterPresentCycleTime:
                        erg++;
                        if (!query)
                        {
                            Schedule s = LDFDataController.TesterPresentSchedule;
                            if (s == null)
                            {
                                throw new Exception("No TesterPresent Frame defined");
                            }
                            // Value is in ms and must parse as an integer: "250" becomes 0.25 s on
                            // the last element.
                            s.Elements[s.Elements.Count - 1].Delay = Convert.ToInt32(value) / 1000.0;
                            abortSchedule();
                            SetSchedules(schedules);
                        }
                        break;
                    case VirtualInterfaceNames.Select:
                        erg++;
                        if (!query)
                        {
                            SelectSchedule(value);
                        }
                        break;
                }
            }
            return erg;
        }
        #endregion
    }
}
