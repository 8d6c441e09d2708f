/*
 * Holds the LIN description data in use (frames, nodes, schedules, signals) and pushes it to the
 * forms and the LIN line. The data is either parsed from an LDF file through LINLdf or built as a
 * minimal set around a tester-present frame. LoadFile and CreateTesterPresentOnly replace the
 * shared lists while the port is closed and reopen it only if it was open before. Both end in
 * setData, which resets values, refreshes every form with highlight selection events detached, and
 * registers simulated slave frames on the line. The add and delete methods edit the same lists,
 * and the deletes run setData again; a simulation change raised by the nodes form registers that
 * node's frames.
 */
using System;
using LORREVEX.Framework.Tools;
using LORREVEX.Forms;
using LORREVEX.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LINLdfParser;

namespace LORREVEX.Controlling
{
    public class LDFDataController
    {
        #region variables

        private readonly Forms.FormFrames formFrames;
        private readonly Forms.FormNodes formNodes;
        private readonly FormScheduler formScheduler;
        private readonly FormSignals formSignals;
        private readonly HighlightController highlightController;
        private readonly FormLINLine linLine;
        private readonly FormDiagnosticsLine diagnosticsLine;
        /// <summary>
        /// These lists stay null until LoadFile or CreateTesterPresentOnly runs; the node and frame
        /// getters return empty lists while null, but GetAllFrames hands back the field itself.
        /// </summary>
        private List<LINFrame> linFrames;
        private List<LINNode> linNodes;
        private List<Schedule> linSchedules;
        private List<LINSignal> linSignals;
        #endregion

        /// <summary>
        /// Set by AddTesterPresent and cleared to null when no tester-present frame is given;
        /// RemoveTesterPresent takes it out of the schedules but leaves this property set.
        /// </summary>
        public Schedule TesterPresentSchedule { get; set; }


        /// <summary>
        /// Subscribing here means a simulation change in the nodes form registers that node's
        /// frames on the line for as long as this controller lives.
        /// </summary>
        public LDFDataController(FormLINLine linLine, FormDiagnosticsLine diagnosticsLine, HighlightController highlightController, FormScheduler formScheduler, FormSignals formSignals, FormFrames formFrames, Forms.FormNodes formNodes)
        {
            this.linLine = linLine;
            this.diagnosticsLine = diagnosticsLine;
            this.highlightController = highlightController;
            this.formScheduler = formScheduler;
            this.formSignals = formSignals;
            this.formFrames = formFrames;
            this.formNodes = formNodes;
            formNodes.SimulatedNodeChanged += FormNodes_SimulatedNodeChanged;
        }

        #region properties

        /// <summary>
        /// Holds the path given to LoadFile; CreateTesterPresentOnly sets it to an empty string.
        /// </summary>
        public string Path { get; private set; }

        #endregion

        #region methods used from other controllers

        /// <summary>
        /// Frames are matched by the sender's name, not by reference, so frames with no sender
        /// never match; null node or unloaded frames give an empty list.
        /// </summary>
        public List<LINFrame> GetFramesOfNode(LINNode node)
        {
            if (linFrames == null || node == null) return new List<LINFrame>();
            return linFrames.Where(frame => frame.Sender != null && frame.Sender.Name == node.Name).ToList();
        }

        public List<LINFrame> GetMasterFrames()
        {
            if (linNodes == null) return new List<LINFrame>();

            // The first node flagged as master is used; without one the result is empty.
            LINNode masterNode = linNodes.FirstOrDefault(linNode => linNode.IsMaster);
            if (masterNode == null) return new List<LINFrame>();
            return GetFramesOfNode(masterNode);
        }

        public List<LINFrame> GetSimulatedFrames()
        {
            var frames = new List<LINFrame>();
            List<LINNode> nodes = GetSimulatedNodes();
            
            // Frames are gathered node by node in node order; the master's frames never appear
            // because GetSimulatedNodes excludes the master.
            foreach (var listFrame in nodes.Select(GetFramesOfNode))
            {
                frames.AddRange(listFrame);
            }

            return frames;
        }

