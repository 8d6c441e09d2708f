/*
 * Holds the saved settings for one communication line and for a fixed group of sixty such lines,
 * laid out for XML serialization. LineOptions gathers serial port, network, bus timing, filter,
 * terminal and display-layout values. Most defaulted properties pair a DefaultValue attribute with
 * a constructor assignment of the same value. The serializer can then leave a default value out of
 * the XML and still restore it, because it runs the parameterless constructor first and only
 * overwrites elements that are present. LinesOptions owns an array of LineOptions, fills all sixty
 * slots on construction, and exposes each slot through a numbered accessor that the serializer
 * skips.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Xml.Serialization;
namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Every saved value is a public read-write property. The private constants below let one value
    /// feed both the DefaultValue attribute, which needs a compile-time constant, and the
    /// constructor assignment.
    /// </summary>
    [Serializable]
    public class LineOptions : CardParameter
    {
        /// <summary>
        /// Constants written as default(bool) evaluate to false. A default that differs from the
        /// type's zero value has to be spelled out, as StandardDefault and ExtendedDefault do with
        /// true.
        /// </summary>
        private const bool MessageFilterActiveDefault = default(bool);

        private const string MessageFilterTypeDefault = "";

        private const int StartIdMessageFilterDefault = 0;

        private const int EndIdMessageFilterDefault = 0;

        private const string ExtendedAcceptanceFilterDefault = "";

        private const string StandardAcceptanceFilterDefault = "";

        private const bool SupportTypeInfoDefault = default(bool);

        private const bool StandardDefault = true;

        private const bool ErrFrameDefault = default(bool);

        private const bool ExtendedDefault = true;

        private const bool LowSpeedDefault = default(bool);

        private const int LogPanelHeightDefault = 200;

        private const int NameColumnWidthDefault = 80;

        private const int AddressColumnWidthDefault = 60;

        private const int LengthColumnWidthDefault = 60;

        private const int ContentColumnWidthDefault = 200;

        private const int CommentColumnWidthDefault = 200;

        private const int TypeColumnWidthDefault = 100;

        private const int IdColumnWidthDefault = 60;

        private const int FormatColumnWidthDefault = 60;

        private const string CommentDefault = "";

        private const int PortNumberDefault = 1;

        private const string PortDefault = "";

        /// <summary>
        /// The baud rate is kept as text while BaudrateIndexDefault is a separate number. Nothing
        /// in this class ties the index to the text, so changing one default leaves the other as it
        /// was.
        /// </summary>
        private const string BaudrateDefault = "9600";

        private const int BaudrateIndexDefault = 0;

        private const int StopBitsDefault = 1;

        private const int DataBitsDefault = 8;

        /// <summary>
        /// Write and read timeouts share 300, and the buffer sizes below share 4096. They are
        /// separate constants, so either direction can change alone.
        /// </summary>
        private const int WriteTimeoutDefault = 300;

        private const int ReadTimeoutDefault = 300;

        private const string EndOfStringDefault = "";

        private const string SendEndOfStringDefault = "";

        private const int WriteBufferSizeDefault = 4096;

        private const int ReadBufferSizeDefault = 4096;

        private const bool RtsEnabledDefault = true;

        private const bool DtrEnabledDefault = true;

        private const int PartiyDefault = 2;

        private const string AttributesDefault = "";

        /// <summary>
        /// The local and remote port defaults differ, 5001 and 5002, so a fresh line does not start
        /// with the same number at both ends.
        /// </summary>
        private const int LocalPortDefault = 5001;

        private const int RemotePortDefault = 5002;

        private const string RemoteHostDefault = "";

        private const string ApplicationDefault = "";

        private const int ChannelDefault = 0;

        /// <summary>
        /// Channel2 starts at 1 while Channel starts at 0, so a fresh line holds two different
        /// channel numbers.
        /// </summary>
        private const int Channel2Default = 1;

        private const int DeviceModeIndexDefault = 1;

        /// <summary>
        /// Node and group addresses are stored as text with a 0x prefix. This class keeps them as
        /// strings without parsing or range-checking them.
        /// </summary>
        private const string NodeAddressDefault = "0xFFFF";

        private const string GroupAddressDefault = "0x300";

        private const int FrequencyIndexDefault = 1;

        private const int SpdifModeIndexDefault = 1;

        private const int BitRateDefault = 10000;

        /// <summary>
        /// These byte-sized defaults and BitRateDefault are independent constants. Nothing here
        /// checks them against each other.
        /// </summary>
        private const int SamDefault = 3;

        private const int TSeg1Default = 16;

        private const int TSeg2Default = 8;

        private const int SJWDefault = 4;

        private const int TreeViewWidthDefault = 120;

        private const bool ShowTreeViewDefault = true;

        private const bool ShowTreeViewCommentsDefault = true;

        private const bool ServerDefault = default(bool);

        private const bool ActiveDefault = default(bool);

        private const bool AutoOpenDefault = default(bool);

        private const bool AutoReadDefault = default(bool);

        private const int HandshakeDefault = 0;

        private const int SerIOAddressDefault = 0;

        private const int ScreeningBoxAddressDefault = 0;

        private const int ScreeningBoxCountDefault = 0;

        private const bool IsSerIOModulDefault = default(bool);

        private const bool IgnoreSerIOAddressDefault = default(bool);

        private const bool VariableSerIOAddressDefault = default(bool);

        private const bool LogToFileDefault = default(bool);

        private const int MaxLogFileSizeDefault = 100;

        private const int BoardIdDefault = 0;

        private const int PrimaryAddressDefault = 0;

        private const int SecondaryAddressDefault = 0;

        private const int InterfaceTypeDefault = 0;

        private const int SerIOCountDefault = 1;

        private const bool AddTimeStampDefault = default(bool);

        /// <summary>
        /// Starts as an empty list rather than null, so a fresh line can be enumerated at once. It
        /// carries no DefaultValue attribute.
        /// </summary>
        public System.Collections.Generic.List<int> TraceViewColumnHeaderWidth { get; set; }

        /// <summary>
        /// Starts as an empty array, not null, so callers can loop over it on a fresh instance
        /// without a null check.
        /// </summary>
        public SerailLineMessage[] Messages { get; set; }

        /// <summary>
        /// Each layout attribute names the same constant the constructor assigns. If only one side
        /// changes, an element left out of the XML reloads as the constructor's value, not the
        /// attribute's.
        /// </summary>
        [DefaultValue(LogPanelHeightDefault)]
        public int LogPanelHeight { get; set; }

        [DefaultValue(NameColumnWidthDefault)]
        public int NameColumnWidth { get; set; }

        [DefaultValue(ContentColumnWidthDefault)]
        public int ContentColumnWidth { get; set; }

        [DefaultValue(CommentColumnWidthDefault)]
        public int CommentColumnWidth { get; set; }

        [DefaultValue(AddressColumnWidthDefault)]
        public int AddressColumnWidth { get; set; }

        [DefaultValue(LengthColumnWidthDefault)]
        public int LengthColumnWidth { get; set; }

        /// <summary>
        /// Ports, data bits, timeouts and buffer sizes are typed decimal while their defaults are
        /// int constants. The constructor's assignments convert implicitly, for example
        /// LocalPortDefault 5001 becomes 5001m.
        /// </summary>
        [DefaultValue(LocalPortDefault)]
        public decimal LocalPort { get; set; }

        [DefaultValue(RemotePortDefault)]
        public decimal RemotePort { get; set; }

        /// <summary>
        /// The literal "" here equals RemoteHostDefault, which the constructor assigns, so the
        /// attribute and the starting value agree.
        /// </summary>
        [DefaultValue("")]
        public string RemoteHost { get; set; }

        [DefaultValue(false)]
        public bool Server { get; set; }

        [DefaultValue(PortNumberDefault)]
        public decimal PortNumber { get; set; }

        [DefaultValue(PortDefault)]
        public string Port { get; set; }

        [DefaultValue(AttributesDefault)]
        public string Attributes { get; set; }

        [DefaultValue(CommentDefault)]
        public string Comment { get; set; }

        [DefaultValue(ActiveDefault)]
        public bool Active { get; set; }

        [DefaultValue(AutoOpenDefault)]
        public bool AutoOpen { get; set; }

        [DefaultValue(AutoReadDefault)]
        public bool AutoRead { get; set; }

        [DefaultValue(BaudrateDefault)]
        public string Baudrate { get; set; }

        [DefaultValue(BaudrateIndexDefault)]
        public int BaudrateIndex { get; set; }

        [DefaultValue(DataBitsDefault)]
        public decimal DataBits { get; set; }

        [DefaultValue(PartiyDefault)]
        public int Partiy { get; set; }

        [DefaultValue(StopBitsDefault)]
        public int StopBits { get; set; }

        [DefaultValue(WriteTimeoutDefault)]
        public decimal WriteTimeout { get; set; }

        [DefaultValue(ReadTimeoutDefault)]
        public decimal ReadTimeout { get; set; }

        [DefaultValue(EndOfStringDefault)]
        public string EndOfString { get; set; }

        [DefaultValue(SendEndOfStringDefault)]
        public string SendEndOfString { get; set; }

        /// <summary>
        /// UseSendEndOfString gets no constructor assignment, so it starts at the bool default
        /// false, which matches its attribute.
        /// </summary>
        [DefaultValue(false)]
        public bool UseSendEndOfString { get; set; }

        [DefaultValue(HandshakeDefault)]
        public int Handshake { get; set; }

        [DefaultValue(WriteBufferSizeDefault)]
        public decimal WriteBufferSize { get; set; }

        [DefaultValue(ReadBufferSizeDefault)]
        public decimal ReadBufferSize { get; set; }

        [DefaultValue(RtsEnabledDefault)]
        public bool RtsEnabled { get; set; }

        [DefaultValue(DtrEnabledDefault)]
        public bool DtrEnabled { get; set; }

        [DefaultValue(ApplicationDefault)]
        public string Application { get; set; }

        /// <summary>
        /// Channel and Channel2 are unsigned, so the int defaults 0 and 1 convert to them without
        /// loss.
        /// </summary>
        [DefaultValue(ChannelDefault)]
        public uint Channel { get; set; }

        [DefaultValue(Channel2Default)]
        public uint Channel2 { get; set; }

        [DefaultValue(DeviceModeIndexDefault)]
        public int DeviceModeIndex { get; set; }

        [DefaultValue(NodeAddressDefault)]
        public string NodeAddress { get; set; }

        [DefaultValue(GroupAddressDefault)]
        public string GroupAddress { get; set; }

        [DefaultValue(FrequencyIndexDefault)]
        public int FrequencyIndex { get; set; }

        [DefaultValue(SpdifModeIndexDefault)]
        public int SpdifModeIndex { get; set; }

        [DefaultValue(BitRateDefault)]
        public uint BitRate { get; set; }

        /// <summary>
        /// Sam, TSeg1, TSeg2 and SJW are bytes, so each holds 0 to 255. The int constants 3, 16, 8
        /// and 4 convert because they fit in that range.
        /// </summary>
        [DefaultValue(SamDefault)]
        public byte Sam { get; set; }

        [DefaultValue(TSeg1Default)]
        public byte TSeg1 { get; set; }

        [DefaultValue(TSeg2Default)]
        public byte TSeg2 { get; set; }

        [DefaultValue(SJWDefault)]
        public byte SJW { get; set; }

        [DefaultValue(TypeColumnWidthDefault)]
        public int TypeColumnWidth { get; set; }

        /// <summary>
        /// Type2ColumnWidth reuses TypeColumnWidthDefault, and Id2ColumnWidth and Id3ColumnWidth
        /// reuse IdColumnWidthDefault. Changing one of those constants therefore moves several
        /// columns at once.
        /// </summary>
        [DefaultValue(TypeColumnWidthDefault)]
        public int Type2ColumnWidth { get; set; }

        [DefaultValue(IdColumnWidthDefault)]
        public int IdColumnWidth { get; set; }

        [DefaultValue(IdColumnWidthDefault)]
        public int Id2ColumnWidth { get; set; }

        [DefaultValue(IdColumnWidthDefault)]
        public int Id3ColumnWidth { get; set; }

        [DefaultValue(FormatColumnWidthDefault)]
        public int FormatColumnWidth { get; set; }

        [DefaultValue(false)]
        public bool IsSerIOModul { get; set; }

        [DefaultValue(false)]
        public bool IgnoreSerIOAddress { get; set; }

        [DefaultValue(false)]
        public bool VariableSerIOAddress { get; set; }

        /// <summary>
        /// These three attributes use a literal 0 equal to their named constants. The constructor
        /// assigns the named constants, so both sides still match.
        /// </summary>
        [DefaultValue(0)]
        public int SerIOAddress { get; set; }

        [DefaultValue(0)]
        public int ScreeningBoxAddress { get; set; }

        [DefaultValue(0)]
        public int ScreeningBoxCount { get; set; }

        [DefaultValue(TreeViewWidthDefault)]
        public int TreeViewWidth { get; set; }

        [DefaultValue(ShowTreeViewDefault)]
        public bool ShowTreeView { get; set; }

        [DefaultValue(ShowTreeViewCommentsDefault)]
        public bool ShowTreeViewComments { get; set; }

        [DefaultValue(LogToFileDefault)]
        public bool LogToFile { get; set; }

        [DefaultValue(MaxLogFileSizeDefault)]
        public int MaxLogFileSize { get; set; }

        [DefaultValue(BoardIdDefault)]
        public int BoardId { get; set; }

        [DefaultValue(PrimaryAddressDefault)]
        public int PrimaryAddress { get; set; }

        [DefaultValue(SecondaryAddressDefault)]
        public int SecondaryAddress { get; set; }

        [DefaultValue(InterfaceTypeDefault)]
        public int InterfaceType { get; set; }

        /// <summary>
        /// DefaultPort is initialised from PortDefault, the same constant as Port, so both start
        /// empty.
        /// </summary>
        [DefaultValue("")]
        public string DefaultPort { get; set; }

        [DefaultValue(SerIOCountDefault)]
        public int SerIOCount { get; set; }

        /// <summary>
        /// The constructor sets SerIOLinesOptions and ScreeningBoxLinesOptions to null, and they
        /// carry no DefaultValue. Code reading them has to handle null on a fresh instance, or on a
        /// reloaded one whose XML lacks them.
        /// </summary>
        public SerIOLinesOptions SerIOLinesOptions { get; set; }

        public ScreeningBoxLinesOptions ScreeningBoxLinesOptions { get; set; }

        [DefaultValue(LowSpeedDefault)]
        public bool LowSpeed { get; set; }

        [DefaultValue(ExtendedDefault)]
        public bool Extended { get; set; }

        [DefaultValue(ErrFrameDefault)]
        public bool ErrFrame { get; set; }

        [DefaultValue(StandardDefault)]
        public bool Standard { get; set; }

        [DefaultValue(SupportTypeInfoDefault)]
        public bool SupportTypeInfo { get; set; }

        [DefaultValue(StandardAcceptanceFilterDefault)]
        public string StandardAcceptanceFilter { get; set; }

        [DefaultValue(ExtendedAcceptanceFilterDefault)]
        public string ExtendedAcceptanceFilter { get; set; }

        /// <summary>
        /// The filter range starts at 0 to 0, with MessageFilterActive false. A fresh line
        /// therefore stores a range that is switched off.
        /// </summary>
        [DefaultValue(StartIdMessageFilterDefault)]
        public decimal StartIdMessageFilter { get; set; }

        [DefaultValue(EndIdMessageFilterDefault)]
        public decimal EndIdMessageFilter { get; set; }

        [DefaultValue(MessageFilterActiveDefault)]
        public bool MessageFilterActive { get; set; }

        [DefaultValue(MessageFilterTypeDefault)]
        public string MessageFilterType { get; set; }

        [DefaultValue(AddTimeStampDefault)]
        public bool AddTimeStamp { get; set; }

        /// <summary>
        /// The constructor never assigns Username, Password, KeyFile, AuthentificationMode or
        /// TerminalName. They start as null rather than the empty string their attributes name, so
        /// code reading them may see null.
        /// </summary>
        [DefaultValue("")]
        public string Username { get; set; }

        [DefaultValue("")]
        public string Password { get; set; }

        [DefaultValue("")]
        public string KeyFile { get; set; }

        [DefaultValue("")]
        public string AuthentificationMode { get; set; }

        [DefaultValue(false)]
        public bool ShowTerminal { get; set; }

        [DefaultValue(false)]
        public bool WriteSentCommandsToTerminal { get; set; }

        [DefaultValue(false)]
        public bool NewLineAfterReceivedCommand { get; set; }

        /// <summary>
        /// PseudoTerminal, TerminalPollInterval, LINVersion, Master, STMin, P2, P2Min and
        /// InterfaceVersion use literal defaults here and the same literals in the constructor.
        /// Both places have to be edited together to stay in step.
        /// </summary>
        [DefaultValue("vt100")]
        public string PseudoTerminal { get; set; }

        [DefaultValue("")]
        public string TerminalName { get; set; }

        [DefaultValue(500)]
        public int TerminalPollInterval { get; set; }

        [DefaultValue(false)]
        public bool Echo { get; set; }

        [DefaultValue("2.1")]
        public string LINVersion { get; set; }

        [DefaultValue(true)]
        public bool Master { get; set; }

        [DefaultValue(100)]
        public int STMin { get; set; }

        [DefaultValue(1000)]
        public int P2 { get; set; }

        [DefaultValue(50)]
        public int P2Min { get; set; }

        [DefaultValue("V3")]
        public string InterfaceVersion { get; set; }

        [DefaultValue(false)]
        public bool AutoRepeatWrite { get; set; }

        /// <summary>
        /// Runs before the XML serializer applies the elements that are present. Every value set
        /// here is what a property keeps when its element is missing, and most assignments use the
        /// same constant as the property's DefaultValue.
        /// </summary>
        public LineOptions()
        {
            // The collections are created empty instead of left null, so a fresh line can be read
            // without null checks.
            Messages = new SerailLineMessage[0];
            LogPanelHeight = LogPanelHeightDefault;
            NameColumnWidth = NameColumnWidthDefault;
            AddressColumnWidth = AddressColumnWidthDefault;
            LengthColumnWidth = LengthColumnWidthDefault;
            ContentColumnWidth = ContentColumnWidthDefault;
            CommentColumnWidth = CommentColumnWidthDefault;
            TypeColumnWidth = TypeColumnWidthDefault;
            Type2ColumnWidth = TypeColumnWidthDefault;
            IdColumnWidth = IdColumnWidthDefault;
            Id2ColumnWidth = IdColumnWidthDefault;
            Id3ColumnWidth = IdColumnWidthDefault;
            FormatColumnWidth = FormatColumnWidthDefault;
            Comment = CommentDefault;
            PortNumber = PortNumberDefault;
            Port = PortDefault;
            DefaultPort = PortDefault;
            Baudrate = BaudrateDefault;
            BaudrateIndex = BaudrateIndexDefault;
            StopBits = StopBitsDefault;
            DataBits = DataBitsDefault;
            WriteTimeout = WriteTimeoutDefault;
            ReadTimeout = ReadTimeoutDefault;
            EndOfString = EndOfStringDefault;
            SendEndOfString = SendEndOfStringDefault;
            WriteBufferSize = WriteBufferSizeDefault;
            ReadBufferSize = ReadBufferSizeDefault;
            RtsEnabled = RtsEnabledDefault;
            DtrEnabled = DtrEnabledDefault;
            Partiy = PartiyDefault;
            Attributes = AttributesDefault;
            LocalPort = LocalPortDefault;
            RemotePort = RemotePortDefault;
            RemoteHost = RemoteHostDefault;
            Application = ApplicationDefault;
            Channel = ChannelDefault;
            Channel2 = Channel2Default;
            DeviceModeIndex = DeviceModeIndexDefault;
            NodeAddress = NodeAddressDefault;
            GroupAddress = GroupAddressDefault;
            FrequencyIndex = FrequencyIndexDefault;
            SpdifModeIndex = SpdifModeIndexDefault;
            BitRate = BitRateDefault;
            Sam = SamDefault;
            TSeg1 = TSeg1Default;
            TSeg2 = TSeg2Default;
            SJW = SJWDefault;
            TreeViewWidth = TreeViewWidthDefault;
            ShowTreeView = ShowTreeViewDefault;
            Server = ServerDefault;
            Active = ActiveDefault;
            AutoOpen = AutoOpenDefault;
            AutoRead = AutoReadDefault;
            Handshake = HandshakeDefault;
            SerIOAddress = SerIOAddressDefault;
            ScreeningBoxAddress = ScreeningBoxAddressDefault;
            ScreeningBoxCount = ScreeningBoxCountDefault;
            IsSerIOModul = IsSerIOModulDefault;
            IgnoreSerIOAddress = IgnoreSerIOAddressDefault;
            VariableSerIOAddress = VariableSerIOAddressDefault;
            ShowTreeViewComments = ShowTreeViewCommentsDefault;
            // Created empty on every construction; the serializer then adds any widths present in
            // the XML.
            TraceViewColumnHeaderWidth = new List<int>();
            LogToFile = LogToFileDefault;
            MaxLogFileSize = MaxLogFileSizeDefault;
            BoardId = BoardIdDefault;
            PrimaryAddress = PrimaryAddressDefault;
            SecondaryAddress = SecondaryAddressDefault;
            InterfaceType = InterfaceTypeDefault;
            SerIOCount = SerIOCountDefault;
            LowSpeed = LowSpeedDefault;
            Extended = ExtendedDefault;
            ErrFrame = ErrFrameDefault;
            Standard = StandardDefault;
            SupportTypeInfo = SupportTypeInfoDefault;
            StandardAcceptanceFilter = StandardAcceptanceFilterDefault;
            ExtendedAcceptanceFilter = ExtendedAcceptanceFilterDefault;
            StartIdMessageFilter = StartIdMessageFilterDefault;
            EndIdMessageFilter = EndIdMessageFilterDefault;
            MessageFilterActive = MessageFilterActiveDefault;
            MessageFilterType = MessageFilterTypeDefault;
            // Nested options start as null explicitly; no default child objects are created.
            SerIOLinesOptions = null;
            ScreeningBoxLinesOptions = null;
            AddTimeStamp = AddTimeStampDefault;
            // These literals repeat the values in the properties' DefaultValue attributes.
            PseudoTerminal = "vt100";
            TerminalPollInterval = 500;
            LINVersion = "2.1";
			Master = true;
            STMin = 100;
            P2 = 1000;
            P2Min = 50;
            InterfaceVersion = "V3";
        }

        /// <summary>
        /// Combines the line's own Active flag with the program-wide
        /// Program.HardwareGenerallyDisabled switch, for example Active true with hardware disabled
        /// gives false. The switch is read on each call, so a later change to it takes effect
        /// without resetting Active.
        /// </summary>
        public bool IsActive()
        {
            return Active && (!Program.HardwareGenerallyDisabled);
        }
    }

    /// <summary>
    /// Groups sixty LineOptions with values shared by the whole group: a title, an enabled flag, a
    /// count, a byte-order flag and message table entries.
    /// </summary>
    [Serializable]
    public class LinesOptions
    {
        /// <summary>
        /// This array is the only serialized form of the lines. The numbered accessors read and
        /// write this same array, so replacing it, as the XML serializer does on load, changes what
        /// they return.
        /// </summary>
        public LineOptions[] LineOptions { get; set; }

        /// <summary>
        /// Count starts at 1 and is not tied to the array length in this class, which stays at 60
        /// after construction.
        /// </summary>
        [DefaultValue(1)]
        public int Count { get; set; }

        [DefaultValue("")]
        public string Title { get; set; }

        [DefaultValue(false)]
        public bool Enabled { get; set; }

        [DefaultValue(false)]
        public bool MostSignificantByteFirst { get; set; }

        /// <summary>
        /// Created empty by the constructor, so entries can be added without a null check.
        /// </summary>
        public List<MessageTableConfigEntry> MessageTableConfigEntries { get; set; }

        /// <summary>
        /// Each numbered accessor maps straight to the array slot of the same index. XmlIgnore
        /// keeps them out of the XML, so each line is written once, through LineOptions. Accessing
        /// slot N throws IndexOutOfRangeException when the array holds N or fewer entries, for
        /// example LineOptions5 on an array of 3 loaded lines.
        /// </summary>
        [XmlIgnore]
        public LineOptions LineOptions0
        {
            get { return LineOptions[0]; }
            set { LineOptions[0] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions1
        {
            get { return LineOptions[1]; }
            set { LineOptions[1] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions2
        {
            get { return LineOptions[2]; }
            set { LineOptions[2] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions3
        {
            get { return LineOptions[3]; }
            set { LineOptions[3] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions4
        {
            get { return LineOptions[4]; }
            set { LineOptions[4] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions5
        {
            get { return LineOptions[5]; }
            set { LineOptions[5] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions6
        {
            get { return LineOptions[6]; }
            set { LineOptions[6] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions7
        {
            get { return LineOptions[7]; }
            set { LineOptions[7] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions8
        {
            get { return LineOptions[8]; }
            set { LineOptions[8] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions9
        {
            get { return LineOptions[9]; }
            set { LineOptions[9] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions10
        {
            get { return LineOptions[10]; }
            set { LineOptions[10] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions11
        {
            get { return LineOptions[11]; }
            set { LineOptions[11] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions12
        {
            get { return LineOptions[12]; }
            set { LineOptions[12] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions13
        {
            get { return LineOptions[13]; }
            set { LineOptions[13] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions14
        {
            get { return LineOptions[14]; }
            set { LineOptions[14] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions15
        {
            get { return LineOptions[15]; }
            set { LineOptions[15] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions16
        {
            get { return LineOptions[16]; }
            set { LineOptions[16] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions17
        {
            get { return LineOptions[17]; }
            set { LineOptions[17] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions18
        {
            get { return LineOptions[18]; }
            set { LineOptions[18] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions19
        {
            get { return LineOptions[19]; }
            set { LineOptions[19] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions20
        {
            get { return LineOptions[20]; }
            set { LineOptions[20] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions21
        {
            get { return LineOptions[21]; }
            set { LineOptions[21] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions22
        {
            get { return LineOptions[22]; }
            set { LineOptions[22] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions23
        {
            get { return LineOptions[23]; }
            set { LineOptions[23] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions24
        {
            get { return LineOptions[24]; }
            set { LineOptions[24] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions25
        {
            get { return LineOptions[25]; }
            set { LineOptions[25] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions26
        {
            get { return LineOptions[26]; }
            set { LineOptions[26] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions27
        {
            get { return LineOptions[27]; }
            set { LineOptions[27] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions28
        {
            get { return LineOptions[28]; }
            set { LineOptions[28] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions29
        {
            get { return LineOptions[29]; }
            set { LineOptions[29] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions30
        {
            get { return LineOptions[30]; }
            set { LineOptions[30] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions31
        {
            get { return LineOptions[31]; }
            set { LineOptions[31] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions32
        {
            get { return LineOptions[32]; }
            set { LineOptions[32] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions33
        {
            get { return LineOptions[33]; }
            set { LineOptions[33] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions34
        {
            get { return LineOptions[34]; }
            set { LineOptions[34] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions35
        {
            get { return LineOptions[35]; }
            set { LineOptions[35] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions36
        {
            get { return LineOptions[36]; }
            set { LineOptions[36] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions37
        {
            get { return LineOptions[37]; }
            set { LineOptions[37] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions38
        {
            get { return LineOptions[38]; }
            set { LineOptions[38] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions39
        {
            get { return LineOptions[39]; }
            set { LineOptions[39] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions40
        {
            get { return LineOptions[40]; }
            set { LineOptions[40] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions41
        {
            get { return LineOptions[41]; }
            set { LineOptions[41] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions42
        {
            get { return LineOptions[42]; }
            set { LineOptions[42] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions43
        {
            get { return LineOptions[43]; }
            set { LineOptions[43] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions44
        {
            get { return LineOptions[44]; }
            set { LineOptions[44] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions45
        {
            get { return LineOptions[45]; }
            set { LineOptions[45] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions46
        {
            get { return LineOptions[46]; }
            set { LineOptions[46] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions47
        {
            get { return LineOptions[47]; }
            set { LineOptions[47] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions48
        {
            get { return LineOptions[48]; }
            set { LineOptions[48] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions49
        {
            get { return LineOptions[49]; }
            set { LineOptions[49] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions50
        {
            get { return LineOptions[50]; }
            set { LineOptions[50] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions51
        {
            get { return LineOptions[51]; }
            set { LineOptions[51] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions52
        {
            get { return LineOptions[52]; }
            set { LineOptions[52] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions53
        {
            get { return LineOptions[53]; }
            set { LineOptions[53] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions54
        {
            get { return LineOptions[54]; }
            set { LineOptions[54] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions55
        {
            get { return LineOptions[55]; }
            set { LineOptions[55] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions56
        {
            get { return LineOptions[56]; }
            set { LineOptions[56] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions57
        {
            get { return LineOptions[57]; }
            set { LineOptions[57] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions58
        {
            get { return LineOptions[58]; }
            set { LineOptions[58] = value; }
        }

        [XmlIgnore]
        public LineOptions LineOptions59
        {
            get { return LineOptions[59]; }
            set { LineOptions[59] = value; }
        }

        /// <summary>
        /// Builds a group that is disabled, untitled and has a count of one, yet already holds
        /// sixty default lines.
        /// </summary>
        public LinesOptions()
        {
            Enabled = false;
            Title = string.Empty;
            Count = 1;
            MessageTableConfigEntries = new List<MessageTableConfigEntry>();
            // The array size 60, the loop bound 60 and the highest accessor LineOptions59 must
            // agree. Enlarging one without the others leaves slots null or accessors out of range.
            LineOptions = new LineOptions[60];
            for (int i = 0; i < 60; i++)
            {
                // Each slot gets its own instance, so editing one line never changes another.
                LineOptions[i] = new LineOptions();
            }
        }
    }
}
