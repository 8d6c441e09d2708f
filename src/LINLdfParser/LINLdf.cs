/*
 * Parses the text of a LIN description file into lists of nodes, signals, frames, diagnostic
 * frames and signals, schedule tables and node attributes, and can write them back as LDF-style
 * text or show them in a WinForms TreeView. The constructor sends each top-level parser node to a
 * Fill method chosen by its lowercased prefix. Those methods record references only by name, so
 * frames, signals and schedule entries first point at objects built from the name text alone. Link
 * then replaces these with the shared objects by case-insensitive name, sets checksum modes and
 * calls Check, which drops inconsistent entries and collects warnings. Syntax errors that the Fill
 * methods detect throw, so the constructor fails instead of returning a half-built model.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using LORREVEX.Model;
using LORREVEX.Framework.Tools;

namespace LINLdfParser
{
    /// <summary>
    /// Each public collection is created once in the constructor and only cleared and refilled
    /// afterwards, so references to these lists stay valid. The Fill methods taking a parser node
    /// build the model, and the Fill methods taking a TreeNode display it.
    /// </summary>
    public class LINLdf
    {
        #region Private
        /// <summary>
        /// Two spaces per nesting level in the text that ToString produces: sections at one level,
        /// and signal lines inside a frame or entries inside a schedule at two.
        /// </summary>
        private const string Indent = "  ";

        #endregion
        #region Properties
        /// <summary>
        /// Messages collected by Warning while Check runs. Check clears the list first, so it only
        /// ever describes the most recent check, and GetWarnings hands out a copy.
        /// </summary>
        private readonly List<string> warnings = new List<string>();
        #endregion

        #region Public

        /// <summary>
        /// Fills the model in one pass: defaults first, then every recognised top-level section,
        /// then Link. All sections are read before any cross-reference is resolved, so the file may
        /// list frames before nodes or schedules before frames.
        /// </summary>
        public LINLdf(string content)
        {
            // Defaults stay in place when the file has no matching line: protocol and language
            // version "2.1", 19200 bit/s, an empty channel name and no master node.
            LINNodeAttributes = new List<LINNodeAttribute>();
            LinLanguageVersion = "2.1";
            Schedules = new List<Schedule>();
            LinSpeed = 19200.0;
            LinProtocolVersion = "2.1";
            Frames = new List<LINFrame>();
            DiagnosticFrames = new List<LINFrame>();
            Signals = new List<LINSignal>();
            DiagnosticSignals = new List<LINSignal>();
            Nodes = new List<LINNode>();
            SlaveNodes = new List<LINNode>();
            ChannelName = string.Empty;
            MasterNode = null;

            // The parser returns one root whose child nodes are the file's top-level statements
            // and sections. Nested entries are read from each child's own Nodes.
            LINLdfFileParserNode root = LINLdfFileParser.Parse(content);
            foreach (LINLdfFileParserNode node in root.Nodes)
            {
                // The prefix test uses the lowercased text, so "LIN_speed=" and "lin_speed=" both
                // match, while the Fill methods get the original casing for names and values.
                // Top-level lines that match no branch are ignored without a warning.
                string val = node.Value.Trim();
                string valLower = val.ToLower();

                // The header line must match exactly after trimming. Any other wording leaves
                // IsLinDexriptionFile false but does not stop parsing.
                if (valLower == "lin_description_file")
                    this.FillIsLinDexriptionFile(true);
                else if (valLower.StartsWith("lin_protocol_version="))
                    this.FillLinProtocolVersion(val);
                else if (valLower.StartsWith("lin_language_version="))
                    this.FillLinLanguageVersion(val);
                else if (valLower.StartsWith("lin_speed="))
                    this.FillLinSpeed(val);
                else if (valLower.StartsWith("channel_name="))
                    this.FillChannelName(val);
                else if (valLower.StartsWith("nodes"))
                    this.FillNodes(node);
                else if (valLower.StartsWith("signals"))
                    this.FillSignals(node);
                else if (valLower.StartsWith("diagnostic_signals"))
                    this.FillDiagnosticSignals(node);
                else if (valLower.StartsWith("frames"))
                    this.FillFrames(node);
                else if (valLower.StartsWith("diagnostic_frames"))
                    this.FillDiagnosticFrames(node);
                else if (valLower.StartsWith("schedule_tables"))
                    this.FillSchedules(node);
                else if (valLower.StartsWith("node_attributes"))
                    this.FillNodeAttributes(node);
            }
            // Must run after the loop. Only once every section has been read can names in frames,
            // signals, schedules and node attributes be matched to the real objects and checked.
            this.Link();
        }
        public string ChannelName { get; set; }

        public List<LINFrame> DiagnosticFrames { get; }

        public List<LINSignal> DiagnosticSignals { get; }

        public List<LINFrame> Frames { get; }

        /// <summary>
        /// Set true only when the constructor meets the "lin_description_file" header. Nothing else
        /// in this class reads it.
        /// </summary>
        public bool IsLinDexriptionFile { get; private set; }

        public string LinLanguageVersion { get; set; }

        public List<LINNodeAttribute> LINNodeAttributes { get; }

        public string LinProtocolVersion { get; set; }

        /// <summary>
        /// Held in bits per second. FillLinSpeed multiplies the file's kbps value by 1000, and
        /// RootToString divides it by 1000 again.
        /// </summary>
        public double LinSpeed { get; set; }

        /// <summary>
        /// Stays null when the Nodes section has no "Master:" line. FillTreeView and MasterToString
        /// then skip the master part.
        /// </summary>
        public LINNode MasterNode { get; set; }

        /// <summary>
        /// Rebuilt by FillNodes with the master first, if there is one, followed by the slaves in
        /// file order. Every name lookup in Link searches this list, and Check removes duplicate
        /// names from it.
        /// </summary>
        public List<LINNode> Nodes { get; }

        public List<Schedule> Schedules { get; }

        public List<LINSignal> Signals { get; }

        public List<LINNode> SlaveNodes { get; }
        public static bool EnhancedChecksumFromLINProtocolVersion(string linProtocolVersion)
        {
            try
            {
                // InvariantCulture makes "2.1" parse as two point one whatever the machine's
                // regional decimal separator is.
                if (string.IsNullOrEmpty(linProtocolVersion) || Convert.ToDouble(linProtocolVersion, CultureInfo.InvariantCulture) < 2)
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Adjust the frame enhanced checksum according to the nodes protocol version
        /// </summary>
        public void AdjustEnhancedChecksum()
        {
            // The bus-wide protocol version gives the fallback mode for frames whose sender has no
            // usable own version, and the default for free-format frames.
            bool EnhancedChecksum = EnhancedChecksumFromLINProtocolVersion(this.LinProtocolVersion);

            foreach (LINFrame linFrame in this.Frames)
            {
                // A sender's own LIN_protocol from Node_attributes takes precedence. That link
                // exists only after LinkFramesToNode and LinkNodeAttributes, which is why Link
                // calls this method after them. Diagnostic frames are not in Frames and are left
                // unchanged here.
                if ((linFrame.Sender == null) || linFrame.Sender.LinNodeAttribute == null || linFrame.Sender.LinNodeAttribute.LinProtocolVersion == string.Empty)
                {
                    linFrame.EnhancedChecksum = EnhancedChecksum;
                }
                else
                {
                    linFrame.EnhancedChecksum = LINLdf.EnhancedChecksumFromLINProtocolVersion(linFrame.Sender.LinNodeAttribute.LinProtocolVersion);
                }
            }
            //
            // Set EnhancedChecksum for FreeFormat frames
            //
            foreach (Schedule schedule in this.Schedules)
            {
                // Free-format frames live only inside schedule elements and are not in Frames, so
                // the loop above never reaches them. Their force flags come from the flag byte
                // read in FillSchedule, and a forced enhanced checksum wins when both flags are
                // set.
                foreach (ScheduleElement scheduleElement in schedule.Elements)
                {
                    if (scheduleElement.FreeFormat)
                    {
                        if (scheduleElement.LINFrame.ForceEnhancedChecksum)
                        {
                            scheduleElement.LINFrame.EnhancedChecksum = true;
                        }
                        else if (scheduleElement.LINFrame.ForceNormalChecksum)
                        {
                            scheduleElement.LINFrame.EnhancedChecksum = false;
                        }
                        else
                        {
                            scheduleElement.LINFrame.EnhancedChecksum = EnhancedChecksum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one root node labelled with the given comment, then one branch per section in a
        /// fixed order. It reads Frame and Sender of signals and frames directly, relying on Check
        /// having already removed entries where these are null.
        /// </summary>
        public void FillTreeView(TreeView treeView, string comment)
        {
            TreeNode rootNode = this.FillRoot(treeView, comment);
            this.FillNodes(rootNode);
            this.FillSignals(rootNode);
            this.FillDiagnosticSignals(rootNode);
            this.FillFrames(rootNode);
            this.FillDiagnosticFrames(rootNode);
            this.FillSchedules(rootNode);
            this.FillNodeAttributes(rootNode);
        }

        /// <summary>
        /// Returns a snapshot array, so later checks do not change an array that was already handed
        /// out.
        /// </summary>
        public string[] GetWarnings()
        {
            return this.warnings.ToArray();
        }

        /// <summary>
        /// Writes the sections in LDF-like syntax. Node attributes come before schedule tables
        /// here, which differs from the order FillTreeView uses.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();

            this.RootToString(strBuilder);
            this.NodesToString(strBuilder);
            this.SignalsToString(strBuilder);
            this.DiagnosticSignalsToString(strBuilder);
            this.FramesToString(strBuilder);
            this.DiagnosticFramesToString(strBuilder);
            this.NodeAttributesToString(strBuilder);
            this.SchedulesToString(strBuilder);

            return strBuilder.ToString();
        }
        #endregion

        #region GetFrom

        /// <summary>
        /// Turns a "&lt;number&gt; ms" text into seconds. For example "5 ms" passes the suffix
        /// test, "5 " is left after removing two characters, and after trimming this becomes 5 /
        /// 1000 = 0.005. The suffix test is case-sensitive, so "5 MS" throws.
        /// </summary>
        private static double ConvertTimeSpan(string value)
        {
            double val;

            if (!value.EndsWith("ms"))
                throw new Exception("Invalid timespan (missing \"ms\"): " + value);

            try
            {
                // Any parse failure is rethrown with the whole original text. The inner exception
                // is kept for the details.
                val = Convert.ToDouble(value.Remove(value.Length - 2).Trim(), CultureInfo.InvariantCulture) / 1000.0;
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid timespan: " + value + ", " + ex.Message, ex);
            }

            return val;
        }

        /// <summary>
        /// Reads the "&lt;signal&gt;, &lt;start bit&gt;" lines under a frame into new signal
        /// objects that hold only the name and start index. AdjustLinSignalFrameAndStartIndex later
        /// copies the start index into the matching full signal, and LinkSignalsToFrame replaces
        /// this list.
        /// </summary>
        private static void FillFrameSignals(LINLdfFileParserNode ldfFileParserNode, LINFrame linFrame)
        {
            // Clearing first makes the list reflect only this frame's entries in the file, even
            // when a frame object is filled again.
            linFrame.Signals.Clear();
            foreach (LINLdfFileParserNode signalNode in ldfFileParserNode.Nodes)
            {
                // A line with more or fewer than one comma is rejected. For example "Sig1, 8"
                // gives name "Sig1" and start bit 8.
                string[] signalValues = signalNode.Value.Split(',');

                if (signalValues.Length != 2)
                    throw new Exception("Invalid frame signal (\"<name>, startIndex\"): " + signalNode.Value);

                string signalName = signalValues[0];

                int startIndex;
                try
                {
                    startIndex = Convert.ToInt32(signalValues[1]);
                }
                catch (Exception ex)
                {
                    throw new Exception("Can't convert signal: " + signalName + " from frame: " + linFrame.Name + ", " + ex.Message, ex);
                }

                // The start index is a bit position in an 8-byte frame, so 0 to 63. Whether the
                // signal's size also fits is checked later in CheckSignals, once the size is known
                // from the Signals section.
                if (startIndex < 0 || startIndex > 63)
                    throw new Exception("Can't convert signal: " + signalName + " from frame: " + linFrame.Name);

                linFrame.Signals.Add(new LINSignal(signalName, startIndex));
            }
        }

        /// <summary>
        /// Accepts a hex value with a "0x" or "0X" prefix or a decimal value, and requires it to
        /// fit in a byte. For example "0x7F" gives 127, "10" gives 10, and "0x1FF" or "300" throw.
        /// In the error message the hex prefix has already been removed.
        /// </summary>
        private static byte GetNADFromString(string nadAsString)
        {
            byte nad;
            if (nadAsString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                nadAsString = nadAsString.Remove(0, 2);
                try
                {
                    nad = Convert.ToByte(nadAsString, 16);
                }
                catch (Exception ex)
                {
                    throw new Exception("Invalid NAD: " + nadAsString + ", " + ex.Message, ex);
                }
            }
            else
            {
                try
                {
                    nad = Convert.ToByte(nadAsString);
                }
                catch (Exception ex)
                {
                    throw new Exception("Invalid NAD: " + nadAsString + ", " + ex.Message, ex);
                }
            }
            return nad;
        }

        /// <summary>
        /// Returns the text after the only '=' with spaces and double quotes trimmed from both
        /// ends. For example `LIN_protocol_version = "2.1"` gives 2.1. A value that itself contains
        /// '=' produces three parts and throws.
        /// </summary>
        private static string GetSingleStringValue(string value)
        {
            //Split for '='
            string[] tmpStr = value.Split('=');

            // Have we found two strings?
            if (tmpStr.Length != 2)
                throw new Exception("Syntax error (\"<name> = <value>\"): " + value);

            return tmpStr[1].Trim(new char[] { ' ', '\"' });
        }

        private static byte[] Swapp(byte[] value)
        {
            byte[] val = new byte[8];
            val[0] = value[7];
            val[1] = value[6];
            val[2] = value[5];
            val[3] = value[4];
            val[4] = value[3];
            val[5] = value[2];
            val[6] = value[1];
            val[7] = value[0];

            return val;
        }

        #endregion
        #region Link and check

        /// <summary>
        /// Copies frame, start index and sender from each reference inside a diagnostic frame to
        /// the diagnostic signal with the same name. Diagnostic frames are built with a null
        /// sender, so Sender stays null for these signals.
        /// </summary>
        private void AdjustLinDiagnosticSignalFrameAndStartIndex()
        {
            foreach (LINFrame frame in DiagnosticFrames)
                foreach (LINSignal signal in frame.Signals)
                    foreach (LINSignal diagnosticSignal in DiagnosticSignals)
                    {
                        // The break stops at the first signal with that name. A later signal with
                        // the same name keeps a null Frame and is removed as unused by
                        // CheckForNotUsedDiagnosticSignals before the duplicate check runs.
                        if (string.Equals(diagnosticSignal.Name, signal.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            diagnosticSignal.Frame = frame;
                            diagnosticSignal.StartIndex = signal.StartIndex;
                            diagnosticSignal.Sender = frame.Sender;
                            break;
                        }
                    }
        }
        /// <summary>
        /// Replaces the transmitter and receiver objects that FillSignal built from names with the
        /// matching entries of Nodes. Entries whose name matches no node keep their own object,
        /// which CheckForMissingNodesInSignals then tests against Nodes.
        /// </summary>
        private void AdjustLINSignalConfiguredTransmitterAndReceivers()
        {
            //
            // Adjust configured transmitter and receivers
            //
            foreach (LINSignal signal in this.Signals)
            {
                // Only the transmitter may be null. FillSignal sets it only when the line has a
                // third comma-separated value, while the receiver list is always created, possibly
                // empty.
                if (signal.ConfiguredTransmitter != null)
                {
                    foreach (LINNode node in this.Nodes)
                    {
                        if (string.Equals(signal.ConfiguredTransmitter.Name, node.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            signal.ConfiguredTransmitter = node;
                            break;
                        }
                    }
                }
                // An index loop is used because the list entry is assigned in place, which a
                // foreach over the same list would not allow.
                for (int i = 0; i < signal.ConfiguredReceivers.Count; i++)
                {
                    foreach (LINNode node in this.Nodes)
                    {
                        if (string.Equals(signal.ConfiguredReceivers[i].Name, node.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            signal.ConfiguredReceivers[i] = node;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gives each signal in Signals the frame, start index and sender of the frame line that
        /// names it. A signal named in two frames ends with the values of the frame that comes
        /// later in Frames.
        /// </summary>
        private void AdjustLinSignalFrameAndStartIndex()
        {
            foreach (LINFrame frame in Frames)
                foreach (LINSignal signal in frame.Signals)
                    foreach (LINSignal sig in Signals)
                    {
                        if (string.Equals(sig.Name, signal.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            sig.Frame = frame;
                            sig.StartIndex = signal.StartIndex;
                            // frame.Sender is already the real node here only because Link calls
                            // LinkFramesToNode before this method.
                            sig.Sender = frame.Sender;
                            break;
                        }
                    }
        }
        /// <summary>
        /// Runs the clean-up passes in a set order. The "not used" passes rely on Link having
        /// filled Frame and Sender, CheckSignals throws and aborts the constructor, and the later
        /// passes remove entries and then references to what was removed. Most passes log a warning
        /// instead of throwing.
        /// </summary>
        private void Check()
        {
            this.warnings.Clear();
            this.CheckForNotUsedFrames();
            this.CheckForNotUsedSignals();
            this.CheckForNotUsedDiagnosticSignals();
            // A signal starting at bit 56 with size 16 reaches bit 72, over the 64 bits of a
            // frame, and throws here instead of being dropped with a warning.
            this.CheckSignals();
            this.CheckForDuplicateNodes();
            this.CheckForDuplicateFrames();
            this.CheckForDuplicateDiagnosticFrames();
            this.CheckForDuplicateSignals();
            this.CheckForDuplicateDiagnosticSignals();
            this.CheckForDuplicateSchedules();
            this.CheckForMissingFramesInNodes();
            this.CheckForMissingSignalsInFrames();
            this.CheckForMissingDiagnosticSignalsInDiagnosticFrames();
            this.CheckForMissingFramesInSchedules();
            this.CheckForMissingNodesInFrames();
            this.CheckForMissingNodesInSignals();
            this.CheckDiagnosticFrames();
            this.CheckDiagnosticSignals();
        }

        /// <summary>
        /// Keeps only "MasterReq" with ID 60 (0x3C) and "SlaveResp" with ID 61 (0x3D), each with a
        /// reported Size of 8, comparing names without regard to case. Any other diagnostic frame,
        /// whatever its name, is removed with a warning.
        /// </summary>
        private void CheckDiagnosticFrames()
        {
            for (int i = 0; i < DiagnosticFrames.Count; i++)
            {
                LINFrame linFrame = DiagnosticFrames[i];
                if (string.Equals(linFrame.Name, "MasterReq", StringComparison.InvariantCultureIgnoreCase))
                {
                    // continue skips the catch-all removal below for a valid MasterReq. Without
                    // it, every frame that passed would also be deleted.
                    if (linFrame.ID != 60 || linFrame.Size != 8)
                    {
                        this.Warning("Invalid diagnostic frame: " + linFrame.Name);
                        this.DiagnosticFrames.RemoveAt(i);
                        i--;
                    }
                    continue;
                }
                if (string.Equals(linFrame.Name, "SlaveResp", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (linFrame.ID != 61 || linFrame.Size != 8)
                    {
                        this.Warning("Invalid diagnostic frame: " + linFrame.Name);
                        this.DiagnosticFrames.RemoveAt(i);
                        i--;
                    }
                    continue;
                }
                this.Warning("Invalid diagnostic frame: " + linFrame.Name);
                this.DiagnosticFrames.RemoveAt(i);
                i--;
            }
        }
        /// <summary>
        /// First throws for any diagnostic signal that would run past bit 63, then drops signals
        /// whose size is not 8 bits.
        /// </summary>
        private void CheckDiagnosticSignals()
        {
            foreach (LINSignal signal in DiagnosticSignals)
                if (signal.StartIndex + signal.Size > 64)
                    throw new Exception("Invalid signal: " + signal.Name);

            for (int i = 0; i < DiagnosticSignals.Count; i++)
            {
                LINSignal signal = DiagnosticSignals[i];
                // FillDiagnosticSignal accepts sizes 1 to 64, but only 8-bit diagnostic signals
                // survive this pass. For example a 16-bit entry is removed with a warning.
                if (signal.Size != 8)
                {
                    this.Warning("Invalid diagnostic signal: " + signal.Name);
                    this.DiagnosticSignals.RemoveAt(i);
                    i--;
                    // Runs again after each removal so that diagnostic frames no longer list the
                    // removed signal object.
                    this.CheckForMissingDiagnosticSignalsInDiagnosticFrames();
                }
            }
        }

        /// <summary>
        /// Compares each frame with every later one. The later frame is removed on a repeated name
        /// or a repeated ID, and j is stepped back so the entry that moved into the freed index is
        /// still compared. The first occurrence is always kept.
        /// </summary>
        private void CheckForDuplicateDiagnosticFrames()
        {
            for (int i = 0; i < this.DiagnosticFrames.Count; i++)
            {
                LINFrame linFrame = this.DiagnosticFrames[i];
                for (int j = 0; j < this.DiagnosticFrames.Count; j++)
                {
                    LINFrame linFrame2 = this.DiagnosticFrames[j];
                    if (j > i)
                    {
                        if (string.Equals(linFrame.Name, linFrame2.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Warning("Duplicate Frame in LDF-File: " + linFrame.Name);
                            this.DiagnosticFrames.RemoveAt(j);
                            // Without the decrement, the element after a removed one would be
                            // skipped.
                            j--;
                        }
                        else if (linFrame.ID == linFrame2.ID)
                        {
                            Warning("Duplicate Frame-ID in LDF-File: " + linFrame.Name);
                            this.DiagnosticFrames.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as the frame check but by name only. Two diagnostic signals with the same
        /// name keep the one listed first.
        /// </summary>
        private void CheckForDuplicateDiagnosticSignals()
        {
            for (int i = 0; i < this.DiagnosticSignals.Count; i++)
            {
                LINSignal linSignal = this.DiagnosticSignals[i];
                for (int j = 0; j < this.DiagnosticSignals.Count; j++)
                {
                    LINSignal linSignal2 = this.DiagnosticSignals[j];
                    if (j > i)
                    {
                        if (string.Equals(linSignal.Name, linSignal2.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Warning("Duplicate Signal in LDF-File: " + linSignal.Name);
                            this.DiagnosticSignals.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes later regular frames whose name or ID repeats an earlier one. For example, if A
        /// and B both have ID 0x10, B is removed and the warning names A, the frame that was kept.
        /// Then it removes any diagnostic frame that clashes with the current regular frame.
        /// </summary>
        private void CheckForDuplicateFrames()
        {
            for (int i = 0; i < this.Frames.Count; i++)
            {
                LINFrame linFrame = this.Frames[i];
                for (int j = 0; j < this.Frames.Count; j++)
                {
                    LINFrame linFrame2 = this.Frames[j];
                    if (j > i)
                    {
                        if (string.Equals(linFrame.Name, linFrame2.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Warning("Duplicate Frame in LDF-File: " + linFrame.Name);
                            this.Frames.RemoveAt(j);
                            j--;
                        }
                        else if (linFrame.ID == linFrame2.ID)
                        {
                            Warning("Duplicate Frame-ID in LDF-File: " + linFrame.Name);
                            this.Frames.RemoveAt(j);
                            j--;
                        }
                    }
                }
                // The regular frame always wins a clash. A diagnostic frame named like a regular
                // one, or using its ID, is removed from DiagnosticFrames.
                for (int j = 0; j < this.DiagnosticFrames.Count; j++)
                {
                    LINFrame linFrame2 = this.DiagnosticFrames[j];
                    if (string.Equals(linFrame.Name, linFrame2.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Warning("Duplicate Frame in LDF-File: " + linFrame.Name);
                        this.DiagnosticFrames.RemoveAt(j);
                        j--;
                    }
                    else if (linFrame.ID == linFrame2.ID)
                    {
                        Warning("Duplicate Frame-ID in LDF-File: " + linFrame.Name);
                        this.DiagnosticFrames.RemoveAt(j);
                        j--;
                    }
                }
            }
        }
        /// <summary>
        /// Duplicates are found by case-insensitive name, and only the first node with a name stays
        /// in Nodes. SlaveNodes and MasterNode are not changed here.
        /// </summary>
        private void CheckForDuplicateNodes()
        {
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                LINNode linNode = this.Nodes[i];
                for (int j = 0; j < this.Nodes.Count; j++)
                {
                    LINNode linNode2 = Nodes[j];
                    if (j > i)
                    {
                        if (string.Equals(linNode.Name, linNode2.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Warning("Duplicate Node in LDF-File: " + linNode.Name);
                            Nodes.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the first schedule table with a given name and removes later ones with a warning.
        /// </summary>
        private void CheckForDuplicateSchedules()
        {
            for (int i = 0; i < this.Schedules.Count; i++)
            {
                Schedule schedule = this.Schedules[i];
                for (int j = 0; j < this.Schedules.Count; j++)
                {
                    Schedule schedule2 = this.Schedules[j];
                    if (j > i)
                    {
                        if (string.Equals(schedule.Name, schedule2.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Warning("Duplicate Schedule in LDF-File: " + schedule.Name);
                            this.Schedules.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes later regular signals with a repeated name, then any diagnostic signal with the
        /// same name as the current regular signal, so a regular signal wins over a diagnostic one.
        /// </summary>
        private void CheckForDuplicateSignals()
        {
            for (int i = 0; i < this.Signals.Count; i++)
            {
                LINSignal linSignal = this.Signals[i];
                for (int j = 0; j < this.Signals.Count; j++)
                {
                    LINSignal linSignal2 = this.Signals[j];
                    if (j > i)
                    {
                        if (string.Equals(linSignal.Name, linSignal2.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Warning("Duplicate Signal in LDF-File: " + linSignal.Name);
                            this.Signals.RemoveAt(j);
                            j--;
                        }
                    }
                }
                for (int j = 0; j < this.DiagnosticSignals.Count; j++)
                {
                    LINSignal linSignal2 = this.DiagnosticSignals[j];
                    if (string.Equals(linSignal.Name, linSignal2.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Warning("Duplicate Signal in LDF-File: " + linSignal.Name);
                        this.DiagnosticSignals.RemoveAt(j);
                        j--;
                    }
                }
            }
        }
        /// <summary>
        /// Drops references from diagnostic frames to signal objects that are no longer in
        /// DiagnosticSignals, for example after CheckDiagnosticSignals removed an entry of the
        /// wrong size.
        /// </summary>
        private void CheckForMissingDiagnosticSignalsInDiagnosticFrames()
        {
            foreach (LINFrame linFrame in this.DiagnosticFrames)
            {
                for (int i = 0; i < linFrame.Signals.Count; i++)
                {
                    LINSignal signal = linFrame.Signals[i];
                    if (!this.DiagnosticSignals.Contains(signal))
                    {
                        this.Warning("Missing Signal: " + signal.Name);
                        linFrame.Signals.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        /// <summary>
        /// Node frame lists were filled by LinkFramesToNode before any checks, so frames removed
        /// later as duplicates are still listed there. This pass takes them out.
        /// </summary>
        private void CheckForMissingFramesInNodes()
        {
            foreach (LINNode node in this.Nodes)
            {
                for (int i = 0; i < node.Frames.Count; i++)
                {
                    LINFrame frame = node.Frames[i];
                    if (!this.Frames.Contains(frame))
                    {
                        Warning("Missing Frame: " + frame.Name);
                        node.Frames.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Schedule entries are looked up in both frame lists. Free-format entries are skipped
        /// because their frame is built inside the entry and belongs to neither list. An entry
        /// whose name was never resolved by Link still holds the object built from its name and is
        /// removed here.
        /// </summary>
        private void CheckForMissingFramesInSchedules()
        {
            foreach (Schedule schedule in this.Schedules)
            {
                for (int i = 0; i < schedule.Elements.Count; i++)
                {
                    ScheduleElement scheduleElement = schedule.Elements[i];
                    if (!scheduleElement.FreeFormat)
                        if ((!this.Frames.Contains(scheduleElement.LINFrame)) && (!this.DiagnosticFrames.Contains(scheduleElement.LINFrame)))
                        {
                            this.Warning("Missing Frame: " + scheduleElement.LINFrame.Name);
                            schedule.Elements.RemoveAt(i);
                            i--;
                        }
                }
            }
        }

        /// <summary>
        /// A frame whose sender name matched no node still holds the sender object built in
        /// FillFrame, which Nodes does not contain. The frame is dropped.
        /// </summary>
        private void CheckForMissingNodesInFrames()
        {
            for (int i = 0; i < this.Frames.Count; i++)
            {
                LINFrame linFrame = this.Frames[i];
                if (!this.Nodes.Contains(linFrame.Sender))
                {
                    this.Warning("Missing node: " + linFrame.Sender.Name);
                    this.Frames.RemoveAt(i);
                    i--;
                    // The removed frame may still be referenced from schedule tables, so those are
                    // checked again straight away.
                    this.CheckForMissingFramesInSchedules();
                }
            }
        }
        /// <summary>
        /// Sender and Frame are set only when some frame names the signal, so a null in either
        /// means no frame carries it.
        /// </summary>
        private void CheckForNotUsedSignals()
        {
            for (int i = 0; i < this.Signals.Count; i++)
            {
                LINSignal linSignal = this.Signals[i];
                if (linSignal.Sender == null || linSignal.Frame == null)
                {
                    this.Warning("Not used signal: " + linSignal.Name);
                    this.Signals.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Diagnostic signals get a null sender from their frame, so only Frame is tested here.
        /// </summary>
        private void CheckForNotUsedDiagnosticSignals()
        {
            for (int i = 0; i < this.DiagnosticSignals.Count; i++)
            {
                LINSignal linSignal = this.DiagnosticSignals[i];
                if (linSignal.Frame == null)
                {
                    this.Warning("Not used signal: " + linSignal.Name);
                    this.DiagnosticSignals.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Removes frames whose Sender is null. FillTreeView and FramesToString read
        /// frame.Sender.Name, and they rely on this pass.
        /// </summary>
        private void CheckForNotUsedFrames()
        {
            for (int i = 0; i < this.Frames.Count; i++)
            {
                LINFrame linFrame = this.Frames[i];
                if (linFrame.Sender == null)
                {
                    this.Warning("Not used frame: " + linFrame.Name);
                    this.Frames.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Three passes remove signals that point at nodes outside Nodes: first the sending node
        /// taken from the frame, then the configured transmitter, then any configured receiver.
        /// After every removal the frame signal lists are cleaned again.
        /// </summary>
        private void CheckForMissingNodesInSignals()
        {
            for (int i = 0; i < this.Signals.Count; i++)
            {
                LINSignal signal = this.Signals[i];
                if (!this.Nodes.Contains(signal.Sender))
                {
                    this.Warning("Missing node: " + signal.Sender.Name);
                    this.Signals.RemoveAt(i);
                    i--;
                    this.CheckForMissingSignalsInFrames();
                }
            }
            // Runs only after the first loop has finished, so the signal list it walks already
            // excludes signals removed for an unknown sender.
            for (int i = 0; i < this.Signals.Count; i++)
            {
                LINSignal linSignal = this.Signals[i];
                // Contains(null) is false, so this loop also removes signals that have no
                // configured transmitter, with an empty node name in the warning.
                if (!this.Nodes.Contains(linSignal.ConfiguredTransmitter))
                {
                    this.Warning("Missing node: " + linSignal.ConfiguredTransmitter?.Name);
                    this.Signals.RemoveAt(i);
                    i--;
                    this.CheckForMissingSignalsInFrames();
                }
            }
            // break leaves the receiver loop after the signal has been removed. The decremented
            // index then lets the outer loop visit the signal that moved into the freed index.
            for (int i = 0; i < this.Signals.Count; i++)
            {
                LINSignal linSignal = this.Signals[i];
                foreach (LINNode linNode in linSignal.ConfiguredReceivers)
                {
                    if (!this.Nodes.Contains(linNode))
                    {
                        this.Warning("Missing node: " + linNode.Name);
                        this.Signals.RemoveAt(i);
                        i--;
                        this.CheckForMissingSignalsInFrames();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Drops references from regular frames to signal objects that are no longer in Signals. It
        /// is called again from CheckForMissingNodesInSignals after each removal.
        /// </summary>
        private void CheckForMissingSignalsInFrames()
        {
            foreach (LINFrame linFrame in this.Frames)
            {
                for (int i = 0; i < linFrame.Signals.Count; i++)
                {
                    LINSignal signal = linFrame.Signals[i];
                    if (!this.Signals.Contains(signal))
                    {
                        this.Warning("Missing Signal: " + signal.Name);
                        linFrame.Signals.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Throws instead of warning, so an overflowing signal aborts the constructor. For example
        /// start 60 with size 8 gives 68 and throws.
        /// </summary>
        private void CheckSignals()
        {
            foreach (LINSignal signal in this.Signals)
            {
                if (signal.StartIndex + signal.Size > 64)
                    throw new Exception("Invalid signal (StartIndex + Size > 64): " + signal.Name);
            }
        }

        #endregion
        #region Fill

        /// <summary>
        /// Writes each diagnostic frame as "Name : 0xID" with its signals as "name, start;" lines
        /// inside braces. The ID is printed as at least two uppercase hex digits, so 60 becomes
        /// 0x3C.
        /// </summary>
        private void DiagnosticFramesToString(StringBuilder sb)
        {
            sb.AppendLine();
            sb.AppendLine("Diagnostic_frames");
            sb.AppendLine("{");

            foreach (LINFrame frame in DiagnosticFrames)
            {
                sb.Append(LINLdf.Indent);
                sb.Append(frame.Name);
                sb.Append(" : 0x");
                sb.Append(frame.ID.ToString("X2"));
                sb.AppendLine();
                sb.Append(LINLdf.Indent);
                sb.AppendLine("{");

                foreach (LINSignal signal in frame.Signals)
                {
                    sb.Append(LINLdf.Indent);
                    sb.Append(LINLdf.Indent);
                    sb.Append(signal.Name);
                    sb.Append(", ");
                    sb.Append(signal.StartIndex);
                    sb.AppendLine(";");
                }
                sb.Append(LINLdf.Indent);
                sb.AppendLine("}");
            }
            sb.AppendLine("}");
        }

        /// <summary>
        /// Writes each diagnostic signal as "name : size, init;" with the init value in decimal,
        /// the only form FillDiagnosticSignal reads back.
        /// </summary>
        private void DiagnosticSignalsToString(StringBuilder sb)
        {
            sb.AppendLine();
            sb.AppendLine("Diagnostic_signals");
            sb.AppendLine("{");

            foreach (LINSignal signal in DiagnosticSignals)
            {
                sb.Append(LINLdf.Indent);
                sb.Append(signal.Name);
                sb.Append(" : ");
                sb.Append(signal.Size);
                sb.Append(", ");
                sb.Append(signal.InitValue);
                sb.AppendLine(";");
            }

            sb.AppendLine("}");
        }

        private void FillChannelName(string value)
        {
            this.ChannelName = LINLdf.GetSingleStringValue(value);
        }

        /// <summary>
        /// Reads "&lt;name&gt; : &lt;id&gt;" and creates a diagnostic frame with no sender and an
        /// 8-byte buffer. The ID may be hex with a "0x" prefix or decimal, so "0x3C" and "60" both
        /// give 60. Its signal lines are read by FillFrameSignals.
        /// </summary>
        private void FillDiagnosticFrame(LINLdfFileParserNode ldfFileParserNode)
        {
            string[] frameValues = ldfFileParserNode.Value.Split(':');

            if (frameValues.Length != 2)
                throw new Exception("Invalid frame (\"<name> : <id, node, length>\"): " + ldfFileParserNode.Value);

            string frameName = frameValues[0];
            string frameContent = frameValues[1];

            int id;
            // The ID is parsed into an int here, and no range check follows. CheckDiagnosticFrames
            // later accepts only 60 and 61.
            if (frameContent.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                frameContent = frameContent.Remove(0, 2);
                try
                {
                    id = Convert.ToInt32(frameContent, 16);
                }
                catch (Exception ex)
                {
                    throw new Exception("Invalid id: " + frameContent + " for frame: " + frameName + ", " + ex.Message, ex);
                }
            }
            else
            {
                try
                {
                    id = Convert.ToInt32(frameContent);
                }
                catch (Exception ex)
                {
                    throw new Exception("Invalid id: " + frameContent + " for frame: " + frameName + ", " + ex.Message, ex);
                }
            }

            // The frame is created with the diagnostic flag set and the enhanced-checksum and
            // force flags cleared. AdjustEnhancedChecksum does not go over DiagnosticFrames, so
            // these frames keep that checksum setting.
            LINFrame frame = new LINFrame(frameName, id, null, new byte[8], true/*Diagnostic frame*/, false/*enhanced checksum*/, false/*LastFrameForFreeFormatScheduleEntry*/, false/*force normal checksum*/, false/*force enhanced checksum*/);
            DiagnosticFrames.Add(frame);
            LINLdf.FillFrameSignals(ldfFileParserNode, frame);
        }

        /// <summary>
        /// Tag holds the live DiagnosticFrames list, so a caller can get the model objects back
        /// from the selected tree node.
        /// </summary>
        private void FillDiagnosticFrames(TreeNode root)
        {
            TreeNode node = root.Nodes.Add("Diagnostic_Frames");
            node.Tag = DiagnosticFrames;

            foreach (LINFrame frame in DiagnosticFrames)
            {
                TreeNode frameNode = node.Nodes.Add(frame.Name);
                frameNode.Nodes.Add("ID: 0x" + frame.ID.ToString("X2"));
                frameNode.Nodes.Add("Size: " + frame.Size);
                frameNode.Nodes.Add("EnhancedChecksum: " + frame.EnhancedChecksum.ToString());
                TreeNode signalNode = frameNode.Nodes.Add("Signals");
                foreach (LINSignal signal in frame.Signals)
                {
                    TreeNode sigNode = signalNode.Nodes.Add(signal.Name);
                    sigNode.Nodes.Add("Start: " + signal.StartIndex);
                    sigNode.Nodes.Add("Size: " + signal.Size);
                    sigNode.Nodes.Add("Init value: " + signal.InitValue);
                }
            }
        }

        /// <summary>
        /// A second Diagnostic_frames section replaces the first, because the list is cleared
        /// before each section is read.
        /// </summary>
        private void FillDiagnosticFrames(LINLdfFileParserNode linLdfFileParserNode)
        {
            DiagnosticFrames.Clear();
            foreach (LINLdfFileParserNode node in linLdfFileParserNode.Nodes)
                this.FillDiagnosticFrame(node);
        }
        /// <summary>
        /// Reads "&lt;name&gt; : &lt;size&gt;, &lt;init&gt;" for a diagnostic signal. For example
        /// "MasterReqB0 : 8, 0" gives size 8 and init value 0. Unlike FillSignal, the init value
        /// must be decimal, and any text after the second comma is ignored.
        /// </summary>
        private void FillDiagnosticSignal(string value)
        {
            string[] signalValues = value.Split(':');

            if (signalValues.Length != 2)
                throw new Exception("Invalid signal: " + value);

            // Spaces and double quotes are trimmed only from the two ends of the part after the
            // colon. The split on ',' then produces the fields.
            string trimmedSignalValue = signalValues[1].Trim(new char[] { ' ', '\"' });
            string[] valueAndSize = trimmedSignalValue.Split(',');

            if (valueAndSize.Length < 2)
                throw new Exception("Invalid signal: " + value);

            string name = signalValues[0];
            string initValueAsString = valueAndSize[1];

            ulong initValue;
            try
            {
                // Convert.ToUInt64 without a base reads decimal only, so a "0x" init value throws
                // with the signal name in the message.
                initValue = Convert.ToUInt64(initValueAsString);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid init value: " + initValueAsString + " for signal: " + name + ", " + ex.Message, ex);
            }

            string sizeAsString = valueAndSize[0];

            int size;
            try
            {
                size = Convert.ToInt32(sizeAsString);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid size: " + sizeAsString + " for signal: " + name + ", " + ex.Message, ex);
            }

            if (size <= 0 || size > 64)
                throw new Exception("Invalid size: " + sizeAsString + " for signal: " + name);

            // The signal starts without frame, sender or start index.
            // AdjustLinDiagnosticSignalFrameAndStartIndex fills these from the first diagnostic
            // frame line that names it.
            this.DiagnosticSignals.Add(new LINSignal(name, null, null, 0, size, initValue, null, null));
        }
        private void FillDiagnosticSignals(TreeNode root)
        {
            TreeNode signalNode = root.Nodes.Add("Diagnostic_Signals");
            signalNode.Tag = DiagnosticSignals;

            foreach (LINSignal signal in DiagnosticSignals)
            {
                TreeNode sigNode = signalNode.Nodes.Add(signal.Name);
                sigNode.Nodes.Add("Start: " + signal.StartIndex);
                sigNode.Nodes.Add("Size: " + signal.Size);
                sigNode.Nodes.Add("Init value: " + signal.InitValue);
                // signal.Frame is read without a null test. CheckForNotUsedDiagnosticSignals has
                // already removed signals that no frame names.
                sigNode.Nodes.Add("Frame: " + signal.Frame.Name);
            }
        }

        /// <summary>
        /// Clearing first means a repeated Diagnostic_signals section replaces the earlier one.
        /// </summary>
        private void FillDiagnosticSignals(LINLdfFileParserNode linLdfFileParserNode)
        {
            DiagnosticSignals.Clear();
            foreach (LINLdfFileParserNode node in linLdfFileParserNode.Nodes)
                this.FillDiagnosticSignal(node.Value);
        }

        /// <summary>
        /// Reads "&lt;name&gt; : &lt;id&gt;, &lt;sender&gt;, &lt;length&gt;". For example
        /// "Frame1:0x10,Slave1,4" gives ID 16, sender name "Slave1" and a 4-byte frame. Exactly
        /// three values must follow the colon, and the frame's signal lines follow as child nodes.
        /// </summary>
        private void FillFrame(LINLdfFileParserNode ldfFileParserNode)
        {
            string[] frameValues = ldfFileParserNode.Value.Split(':');

            if (frameValues.Length != 2)
                throw new Exception("Invalid frame (\"<name> : <id, node, length>\"): " + ldfFileParserNode.Value);

            // Spaces and quotes are trimmed only from the ends of the part after the colon. The
            // single fields are not trimmed one by one.
            string frameContent = frameValues[1].Trim(new char[] { ' ', '\"' });
            string[] frameParams = frameContent.Split(',');

            if (frameParams.Length != 3)
                throw new Exception("Invalid frame (\"<name> : <id, node, length>\"): " + ldfFileParserNode.Value);

            string name = frameValues[0];

            string idAsString = frameParams[0];
            int id;
            if (idAsString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                idAsString = idAsString.Remove(0, 2);
                try
                {
                    id = Convert.ToInt32(idAsString, 16);
                }
                catch (Exception ex)
                {
                    throw new Exception("Invalid id: " + idAsString + " for frame: " + name + ", " + ex.Message, ex);
                }
            }
            else
            {
                try
                {
                    id = Convert.ToInt32(idAsString);
                }
                catch (Exception ex)
                {
                    throw new Exception("Invalid id: " + idAsString + " for frame: " + name + ", " + ex.Message, ex);
                }
            }

            string sizeAsString = frameParams[2];

            int size;
            try
            {
                size = Convert.ToInt32(sizeAsString);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid length: " + sizeAsString + " for frame: " + name + ", " + ex.Message, ex);
            }

            // A frame carries 1 to 8 data bytes. For example length 0 or 9 throws with the frame
            // name.
            if (size <= 0 || size > 8)
                throw new Exception("Invalid length: " + sizeAsString + " for frame: " + name);


            // The sender is a node built from the name text only. LinkFramesToNode later replaces
            // it with the entry of Nodes that has the same name. The data buffer is sized to the
            // declared length.
            LINFrame frame = new LINFrame(name, id, new LINNode(frameParams[1]), new byte[size], false/*no diagnostic frame*/, false/*enhanced checksum*/, false/*LastFrameForFreeFormatScheduleEntry*/, false/*force normal checksum*/, false/*force enhanced checksum*/);
            Frames.Add(frame);
            LINLdf.FillFrameSignals(ldfFileParserNode, frame);
        }

        /// <summary>
        /// Shows ID, size, sending node and checksum mode per frame. frame.Sender.Name is read
        /// directly because CheckForNotUsedFrames and CheckForMissingNodesInFrames have removed
        /// frames without a valid sender.
        /// </summary>
        private void FillFrames(TreeNode root)
        {
            TreeNode node = root.Nodes.Add("Frames");
            node.Tag = this.Frames;

            foreach (LINFrame frame in this.Frames)
            {
                TreeNode frameNode = node.Nodes.Add(frame.Name);
                frameNode.Nodes.Add("ID: 0x" + frame.ID.ToString("X2"));
                frameNode.Nodes.Add("Size: " + frame.Size);
                frameNode.Nodes.Add("Node: " + frame.Sender.Name);
                frameNode.Nodes.Add("EnhancedChecksum: " + frame.EnhancedChecksum.ToString());
                TreeNode signalNode = frameNode.Nodes.Add("Signals");
                foreach (LINSignal signal in frame.Signals)
                {
                    TreeNode sigNode = signalNode.Nodes.Add(signal.Name);
                    sigNode.Nodes.Add("Start: " + signal.StartIndex);
                    sigNode.Nodes.Add("Size: " + signal.Size);
                    sigNode.Nodes.Add("Init value: " + signal.InitValue);
                }
            }
        }

        /// <summary>
        /// Like the other section readers, this clears Frames first, so only the last Frames
        /// section in the file counts.
        /// </summary>
        private void FillFrames(LINLdfFileParserNode linLdfFileParserNode)
        {
            Frames.Clear();
            foreach (LINLdfFileParserNode node in linLdfFileParserNode.Nodes)
                this.FillFrame(node);
        }

        private void FillIsLinDexriptionFile(bool value)
        {
            this.IsLinDexriptionFile = value;
        }

        private void FillLinLanguageVersion(string value)
        {
            this.LinLanguageVersion = LINLdf.GetSingleStringValue(value);
        }

        private void FillLinProtocolVersion(string value)
        {
            this.LinProtocolVersion = LINLdf.GetSingleStringValue(value);
        }

        /// <summary>
        /// Turns "&lt;value&gt; kbps" into bits per second. For example "LIN_speed = 19.2 kbps"
        /// leaves "19.2 kbps", the suffix test passes without regard to case, "19.2" remains after
        /// removing four characters and trimming, and 19.2 * 1000 gives 19200.
        /// </summary>
        private void FillLinSpeed(string value)
        {
            //"lin_spped = <value> kbps"
            //Split for '='
            string[] linSpeedValue = value.Split('=');

            // Have we found two strings?
            if (linSpeedValue.Length != 2)
                throw new Exception("Invalid LinSpeed (\"lin_spped = <value> kbps\"): " + value);

            //Trim start and end string
            string tmpTrim = linSpeedValue[1].Trim(new char[] { ' ' });

            if (!tmpTrim.EndsWith("kbps", true, CultureInfo.InvariantCulture))
                throw new Exception("Invalid LinSpeed (\"lin_spped = <value> kbps\"): " + value);

            try
            {
                // InvariantCulture makes the decimal point parse the same on every machine. A
                // comma decimal such as "19,2" fails and is rethrown with the whole line.
                this.LinSpeed = Convert.ToDouble(tmpTrim.Remove(tmpTrim.Length - 4).Trim(), CultureInfo.InvariantCulture) * 1000.0;
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid LinSpeed: " + value + ", " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads "Master : &lt;name&gt;, &lt;time base&gt;, &lt;jitter&gt;" with both times in ms.
        /// For example "Master : M1, 5 ms, 0.1 ms" gives a master node with time base 0.005 s and
        /// jitter 0.0001 s. The node is stored in MasterNode, and FillNodes adds it to Nodes.
        /// </summary>
        private void FillMasterNode(string value)
        {
            string[] masterValues = value.Split(':');

            if (masterValues.Length != 2)
                throw new Exception("Invalid master node (\"Master : <anme>, <timebase>, <jitter>\"): " + value);

            string masterContent = masterValues[1].Trim(new char[] { ' ', '\"' });
            string[] masterParams = masterContent.Split(',');

            if (masterParams.Length != 3)
                throw new Exception("Invalid master node: " + value);

            string nodeName = masterParams[0];
            try
            {
                // Both ConvertTimeSpan calls run inside the try, so a missing "ms" or a bad number
                // is reported with the master's name added.
                this.MasterNode = new LINNode(nodeName, true, LINLdf.ConvertTimeSpan(masterParams[1]), LINLdf.ConvertTimeSpan(masterParams[2]));
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing master node: " + nodeName + ", " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds one attribute set for the node named by the section heading, starting from
        /// defaults for every key the section leaves out. Unknown keys are ignored.
        /// LinkNodeAttributes later attaches the set to the node with the same name.
        /// </summary>
        private void FillNodeAttribute(LINLdfFileParserNode ldfFileParserNode)
        {
            string name = ldfFileParserNode.Value;

            // -1 marks a NAD that was not given. GetNADFromString only yields 0 to 255, and
            // NodeAttributesToString leaves out a NAD that is still -1.
            int configuredNad = -1;
            int initialNad = -1;

            // Defaults in whole milliseconds: 0 for the value read from st_min, 50 for p2_min and
            // 500 for N_Cr_timeout.
            int waitForCompleteReceivedMessageTimeout = 0;
            int pause1_2TimeOut = 50;
            int waitForCompleteMasterFrameReadTimeout = 500;
            string linProtocolVersion = string.Empty;

            // Each child line is matched by its lowercased prefix. A key that appears twice keeps
            // the value from the last line.
            foreach (LINLdfFileParserNode child in ldfFileParserNode.Nodes)
            {
                string childValue = child.Value.Trim();
                string childValueLower = childValue.ToLower();
                // GetNADFromString fails for values outside 0 to 255, and the error is rethrown
                // with the node name added.
                if (childValueLower.StartsWith("configured_nad"))
                {
                    string nodeValue = LINLdf.GetSingleStringValue(childValue);
                    try
                    {
                        configuredNad = LINLdf.GetNADFromString(nodeValue);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Invalid node attributes for node: " + name + ", " + ex.Message, ex);
                    }
                }
                else if (childValueLower.StartsWith("initial_nad"))
                {
                    string nodeValue = LINLdf.GetSingleStringValue(childValue);
                    try
                    {
                        initialNad = LINLdf.GetNADFromString(nodeValue);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Invalid node attributes for node: " + name + ", " + ex.Message, ex);
                    }
                }
                else if (childValueLower.StartsWith("lin_protocol="))
                {
                    linProtocolVersion = LINLdf.GetSingleStringValue(childValue);
                }
                else if (childValueLower.StartsWith("p2_min"))
                {
                    string value = LINLdf.GetSingleStringValue(childValue);
                    // The value must be exactly "<integer> ms" with one space. For example "50 ms"
                    // gives 50, while "50ms" or "50 s" throws.
                    string[] subs = value.Split(' ');
                    if (subs.Length != 2)
                        throw new Exception("Invalid node element: " + child.Value + " for node: " + ldfFileParserNode.Value);
                    if (!string.Equals(subs[1], "ms", StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid node element: " + child.Value + " for node: " + ldfFileParserNode.Value);

                    pause1_2TimeOut = Convert.ToInt32(subs[0]);
                }
                else if (childValueLower.StartsWith("st_min"))
                {
                    string value = LINLdf.GetSingleStringValue(childValue);
                    string[] subs = value.Split(' ');
                    if (subs.Length != 2)
                        throw new Exception("Invalid node element: " + child.Value + " for node: " + ldfFileParserNode.Value);
                    if (!string.Equals(subs[1], "ms", StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid node element: " + child.Value + " for node: " + ldfFileParserNode.Value);

                    waitForCompleteReceivedMessageTimeout = Convert.ToInt32(subs[0]);
                }
                else if (childValueLower.StartsWith("n_cr_timeout"))
                {
                    string value = LINLdf.GetSingleStringValue(childValue);
                    string[] subs = value.Split(' ');
                    if (subs.Length != 2)
                        throw new Exception("Invalid node element: " + child.Value + " for node: " + ldfFileParserNode.Value);
                    if (!string.Equals(subs[1], "ms", StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid node element: " + child.Value + " for node: " + ldfFileParserNode.Value);

                    waitForCompleteMasterFrameReadTimeout = Convert.ToInt32(subs[0]);
                }
            }
            // The empty string stands for a missing LIN_protocol entry, and AdjustEnhancedChecksum
            // then falls back to the bus-wide version.
            this.LINNodeAttributes.Add(new LINNodeAttribute(name, initialNad, configuredNad, linProtocolVersion, waitForCompleteReceivedMessageTimeout, pause1_2TimeOut, waitForCompleteMasterFrameReadTimeout));
        }

        /// <summary>
        /// Each entry is labelled by its LinNode name and shows the protocol version and both NADs,
        /// with -1 shown for a NAD that was not given.
        /// </summary>
        private void FillNodeAttributes(TreeNode root)
        {
            TreeNode node = root.Nodes.Add("Node_Attributes");
            node.Tag = this.LINNodeAttributes;

            foreach (LINNodeAttribute nodeAttr in this.LINNodeAttributes)
            {
                TreeNode nodeAttrNode = node.Nodes.Add(nodeAttr.LinNode.Name);
                nodeAttrNode.Nodes.Add("LinProtocolVersion: " + nodeAttr.LinProtocolVersion);
                nodeAttrNode.Nodes.Add("InitalNAD: " + nodeAttr.InitialNad);
                nodeAttrNode.Nodes.Add("ConfiguredNAD: " + nodeAttr.ConfiguredNad);
            }
        }

        /// <summary>
        /// A repeated Node_attributes section replaces the earlier one because the list is cleared
        /// first.
        /// </summary>
        private void FillNodeAttributes(LINLdfFileParserNode linLdfFileParserNode)
        {
            this.LINNodeAttributes.Clear();
            foreach (LINLdfFileParserNode node in linLdfFileParserNode.Nodes)
                this.FillNodeAttribute(node);
        }

        /// <summary>
        /// Shows the master's time base and jitter converted back from seconds to ms. For example
        /// 0.005 is shown as 5 ms. Frame lists are shown only for nodes that send at least one
        /// frame.
        /// </summary>
        private void FillNodes(TreeNode root)
        {
            TreeNode node = root.Nodes.Add("Nodes");
            node.Tag = this.Nodes;

            if (this.MasterNode != null)
            {
                TreeNode nodeMaster = node.Nodes.Add("Master");
                nodeMaster.Nodes.Add("Name: " + this.MasterNode.Name);
                nodeMaster.Nodes.Add("TimeBase: " + (this.MasterNode.TimeBase * 1000.0) + " ms");
                nodeMaster.Nodes.Add("Jitter: " + (this.MasterNode.Jitter * 1000.0) + " ms");
                if (this.MasterNode.Frames.Count > 0)
                {
                    TreeNode nodeMasterFrames = nodeMaster.Nodes.Add("Frames");
                    foreach (LINFrame frame in this.MasterNode.Frames)
                    {
                        nodeMasterFrames.Nodes.Add(frame.Name);
                    }
                }
            }
            if (this.SlaveNodes.Count > 0)
            {
                TreeNode nodeSlaves = node.Nodes.Add("Slaves");
                foreach (LINNode lnNode in this.SlaveNodes)
                {
                    TreeNode nodeSlave = nodeSlaves.Nodes.Add(lnNode.Name);
                    if (lnNode.Frames.Count > 0)
                    {
                        TreeNode nodeSlaveFrames = nodeSlave.Nodes.Add("Frames");
                        foreach (LINFrame frame in lnNode.Frames)
                        {
                            nodeSlaveFrames.Nodes.Add(frame.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each line in the Nodes section must start with "master:" or "slaves:" in lowercased
        /// form. Any other line throws. Several "slaves:" lines add to the same list, while a
        /// second master line replaces MasterNode.
        /// </summary>
        private void FillNodes(LINLdfFileParserNode linLdfFileParserNode)
        {
            this.Nodes.Clear();
            this.SlaveNodes.Clear();

            foreach (LINLdfFileParserNode node in linLdfFileParserNode.Nodes)
            {
                string val = node.Value.Trim();
                string valLower = val.ToLower();

                // The prefix needs the colon directly after the keyword. "Master :" with a space
                // before the colon does not match and throws.
                if (valLower.StartsWith("master:"))
                    this.FillMasterNode(val);
                else if (valLower.StartsWith("slaves:"))
                    this.FillSlaveNodes(val);
                else
                    throw new Exception("Invalid nodes: " + val);
            }

            // The master is added first; without a master line Nodes holds the slaves only.
            if (this.MasterNode != null)
                this.Nodes.Add(this.MasterNode);
            // The slaves are copied in file order after the master, so a node's index in Nodes
            // follows the file order with the master at index 0.
            foreach (LINNode node in this.SlaveNodes)
            {
                this.Nodes.Add(node);
            }
        }

        /// <summary>
        /// The root is labelled with the caller's text, and its Tag holds this LINLdf instance. Its
        /// first branches show the protocol version, language version, speed in bit/s and channel
        /// name.
        /// </summary>
        private TreeNode FillRoot(TreeView treeView, string comment)
        {
            TreeNode root = treeView.Nodes.Add(comment);
            root.Tag = this;
            TreeNode node = root.Nodes.Add("LinProtocolVersion");
            node.Nodes.Add(this.LinProtocolVersion);
            TreeNode node2 = root.Nodes.Add("LinLanguageVersion");
            node2.Nodes.Add(this.LinLanguageVersion);
            TreeNode node3 = root.Nodes.Add("LinSpeed");
            node3.Nodes.Add(this.LinSpeed.ToString());
            TreeNode node4 = root.Nodes.Add("ChannelName");
            node4.Nodes.Add(this.ChannelName);

            return root;
        }

        /// <summary>
        /// Reads one schedule table. Its heading is the table name, and its child lines are either
        /// "&lt;frame&gt; delay &lt;n&gt; ms" or a "freeformat" node whose own child holds the raw
        /// bytes, with the delay on the next line. Delays are stored in seconds.
        /// </summary>
        private void FillSchedule(LINLdfFileParserNode ldfFileParserNode)
        {
            List<ScheduleElement> elements = new List<ScheduleElement>();

            for (int i = 0; i < ldfFileParserNode.Nodes.Count; i++)
            {
                LINLdfFileParserNode child = ldfFileParserNode.Nodes[i];

                // The freeformat entry uses two parser nodes: this one with the data child and the
                // next sibling with "delay <n> ms". The index is moved past that sibling at the
                // end of this branch.
                if (string.Equals(child.Value, "freeformat", StringComparison.OrdinalIgnoreCase))
                {
                    if (!(ldfFileParserNode.Nodes.Count > i + 1))
                        throw new Exception("Invalid freeformat schedule element for schedule: " + ldfFileParserNode.Value);

                    // The delay line must split on single spaces into exactly three tokens. For
                    // example "delay 10 ms" gives 10, stored as 0.01 s.
                    string[] childSplits = ldfFileParserNode.Nodes[i + 1].Value.Split(' ');

                    if (childSplits.Length != 3)
                        throw new Exception("Invalid freeformat schedule element for schedule: " + ldfFileParserNode.Value);

                    if (!string.Equals(childSplits[0], "delay", StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid freeformat schedule element for schedule: " + ldfFileParserNode.Value);

                    if (!string.Equals(childSplits[2], "ms", StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid freeformat schedule element for schedule: " + ldfFileParserNode.Value);

                    try
                    {

                        // The raw bytes are expected in exactly one child node. More or fewer
                        // children throw, and the message gets the schedule name added once more
                        // by the catch below.
                        if (child.Nodes.Count != 1)
                            throw new Exception("Invalid freeformat schedule element for schedule: " + ldfFileParserNode.Value);
                        string frameData = child.Nodes[0].Value;
                        byte[] data = NumTools.HexStringToByteArray(frameData, ',');
                        if (data.Length < 2)
                            throw new Exception("Invalid freeformat schedule element for schedule: " + ldfFileParserNode.Value);

                        List<byte> values = new List<byte>();

                        // Bytes from index 2 onward form the frame data. Byte 0 is the frame ID
                        // and byte 1 holds the flags read below.
                        for (int j = 2; j < data.Length; j++)
                        {
                            byte b = data[j];
                            values.Add(b);
                        }

                        // In the flag byte, bit 0x80 marks the last frame of the entry, 0x40
                        // forces an enhanced checksum and 0x20 forces a normal one. For example
                        // the bytes 3C, C0, 01 give ID 0x3C, last frame true, forced enhanced
                        // checksum and the one data byte 01.
                        bool lastFrameForFreeFormatScheduleEntry = (data[1] & 0x80) == 0x80;
                        bool enhancedChecksum = EnhancedChecksumFromLINProtocolVersion(this.LinProtocolVersion);

                        bool forceEnhancedChecksum = (data[1] & 0x40) == 0x40;
                        bool forceNormalChecksum = (data[1] & 0x20) == 0x20;
                        // Checked in this order, a set 0x40 bit wins over 0x20 when both are set,
                        // the same order AdjustEnhancedChecksum uses later.
                        if (forceEnhancedChecksum)
                            enhancedChecksum = true;
                        else if (forceNormalChecksum)
                            enhancedChecksum = false;


                        // Every free-format frame gets the fixed name "FreeFormat" and no sender.
                        // It is kept only in this schedule element, not in Frames.
                        LINFrame frame = new LINFrame("FreeFormat", data[0], null, values.ToArray(), false/*no diagnostic frame*/, enhancedChecksum, lastFrameForFreeFormatScheduleEntry, forceNormalChecksum, forceEnhancedChecksum);

                        ScheduleElement element = new ScheduleElement(frame, Convert.ToDouble(childSplits[1], CultureInfo.InvariantCulture) / 1000.0, true);
                        elements.Add(element);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Invalid freeformat schedule element for schedule: " + ldfFileParserNode.Value + ", " + ex.Message, ex);
                    }
                    // Skips the delay line that the free-format entry has already used, so it is
                    // not read again as a normal schedule entry.
                    i++;
                }
                else
                {
                    // A normal entry must split on single spaces into exactly four tokens. For
                    // example "Frame1 delay 10 ms" gives a frame reference named Frame1 and a
                    // delay of 0.01 s.
                    string[] childSplits = child.Value.Split(' ');
                    if (childSplits.Length != 4)
                        throw new Exception("Invalid schedule element: " + child.Value + " for schedule: " + ldfFileParserNode.Value);

                    if (!string.Equals(childSplits[1], "delay", StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid schedule element: " + child.Value + " for schedule: " + ldfFileParserNode.Value);

                    if (!string.Equals(childSplits[3], "ms", StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Invalid schedule element: " + child.Value + " for schedule: " + ldfFileParserNode.Value);

                    try
                    {
                        // The frame is created from its name only. LinkFramesToSchedules or
                        // LinkDiagnosticFramesToSchedules later replaces it with the real frame,
                        // and CheckForMissingFramesInSchedules removes the entry if neither finds
                        // it.
                        elements.Add(new ScheduleElement(new LINFrame(childSplits[0]), Convert.ToDouble(childSplits[2], CultureInfo.InvariantCulture) / 1000.0, false));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Invalid schedule element: " + child.Value + " for schedule: " + ldfFileParserNode.Value + ", " + ex.Message, ex);
                    }
                }
            }
            // The parser node text becomes the schedule name. The elements keep the order of the
            // file, with each free-format pair counted as one element.
            this.Schedules.Add(new Schedule(ldfFileParserNode.Value, elements));
        }

        private void FillSchedules(TreeNode root)
        {
            TreeNode scheduleNode = root.Nodes.Add("Schedules");
            scheduleNode.Tag = this.Schedules;

            foreach (Schedule schedule in this.Schedules)
            {
                TreeNode node = scheduleNode.Nodes.Add(schedule.Name);
                node.Tag = schedule;
                foreach (ScheduleElement element in schedule.Elements)
                {
                    TreeNode node2 = node.Nodes.Add(element.Name);
                    // Delays are stored in seconds and shown in milliseconds, so 0.01 appears as
                    // "Delay: 10 ms".
                    node2.Nodes.Add("Delay: " + (element.Delay * 1000.0) + " ms");
                    if (element.FreeFormat)//FreeFormat
                    {
                        TreeNode node3 = node2.Nodes.Add("Free format frame data");
                        node3.Nodes.Add("ID: 0x" + element.LINFrame.ID.ToString("X2"));
                        node3.Nodes.Add("LastFrameForFreeFormatScheduleEntry: " + element.LINFrame.LastFrameForFreeFormatScheduleEntry.ToString());
                        node3.Nodes.Add("ForceNormalChecksum: " + element.LINFrame.ForceNormalChecksum.ToString());
                        node3.Nodes.Add("ForceEnhancedChecksum: " + element.LINFrame.ForceEnhancedChecksum.ToString());
                        node3.Nodes.Add("EnhancedChecksum: " + element.LINFrame.EnhancedChecksum.ToString());
                        node3.Nodes.Add("Size: " + element.LINFrame.Size);
                        node3.Nodes.Add("Data: " + NumTools.ByteArrayToHexString(element.LINFrame.CurrentValue, ", "));
                    }
                }
            }
        }

        /// <summary>
        /// A second Schedule_tables section replaces the first because the list is cleared first.
        /// </summary>
        private void FillSchedules(LINLdfFileParserNode linLdfFileParserNode)
        {
            this.Schedules.Clear();
            foreach (LINLdfFileParserNode node in linLdfFileParserNode.Nodes)
                this.FillSchedule(node);
        }

        /// <summary>
        /// Reads "&lt;name&gt; : &lt;size&gt;, &lt;init&gt;[, &lt;publisher&gt;[,
        /// &lt;subscriber&gt;...]]". For example "Sig1 : 8, 0x7F, Slave1, Master, Slave2" gives
        /// size 8, init value 127, publisher Slave1 and subscribers Master and Slave2.
        /// </summary>
        private void FillSignal(string value)
        {
            string[] signalValues = value.Split(':');

            if (signalValues.Length != 2)
                throw new Exception("Invalid signal: " + value);

            string trimmedSignalValue = signalValues[1].Trim(new char[] { ' ', '\"' });
            string[] valueAndSize = trimmedSignalValue.Split(',');

            if (valueAndSize.Length < 2)
                throw new Exception("Invalid signal: " + value);

            string name = signalValues[0];
            string initValueAsString = valueAndSize[1];

            ulong initValue;
            try
            {
                // The init value may be hex with a "0x" prefix of any case, or decimal. Values
                // above UInt64.MaxValue throw and are rethrown with the signal name.
                if (initValueAsString.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                    initValue = Convert.ToUInt64(initValueAsString.Substring(2), 16);
                else
                    initValue = Convert.ToUInt64(initValueAsString);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid init value: " + initValueAsString + " for signal: " + name + ", " + ex.Message, ex);
            }

            string sizeAsString = valueAndSize[0];

            int size;
            try
            {
                size = Convert.ToInt32(sizeAsString);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid size: " + sizeAsString + " for signal: " + name + ", " + ex.Message, ex);
            }

            if (size <= 0 || size > 64)
                throw new Exception("Invalid size: " + sizeAsString + " for signal: " + name);

            // A signal without a third field has no configured transmitter. SignalsToString then
            // writes neither transmitter nor receivers for it.
            LINNode publisher = null;
            if (valueAndSize.Length > 2)
                publisher = new LINNode(valueAndSize[2]);

            // Every field from the fourth on becomes a receiver built from the name alone.
            // AdjustLINSignalConfiguredTransmitterAndReceivers later swaps these for the entries
            // of Nodes.
            List<LINNode> subscribers = new List<LINNode>();
            for (int i = 3; i < valueAndSize.Length; i++)
            {
                subscribers.Add(new LINNode(valueAndSize[i]));
            }

            // Frame, sender and start index are still unset here.
            // AdjustLinSignalFrameAndStartIndex takes them from the frame that lists the signal.
            Signals.Add(new LINSignal(name, null, null, 0, size, initValue, publisher, subscribers));
        }

        private void FillSignals(TreeNode root)
        {
            TreeNode node = root.Nodes.Add("Signals");
            node.Tag = this.Signals;

            foreach (LINSignal signal in Signals)
            {
                TreeNode sigNode = node.Nodes.Add(signal.Name);
                sigNode.Nodes.Add("Start: " + signal.StartIndex);
                sigNode.Nodes.Add("Size: " + signal.Size);
                sigNode.Nodes.Add("Init value: " + signal.InitValue);
                // Frame and Sender are read without a null test. CheckForNotUsedSignals has
                // already removed signals that no frame names.
                sigNode.Nodes.Add("Frame: " + signal.Frame.Name);
                sigNode.Nodes.Add("Node: " + signal.Sender.Name);
                if (signal.ConfiguredTransmitter != null)
                    sigNode.Nodes.Add("Configured transmitter: " + signal.ConfiguredTransmitter.Name);
                if (signal.ConfiguredReceivers.Count > 0)
                {
                    TreeNode receivers = sigNode.Nodes.Add("Configured receivers");
                    foreach (LINNode n in signal.ConfiguredReceivers)
                        receivers.Nodes.Add(n.Name);
                }
            }
        }

        /// <summary>
        /// A repeated Signals section replaces the earlier one because the list is cleared first.
        /// </summary>
        private void FillSignals(LINLdfFileParserNode linLdfFileParserNode)
        {
            Signals.Clear();
            foreach (LINLdfFileParserNode node in linLdfFileParserNode.Nodes)
                this.FillSignal(node.Value);
        }

        /// <summary>
        /// Reads "Slaves : &lt;name&gt;, &lt;name&gt;..." and adds one node per comma-separated
        /// name, each marked as not master with zero time base and jitter. For example "Slaves :
        /// S1, S2" adds two nodes.
        /// </summary>
        private void FillSlaveNodes(string value)
        {
            string[] tmp = value.Split(':');

            if (tmp.Length != 2)
                throw new Exception("Invalid slave node: " + value);

            string slaveList = tmp[1].Trim(new char[] { ' ', '\"' });
            string[] nodes = slaveList.Split(',');

            foreach (string n in nodes)
                SlaveNodes.Add(new LINNode(
                    n, //Name
                    false, //IsMaster
                    0.0, //TimeBase
                    0.0)); //Jitter
        }

        /// <summary>
        /// Writes each frame as "Name : 0xID, sender, size" followed by its signal lines. This is
        /// the layout FillFrame reads back.
        /// </summary>
        private void FramesToString(StringBuilder sb)
        {
            sb.AppendLine();
            sb.AppendLine("Frames");
            sb.AppendLine("{");

            foreach (LINFrame frame in this.Frames)
            {
                sb.Append(LINLdf.Indent);
                sb.Append(frame.Name);
                sb.Append(" : 0x");
                sb.Append(frame.ID.ToString("X2"));
                sb.Append(", ");
                sb.Append(frame.Sender.Name);
                sb.Append(", ");
                sb.Append(frame.Size);
                sb.AppendLine();
                sb.Append(LINLdf.Indent);
                sb.AppendLine("{");

                foreach (LINSignal signal in frame.Signals)
                {
                    sb.Append(LINLdf.Indent);
                    sb.Append(LINLdf.Indent);
                    sb.Append(signal.Name);
                    sb.Append(", ");
                    sb.Append(signal.StartIndex);
                    sb.AppendLine(";");
                }
                sb.Append(LINLdf.Indent);
                sb.AppendLine("}");
            }
            sb.AppendLine("}");
        }
        /// <summary>
        /// The order of these calls matters. Frames get real sender nodes before signals copy
        /// frame.Sender. Signals get their frame before LinkSignalsToFrame clears the frame lists
        /// and rebuilds them from signal.Frame. Check runs last because it tests the links made
        /// here.
        /// </summary>
        private void Link()
        {
            this.LinkFramesToNode();
            this.AdjustLinSignalFrameAndStartIndex();
            this.AdjustLinDiagnosticSignalFrameAndStartIndex();
            this.LinkSignalsToFrame();
            this.AdjustLINSignalConfiguredTransmitterAndReceivers();
            this.LinkDiagnosticSignalsToFrame();
            this.LinkFramesToSchedules();
            this.LinkDiagnosticFramesToSchedules();
            this.LinkNodeAttributes();
            this.AdjustEnhancedChecksum();//Has to be run after LinkFramesToSchedules and LinkNodeAttributes
            this.Check();
        }

        /// <summary>
        /// Runs after LinkFramesToSchedules, so a schedule entry whose name matches both a regular
        /// and a diagnostic frame ends up pointing at the diagnostic one.
        /// </summary>
        private void LinkDiagnosticFramesToSchedules()
        {
            foreach (Schedule schedule in Schedules)
            {
                foreach (ScheduleElement element in schedule.Elements)
                {
                    foreach (LINFrame frame in this.DiagnosticFrames)
                    {
                        if (string.Equals(element.LINFrame.Name, frame.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            element.LINFrame = frame;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the name references that FillFrameSignals put into each diagnostic frame with
        /// the diagnostic signal objects whose Frame points at that frame. The start index has
        /// already been copied by AdjustLinDiagnosticSignalFrameAndStartIndex.
        /// </summary>
        private void LinkDiagnosticSignalsToFrame()
        {
            foreach (LINFrame frame in DiagnosticFrames)
                frame.Signals.Clear();

            foreach (LINSignal signal in DiagnosticSignals)
            {
                foreach (LINFrame frame in DiagnosticFrames)
                {
                    if (signal.Frame == frame)
                    {
                        frame.Signals.Add(signal);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds every node's frame list and replaces each frame's name-built sender with the
        /// node of the same name. A frame whose sender name matches no node keeps its own sender
        /// object and is removed later by CheckForMissingNodesInFrames.
        /// </summary>
        private void LinkFramesToNode()
        {
            foreach (LINNode node in this.Nodes)
                node.Frames.Clear();

            foreach (LINFrame frame in this.Frames)
            {
                foreach (LINNode node in this.Nodes)
                {
                    if (string.Equals(node.Name, frame.Sender.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        node.Frames.Add(frame);
                        frame.Sender = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the name-only frame of each schedule element with the frame of the same name
        /// from Frames. Entries with no match keep their object until
        /// CheckForMissingFramesInSchedules removes them.
        /// </summary>
        private void LinkFramesToSchedules()
        {
            foreach (Schedule schedule in Schedules)
            {
                foreach (ScheduleElement element in schedule.Elements)
                {
                    foreach (LINFrame frame in this.Frames)
                    {
                        if (string.Equals(element.LINFrame.Name, frame.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            element.LINFrame = frame;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links each attribute set and its node both ways by name, so AdjustEnhancedChecksum can
        /// reach a sender's own protocol version. An attribute set for an unknown node stays
        /// unlinked and does not produce a warning.
        /// </summary>
        private void LinkNodeAttributes()
        {
            foreach (LINNodeAttribute atr in this.LINNodeAttributes)
            {
                foreach (LINNode node in this.Nodes)
                {
                    if (string.Equals(node.Name, atr.LinNode.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        atr.LinNode = node;
                        node.LinNodeAttribute = atr;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Clears each frame's list of name references and fills it with the full signal objects
        /// whose Frame is that frame, in the order of Signals rather than the order of the frame's
        /// lines.
        /// </summary>
        private void LinkSignalsToFrame()
        {
            foreach (LINFrame frame in Frames)
                frame.Signals.Clear();

            foreach (LINSignal signal in Signals)
            {
                foreach (LINFrame frame in Frames)
                {
                    if (signal.Frame == frame)
                    {
                        frame.Signals.Add(signal);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the master line with both times converted back to ms with three decimals. For
        /// example a time base of 0.005 s is written as "5.000 ms".
        /// </summary>
        private void MasterToString(StringBuilder sb, string indent)
        {
            if (this.MasterNode != null)
            {
                sb.Append(indent);
                sb.Append("Master : ");
                sb.Append(this.MasterNode.Name);
                sb.Append(", ");
                sb.Append((this.MasterNode.TimeBase * 1000.0).ToString("0.000", CultureInfo.InvariantCulture));
                sb.Append(" ms, ");
                sb.Append((this.MasterNode.Jitter * 1000.0).ToString("0.000", CultureInfo.InvariantCulture));
                sb.AppendLine(" ms;");
            }
        }

        /// <summary>
        /// Writes one block per attribute set with LIN_protocol in quotes and each NAD as two-digit
        /// hex. The timeout values are not written.
        /// </summary>
        private void NodeAttributesToString(StringBuilder sb)
        {
            sb.AppendLine();
            sb.AppendLine("Node_attributes");
            sb.AppendLine("{");

            foreach (LINNodeAttribute attribute in this.LINNodeAttributes)
            {
                sb.Append(LINLdf.Indent);
                sb.Append(attribute.LinNode.Name);
                sb.AppendLine();
                sb.Append(LINLdf.Indent);
                sb.AppendLine("{");

                sb.Append(LINLdf.Indent);
                sb.Append(LINLdf.Indent);
                sb.Append("LIN_protocol = \"");
                sb.Append(attribute.LinProtocolVersion);
                sb.AppendLine("\";");

                // X2 formats the stored NAD; a -1 "not given" value is left out.
                if (attribute.ConfiguredNad != -1)
                {
                    sb.Append(LINLdf.Indent);
                    sb.Append(LINLdf.Indent);
                    sb.Append("configured_NAD = 0x");
                    sb.Append(attribute.ConfiguredNad.ToString("X2"));
                    sb.AppendLine(";");
                }

                if (attribute.InitialNad != -1)
                {
                    sb.Append(LINLdf.Indent);
                    sb.Append(LINLdf.Indent);
                    sb.Append("initial_NAD = 0x");
                    sb.Append(attribute.InitialNad.ToString("X2"));
                    sb.AppendLine(";");
                }

                sb.Append(LINLdf.Indent);
                sb.AppendLine("}");
            }

            sb.AppendLine("}");
        }

        private void NodesToString(StringBuilder sb)
        {
            sb.AppendLine("Nodes");
            sb.AppendLine("{");
            this.MasterToString(sb, LINLdf.Indent);
            this.SlavesToString(sb);
            sb.AppendLine("}");
        }

        /// <summary>
        /// Writes the header and global settings. The speed is divided by 1000, so 19200 is written
        /// as "19.200 kbps", and InvariantCulture keeps the decimal point that FillLinSpeed
        /// expects.
        /// </summary>
        private void RootToString(StringBuilder sb)
        {
            sb.AppendLine("LIN_description_file;");

            sb.Append("LIN_protocol_version = \"");
            sb.Append(this.LinProtocolVersion);
            sb.AppendLine("\";");

            sb.Append("LIN_language_version = \"");
            sb.Append(this.LinLanguageVersion);
            sb.AppendLine("\";");

            sb.Append("LIN_speed = ");
            sb.Append((LinSpeed / 1000.0).ToString("0.000", CultureInfo.InvariantCulture));
            sb.AppendLine(" kbps;");

            // The channel name line is written only when a name was set, because the constructor's
            // default is empty.
            if (this.ChannelName != "")
            {
                sb.AppendLine();
                sb.Append("Channel_name = \"");
                sb.Append(this.ChannelName);
                sb.AppendLine("\";");
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Writes free-format entries as "FreeFormat {ID, flags, data} delay &lt;n&gt; ms;" and
        /// other entries as "&lt;frame&gt; delay &lt;n&gt; ms;". Delays are converted from seconds
        /// back to ms.
        /// </summary>
        private void SchedulesToString(StringBuilder sb)
        {
            sb.AppendLine();
            sb.AppendLine("Schedule_tables");
            sb.AppendLine("{");

            foreach (Schedule schedule in this.Schedules)
            {
                sb.Append(LINLdf.Indent);
                sb.Append(schedule.Name);
                sb.AppendLine();
                sb.Append(LINLdf.Indent);
                sb.AppendLine("{");
                foreach (ScheduleElement element in schedule.Elements)
                {
                    if (element.FreeFormat)//FreeFormat
                    {
                        sb.Append(LINLdf.Indent);
                        sb.Append(LINLdf.Indent);
                        sb.Append("FreeFormat {");

                        sb.Append(element.LINFrame.ID.ToString("X2"));
                        sb.Append(", ");
                        // Rebuilds the flag byte from the three frame flags in the layout
                        // FillSchedule reads: 0x80 for last frame, 0x40 for forced enhanced
                        // checksum and 0x20 for forced normal checksum. For example last frame
                        // plus forced enhanced gives C0.
                        byte _byte = 0;
                        if (element.LINFrame.LastFrameForFreeFormatScheduleEntry)
                            _byte = (byte)(_byte | 0x80);
                        if (element.LINFrame.ForceEnhancedChecksum)
                            _byte = (byte)(_byte | 0x40);
                        if (element.LINFrame.ForceNormalChecksum)
                            _byte = (byte)(_byte | 0x20);

                        sb.Append(_byte.ToString("X2"));
                        sb.Append(", ");

                        // The data bytes are taken from the frame's InitValue.
                        sb.Append(NumTools.ByteArrayToHexString(element.LINFrame.InitValue, ", "));
                        sb.Append("} ");

                        sb.Append("delay ");
                        sb.Append((element.Delay * 1000.0).ToString(CultureInfo.InvariantCulture));
                        sb.AppendLine(" ms;");
                    }
                    else//No FreeFormat
                    {
                        sb.Append(LINLdf.Indent);
                        sb.Append(LINLdf.Indent);
                        sb.Append(element.LINFrame.Name);
                        sb.Append(" delay ");
                        sb.Append((element.Delay * 1000.0).ToString(CultureInfo.InvariantCulture));
                        sb.AppendLine(" ms;");
                    }
                }
                sb.Append(LINLdf.Indent);
                sb.AppendLine("}");
            }
            sb.AppendLine("}");
        }

        private void SignalsToString(StringBuilder sb)
        {
            sb.AppendLine();
            sb.AppendLine("Signals");
            sb.AppendLine("{");

            foreach (LINSignal signal in this.Signals)
            {
                sb.Append(LINLdf.Indent);
                sb.Append(signal.Name);
                sb.Append(" : ");
                sb.Append(signal.Size);
                sb.Append(", ");
                sb.Append(signal.InitValue);

                // Receivers are written only after a transmitter, because FillSignal reads the
                // third field as transmitter. A receiver list written without a transmitter would
                // be read back with its first receiver as the transmitter.
                if (signal.ConfiguredTransmitter != null)
                {
                    sb.Append(", ");
                    sb.Append(signal.ConfiguredTransmitter.Name);

                    foreach (LINNode node in signal.ConfiguredReceivers)
                    {
                        sb.Append(", ");
                        sb.Append(node.Name);
                    }
                }
                sb.AppendLine(";");
            }
            sb.AppendLine("}");
        }

        /// <summary>
        /// Writes every slave name except the last followed by ", ", then the last one with ";".
        /// For example S1 and S2 give "Slaves : S1, S2;".
        /// </summary>
        private void SlavesToString(StringBuilder sb)
        {
            // The count test is needed because the last-name step reads index 0 directly and would
            // throw on an empty list.
            if (this.SlaveNodes.Count > 0)
            {
                sb.Append(LINLdf.Indent);
                sb.Append("Slaves : ");

                int i = 0;
                for (; i < this.SlaveNodes.Count - 1; i++)
                {
                    LINNode n = this.SlaveNodes[i];
                    sb.Append(n.Name);
                    sb.Append(", ");
                }
                LINNode n2 = this.SlaveNodes[i];
                sb.Append(n2.Name);
                sb.AppendLine(";");

            }
        }

        /// <summary>
        /// Only Check's passes call this, so warnings come only from the checks run at the end of
        /// the constructor.
        /// </summary>
        private void Warning(string text)
        {
            this.warnings.Add(text);
        }
        #endregion
    }
}