        public List<LINNode> GetSimulatedNodes()
        {
            // A new list is returned, so callers can change it without touching linNodes.
            var result = new List<LINNode>();

            if (linNodes == null) return result;
            result.AddRange(linNodes.Where(node => node.Simulate && !node.IsMaster));

            return result;
        }

        #endregion

        /// <summary>
        /// Clears frames, signals and schedules but keeps the nodes, so a tester-present response
        /// can still be sent by a slave that an earlier load supplied.
        /// </summary>
        public void CreateTesterPresentOnly(LINFrame testerPresent, int cycleTime)
        {
            Path = string.Empty;
            bool wasOpened = linLine.IsOpen();
            linLine.ClosePort();

            linSignals = new List<LINSignal>();
            linSchedules = new List<Schedule>();

            linFrames = new List<LINFrame>();

            if (linNodes == null) linNodes = new List<LINNode>();

            if (testerPresent != null)
            {
                AddTesterPresent(testerPresent, cycleTime);
            }
            else
            {
                TesterPresentSchedule = null;
            }

            // The placeholder request and response frames are added only for IDs still free; a
            // tester-present frame with ID 0x3c already adds both 0x3c and 0x3d, so nothing is
            // added then.
            CreateDummyMasterSlaveFrame();

            setData();

            if (wasOpened)
            {
                linLine.OpenPort(true);
            }
        }

        /// <summary>
        /// This is the live list, not a copy: changes by the caller change the controller's frames.
        /// </summary>
        public List<LINFrame> GetAllFrames()
        {
            return linFrames;
        }

        public void RemoveTesterPresent()
        {
            // Only the schedule is removed; the frames AddTesterPresent put into linFrames stay.
            linSchedules.Remove(TesterPresentSchedule);
        }

        /// <summary>
        /// Callers must have created linFrames first. cycleTime is divided by 1000.0 for the
        /// schedule element, so 500 gives 0.5. For the diagnostic request ID 0x3c, the request gets
        /// delay 0 and a 0x3d response follows with the whole cycle, sent by the first non-master
        /// node (null if none). Forms refresh only when updateForms is true.
        /// </summary>
        public void AddTesterPresent(LINFrame testerPresent, int cycleTime, bool updateForms = false)
        {
            if (testerPresent == null)
            {
                TesterPresentSchedule = null;
                return;
            }
            var scheduleElements = new List<ScheduleElement>
            {
                new ScheduleElement(testerPresent, testerPresent.ID == 0x3c ? 0 : cycleTime / 1000.0, true)
            };
            
            linFrames.Add(testerPresent);

            if (testerPresent.ID == 0x3c)
            {
                LINNode firstNode = linNodes?.FirstOrDefault(n => !n.IsMaster);
                var correspondingSlaveResponse = new LINFrame("TesterPresent Response", 0x3d, firstNode, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 });
                scheduleElements.Add(new ScheduleElement(correspondingSlaveResponse, cycleTime / 1000.0, true));
                linFrames.Add(correspondingSlaveResponse);
            }

            var schedule = new Schedule("TesterPresent", scheduleElements);
            linSchedules.Add(schedule);
            TesterPresentSchedule = schedule;

            if (!updateForms) return;
            // Selection events are detached while the forms are filled and attached again
            // afterwards.
            highlightController.DeinitializeSelectEvents();
            formFrames.SetFrames(linFrames, true);
            formScheduler.SetSchedules(linSchedules);
            highlightController.InitializeSelectEvents();
        }

