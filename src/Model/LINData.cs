/*
 * Models a LIN network as linked objects: each node has a list of frames, each frame carries its
 * payload bytes and a list of signals, and each signal reads or writes a bit range inside its
 * frame's current payload. Signal access goes through BitArray, so bit 0 is the lowest bit of the
 * first byte. Frames and signals turn themselves into string rows for list views. A frame also
 * builds a single text command that starts with Send or Request. Schedules pair frames with
 * delays, and node attributes hold diagnostic addressing and timing values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Model
{
    /// <summary>
    /// Shared base for frames and signals: a name, an optional sending node, and a row of strings
    /// for display.
    /// </summary>
    public abstract class LINData
    {
        #region Constructors
        protected LINData(string name, LINNode sender)
        {
            Name = name;
            Sender = sender;
        }
        #endregion Constructors

        #region Properties
        public string Name { get; set; }
        public LINNode Sender { get; set; }
        #endregion Properties

        #region Methods
        public abstract string[] ToListBoxItem();
        #endregion Methods
    }
    public class LINFrame : LINData
    {
        #region Constructors
        public LINFrame(string name, int id, LINNode sender, byte[] currentValue, bool isDiagnosticsFrame = false, bool enhancedChecksum = false, bool lastFrameForFreeFormatScheduleEntry = false, bool forceNormalChecksum = false, bool forceEnhancedChecksum = false) : base(name, sender)
        {
            ForceEnhancedChecksum = forceEnhancedChecksum;
            ForceNormalChecksum = forceNormalChecksum;
            // InitValue and CurrentValue start as the same array, so changing its bytes in place
            // changes both; a signal's SetCurrentValue and the Size setter assign a new array
            // instead, which leaves InitValue as it was.
            InitValue = currentValue;
            CurrentValue = currentValue;
            Signals = new List<LINSignal>();
            IsDiagnosticsFrame = isDiagnosticsFrame;
            EnhancedChecksum = enhancedChecksum;
            // The cast keeps only the low 8 bits in an unchecked context, so 0x13C becomes 0x3C.
            ID = (byte) id;
            LastFrameForFreeFormatScheduleEntry = lastFrameForFreeFormatScheduleEntry;

        }

        /// <summary>
        /// Builds an empty frame: ID 0, no sender, a zero-length payload and a classic checksum.
        /// </summary>
        public LINFrame(string name) : this(name, 0, null, new byte[0])
        {
        }
        #endregion Constructors

        #region Properties

        public byte[] InitValue { get; set; }

        public byte[] CurrentValue { get; set; }

        public bool EnhancedChecksum { get; set; }
        public bool ForceEnhancedChecksum { get; set; }
        public bool ForceNormalChecksum { get; set; }
        public byte ID { get; set; }
        public bool IsDiagnosticsFrame { get; set; }
        public bool LastFrameForFreeFormatScheduleEntry { get; set; }
        public List<LINSignal> Signals { get; }

        public bool NoAns { get; set; }
        /// <summary>
        /// Setting Size reallocates CurrentValue through ResizeCurrentValue, and reading it needs
        /// CurrentValue to be non-null.
        /// </summary>
        public int Size
        {
            get => CurrentValue.Length;
            set => ResizeCurrentValue(value);
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Columns are name, two-digit hex ID, sender name (empty when there is none), checksum
        /// kind, size, initial and current payload as hex, and NOANS when NoAns is set.
        /// </summary>
        public override string[] ToListBoxItem()
        {
            var initValue = NumTools.ByteArrayToHexString(InitValue);
            var currentValue = NumTools.ByteArrayToHexString(CurrentValue);
            var checksumString = EnhancedChecksum ? "Enhanced " : "Classic ";
            var senderName = Sender == null ? "" : Sender.Name;
            var noAns = NoAns ? "NOANS" : "";
            return new[] { Name, ID.ToString("X2"), senderName, checksumString, Size.ToString(), initValue, currentValue, noAns };
        }

        public string ToSendString(string sid="")
        {
            var id = ID.ToString("X2") + " ";

            // Request is chosen when the payload is empty or when the sender is a non-master node
            // that is not simulated; otherwise, including a null sender with data, it is Send. For
            // example, a master-sent frame with ID 0x12, an enhanced checksum and two bytes gives
            // Send Enhanced 12 followed by the hex bytes.
            var sendOrReceive = !(Sender != null && !Sender.IsMaster && !Sender.Simulate || CurrentValue.Length == 0) ? "Send " : "Request ";
            var checksumString = EnhancedChecksum ? "Enhanced " : "Classic ";
            var currentValue = NumTools.ByteArrayToHexString(CurrentValue);

            var sendString = $"{sendOrReceive}{checksumString}{id}{currentValue}";

            return sendString;
        }

        /// <summary>
        /// Array.Resize copies into a new array: growing pads with zero bytes and shrinking drops
        /// the tail, so {1,2,3} resized to 2 becomes {1,2}.
        /// </summary>
        private void ResizeCurrentValue(int value)
        {
            var temp = CurrentValue;
            Array.Resize(ref temp, value);
            CurrentValue = temp;
        }


        #endregion Methods
    }

    /// <summary>
    /// A network participant whose frame list starts empty; IsMaster and Simulate decide in
    /// ToSendString whether its frames are sent or requested.
    /// </summary>
    public class LINNode
    {
        #region Properties

        public string Name { get; set; }

        public bool IsMaster { get; set; }

        public double TimeBase { get; set; }

        public double Jitter { get; set; }

        public List<LINFrame> Frames { get; }
        public LINNodeAttribute LinNodeAttribute { get; set; }

        public bool Simulate { get; set; }
        #endregion Properties

        #region Constructors

        public LINNode(string name, bool isMaster)
        {
            Name = name;
            IsMaster = isMaster;
            Frames = new List<LINFrame>();
        }
        public LINNode(string name, bool isMaster, double timeBase, double jitter)
        {
            Name = name;
            IsMaster = isMaster;
            TimeBase = timeBase;
            Jitter = jitter;
            Frames = new List<LINFrame>();
        }
        public LINNode(string name)
        {
            Name = name;
            IsMaster = false;
            Frames = new List<LINFrame>();
        }
        #endregion Constructors

        #region Methods

        public string[] ToGridViewItem()
        {
            return new[] { Name, IsMaster ? "yes" : "no" };
        }
        #endregion Methods
    }

    public class LINNodeAttribute
    {
        #region Constructors

        /// <summary>
        /// Creates its own fresh non-master LINNode with the given name instead of linking to an
        /// existing node.
        /// </summary>
        public LINNodeAttribute(string name,int initialNad, int configuredNad, string linProtocolVersion,int stMin, int p2min, int p2max)
        {
            LinNode = new LINNode(name);
            ConfiguredNad = configuredNad;
            InitialNad = initialNad;
            LinProtocolVersion = linProtocolVersion;
            STMin = stMin;
            P2Min = p2min;
            P2Max = p2max;
        }
        #endregion Constructors

        #region Properties

        public string LinProtocolVersion { get; set; }

        public int ConfiguredNad { get; set; }

        public int InitialNad { get; set; }

        public int P2Min { get; set; }

        public int P2Max { get; set; }

        public int STMin { get; set; }

        public LINNode LinNode { get; set; }

        #endregion Properties
        #region Methods
        /// <summary>
        /// A ConfiguredNad of -1 means no configured address, so the initial one is returned; with
        /// configured -1 and initial 0x0A the result is 0x0A.
        /// </summary>
        public int GetNAD()
        {
            return ConfiguredNad != -1 ? ConfiguredNad : InitialNad;
        }
        #endregion Methods
    }

    public class LINSignal : LINData
    {
        #region Properties

        public ulong InitValue { get; set; }

        public List<LINNode> ConfiguredReceivers { get; set; }

        public LINNode ConfiguredTransmitter { get; set; }
        public LINFrame Frame { get; set; }

        public int Size { get; set; }

        public int StartIndex { get; set; }
        #endregion Properties

        #region Constructors

        public LINSignal(string name, LINNode sender, LINFrame frame, int startIndex, int size, ulong initValue, LINNode configuredTransmitter, List<LINNode> configuredReceivers) : base(name, sender)
        {
            InitValue = initValue;
            Frame = frame;
            StartIndex = startIndex;
            Size = size;
            ConfiguredTransmitter = configuredTransmitter;
            ConfiguredReceivers = configuredReceivers;
        }
        public LINSignal(string name, int startIndex) : this(name, null, null, startIndex, 0, 0, null, null)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Copies Size bits starting at StartIndex into the low bits of the result. For example,
        /// payload {0x00, 0x3C} with StartIndex 10 and Size 4 reads bits 2 to 5 of the second byte,
        /// which are all set, giving 15. Bits past the end of the payload stay zero.
        /// </summary>
        public ulong GetCurrentValue()
        {
            if (Frame == null)
            {
                return 0;
            }
            var frameCurrentValue = Frame.CurrentValue;
            var frameBitArr = new System.Collections.BitArray(frameCurrentValue);
            var subBitArr = new System.Collections.BitArray(Size);
            for (var i = StartIndex; i < StartIndex + Size && i < frameBitArr.Length; i++)
            {
                subBitArr.Set(i - StartIndex, frameBitArr.Get(i));
            }
            // Size must be at most 64, because BitArray.CopyTo rejects a bit array that does not
            // fit into these 8 bytes.
            var subByteArr = new byte[8]; //contains our result
            subBitArr.CopyTo(subByteArr, 0);
            var result = BitConverter.ToUInt64(subByteArr, 0);
            return result;
        }

        /// <summary>
        /// Writes the low Size bits of value into the frame's bits from StartIndex onward and
        /// leaves all other bits unchanged, then stores the result as a new array. StartIndex plus
        /// Size must not exceed the payload's bit count, because BitArray.Set throws past its end.
        /// </summary>
        public void SetCurrentValue(ulong value)
        {
            if (Frame == null)
            {
                return;
            }
            var frameValue = Frame.CurrentValue;
            var frameBitArr = new System.Collections.BitArray(frameValue);
            var signalBitArr = new System.Collections.BitArray(BitConverter.GetBytes(value));
            for (var i = 0; i < Size; i++)
            {
                // Positions beyond the 64 bits of a ulong are written as zero.
                var bit = i < signalBitArr.Count && signalBitArr.Get(i);
                frameBitArr.Set(i + StartIndex, bit);
            }
            var resultByteArr = new byte[frameValue.Length];
            frameBitArr.CopyTo(resultByteArr, 0);
            Frame.CurrentValue = resultByteArr;
        }

        public override string[] ToListBoxItem()
        {
            var initValue = InitValue;
            // Reads through the frame, so a signal without a frame shows 0 as its current value.
            var currentValue = GetCurrentValue();
            var senderName = Sender != null ? Sender.Name : "";
            // The frame name is empty when Frame is null, as GetCurrentValue allows a null frame.
            var frameName = Frame != null ? Frame.Name : "";
            return new[] { Name, frameName, senderName, StartIndex.ToString(), Size.ToString(), initValue.ToString(), currentValue.ToString() };
        }

        #endregion Methods
    }

    /// <summary>
    /// A named list of schedule entries; the one-argument constructor starts it empty, while the
    /// other keeps the caller's list as is.
    /// </summary>
    public class Schedule
    {
        public Schedule(string name, List<ScheduleElement> elements)
        {
            Name = name;
            Elements = elements;
        }

        public Schedule(string name)
        {
            Name = name;
            Elements = new List<ScheduleElement>();
        }

        public string Name { get; set; }
        public List<ScheduleElement> Elements { get; }
    }

    public class ScheduleElement
    {
        public ScheduleElement(LINFrame linFrame, double delay, bool freeFormat=false)
        {
            LINFrame = linFrame;
            Delay = delay;
            FreeFormat = freeFormat;
        }

        public LINFrame LINFrame { get; set; }

        public double Delay { get; set; }

        /// <summary>
        /// Null when no frame is set.
        /// </summary>
        public string Name => LINFrame?.Name;

        public bool FreeFormat { get; set; } = false;
    }

    /// <summary>
    /// Passes one node to event handlers.
    /// </summary>
    public class SimulationModeEventArgs : EventArgs
    {
        public LINNode Node { get; set; }
        public SimulationModeEventArgs(LINNode node)
            : base()
        {
            Node = node;
        }
    }
}