        /// <summary>
        /// An empty or null path builds the tester-present-only set and returns no warnings.
        /// Otherwise the file is parsed, the frames list is the parser's frames followed by its
        /// diagnostic frames, and the parser's warnings are returned. No placeholder 0x3c/0x3d
        /// frames are added on this path.
        /// </summary>
        public string[] LoadFile(string path, LINFrame testerPresent = null, int cycleTime = 0)
        {
            Path = path;
            if (string.IsNullOrEmpty(path))
            {
                CreateTesterPresentOnly(testerPresent, cycleTime);
                return new string[] { };
            }

            // Lists are dropped before reading; if reading or parsing throws, they stay null and
            // the port stays closed.
            linFrames = null;
            linSchedules = null;
            linSignals = null;
            linNodes = null;

            bool wasOpened = linLine.IsOpen();
            linLine.ClosePort();

            var ldfFile = File.ReadAllText(path);
            var linLdf = new LINLdf(ldfFile);

            string[] warnings = linLdf.GetWarnings();

            linFrames = new List<LINFrame> { };
            linFrames.AddRange(linLdf.Frames);
            linFrames.AddRange(linLdf.DiagnosticFrames);

            linSignals = linLdf.Signals;
            linNodes = linLdf.Nodes;
            linSchedules = linLdf.Schedules;

            AddTesterPresent(testerPresent, cycleTime);

            // The line takes its baud rate and protocol version from the file before the forms are
            // refreshed.
            linLine.SetBaudrate((int)linLdf.LinSpeed);
            linLine.SetLINVersion(linLdf.LinProtocolVersion);

            setData();

            if (wasOpened)
            {
                linLine.OpenPort(true);
            }

            return warnings;
        }

        /// <summary>
        /// Order matters here: signals are reset before each frame's InitValue is copied from its
        /// CurrentValue, and selection events stay off until every form has its data.
        /// </summary>
        private void setData()
        {
            highlightController.DeinitializeSelectEvents();
            foreach (LINSignal signal in linSignals)
            {
                signal.SetCurrentValue(signal.InitValue);
            }

            foreach (LINFrame frame in linFrames)
            {
                frame.InitValue = frame.CurrentValue;
            }

            formFrames.SetFrames(linFrames, true);
            formFrames.SetNodes(linNodes);

            formSignals.SetSignals(linSignals);
            formScheduler.SetSchedules(linSchedules);
            formNodes.SetNodes(linNodes);
            highlightController.InitializeSelectEvents();

            // update diagnostics line
            diagnosticsLine.SetNADs(linNodes);

            // update bus manager (simulated slaves)
            List<LINFrame> simulatedFrames = GetSimulatedFrames();
            // This only registers the frames of currently simulated nodes; it does not unregister
            // frames of other nodes.
            foreach (LINFrame f in simulatedFrames)
            {
                linLine.SetSimulatedSlave(f);
            }
        }



        /// <summary>
        /// Every frame the node sends is registered, whatever its Simulate flag is; a null node
        /// does nothing.
        /// </summary>
        public void SetSimulationMode(LINNode node)
        {
            if (node == null) return;
            List<LINFrame> framesOfNode = GetFramesOfNode(node);
            
            foreach (LINFrame linFrame in framesOfNode)
            {
                linLine.SetSimulatedSlave(linFrame); 
            }
        }

        

        /// <summary>
        /// The first byte of the converted array becomes the frame ID and the rest its data, so a
        /// 9-byte array gives an ID plus 8 data bytes. The sender is the master node, or null if no
        /// nodes are loaded.
        /// </summary>
        public LINFrame BuildTesterPresentFrame(string frameData)
        {
            if (string.IsNullOrEmpty(frameData)) return null;
            byte[] stringToByteArray = frameData.HexStringToByteArray();
            var bytList = new List<byte>();
            for (int i = 1; i < stringToByteArray.Length; i++)
            {
                bytList.Add(stringToByteArray[i]);
            }

            LINNode master = linNodes?.FirstOrDefault(n => n.IsMaster);
            LINFrame testerPresentFrame = new LINFrame("TesterPresent", stringToByteArray[0], master, bytList.ToArray());
            return testerPresentFrame;
        }

        /// <summary>
        /// Throws if any frame already has the same name or the same ID; forms are not refreshed
        /// here.
        /// </summary>
        public void AddFrame(LINFrame frame)
        {
            if (linFrames == null)
            {
                linFrames = new List<LINFrame>();
            }

            LINFrame existingFrame = linFrames.FirstOrDefault(f => f.Name == frame.Name || f.ID == frame.ID);
            if (existingFrame != null) throw new Exception("A frame with the given name or id already exists");
            linFrames.Add(frame);
        }

        /// <summary>
        /// Duplicates are checked by name only; forms are not refreshed here.
        /// </summary>
        public void AddSignal(LINSignal signal)
        {
            if (linSignals == null)
            {
                linSignals = new List<LINSignal>();
            }

            LINSignal existingSignal = linSignals.FirstOrDefault(s => s.Name == signal.Name);
            if (existingSignal != null) throw new Exception("A signal with the given name already exists");
            linSignals.Add(signal);
        }

        /// <summary>
        /// Removes the frame, the signals whose Frame is it, its entry in each node and its
        /// schedule elements, then refreshes through setData.
        /// </summary>
        public void DeleteFrame(LINFrame frame)
        {
            linFrames.Remove(frame);

            List<LINSignal> mysignals = linSignals.Where(signal => signal.Frame == frame).ToList();
            foreach (LINSignal s in mysignals)
            {
                linSignals.Remove(s);
            }

            foreach (LINNode n in linNodes.Where(node => node.Frames.Contains(frame)))
            {
                n.Frames.Remove(frame);
            }

            // Empty schedules are collected first because removing from linSchedules inside the
            // foreach would throw; a schedule still holding other frames is kept.
            var schedulesToRemove = new List<Schedule>();
            foreach (var schedule in linSchedules)
            {
                List<ScheduleElement> elements = schedule.Elements.Where(scheduleElement => scheduleElement.LINFrame == frame).ToList();
                foreach (ScheduleElement element in elements)
                {
                    schedule.Elements.Remove(element);
                }

                if (schedule.Elements.Count == 0) schedulesToRemove.Add(schedule);
            }

            foreach (var schedule in schedulesToRemove)
            {
                linSchedules.Remove(schedule);
            }
            
            setData();
        }

        /// <summary>
        /// Removes the signal from the list and from each frame that holds it, then refreshes.
        /// </summary>
        public void DeleteSignal(LINSignal signal)
        {
            linSignals.Remove(signal);

            foreach (LINFrame f in linFrames.Where(linFrame => linFrame.Signals.Contains(signal)))
            {
                f.Signals.Remove(signal);
            }

            setData();
        }

        /// <summary>
        /// Nodes are appended without checking existing ones, and the forms are not refreshed.
        /// </summary>
        public void CreateDummyNodes()
        {
            var masterNode = new LINNode("MasterNode", true);
            var slaveNode = new LINNode("SlaveNode") { Simulate = true };
            if (linNodes == null) linNodes = new List<LINNode>();
            linNodes.Add(masterNode);
            linNodes.Add(slaveNode);
        }

        /// <summary>
        /// Adds a request frame at 0x3c and a response at 0x3d, each with no sender and eight 0xff
        /// bytes, only when no frame with that ID exists yet.
        /// </summary>
        public void CreateDummyMasterSlaveFrame()
        {
            if (linFrames == null) linFrames = new List<LINFrame>();
            LINFrame masterFrame = linFrames?.FirstOrDefault(f => f.ID == 0x3c);
            if (masterFrame == null)
            {
                var newMasterFrame = new LINFrame("MasterReq", 0x3c, null, new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff }, true);
                linFrames.Add(newMasterFrame);
            }

            LINFrame slaveFrame = linFrames?.FirstOrDefault(f => f.ID == 0x3d);
            if (slaveFrame == null)
            {
                var newSlaveFrame = new LINFrame("SlaveResp", 0x3d, null, new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff }, true);
                linFrames.Add(newSlaveFrame);
            }
        }

        public List<LINFrame> GetNoAnsFrames()
        {
            // Returns the frames whose NoAns flag is set, in list order.
            return (linFrames.Where(frame => frame.NoAns).ToList());
        }

        private void FormNodes_SimulatedNodeChanged(SimulationModeEventArgs e)
        {
            if (e.Node == null) return;
            SetSimulationMode(e.Node);
        }

    }
}
