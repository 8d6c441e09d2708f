/*
 * Shows LIN frames in an eight-column grid and keeps a parallel list of the frame objects, in
 * which every lookup matches by frame name. Grid edits, the menu commands and the
 * virtual-interface overrides all find a frame by name. They then act through a small set of
 * helpers that add or modify, update values, send or delete frames. New frames and deletions go to
 * the LDF data controller for this card's line, and sends go out through the LIN line form. Cell
 * positions set up in initilizeHeader are used by index throughout, so the row arrays from
 * ToListBoxItem must follow the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Controlling;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Model;
using LORREVEX.Options;

namespace LORREVEX.Forms
{
  public class FormFrames : Card
  {
    #region "Virtual Interface"

    /// <summary>
    /// SetStream, GetValue, GetStream and SetValue parse the incoming name against this enum and
    /// act on only some members each. They return 1 for a handled name (also when only queried) and
    /// 0 otherwise.
    /// </summary>
    public enum VirtualInterfaceNames
    {
      SetFrame,
      GetFrame,
      SendFrame,
      GetFrameNames,
      Define,
      ResetFrame,
      ResetAllFrames,
      DeleteFrame,
      FrameStatus
    }

    #endregion

    readonly LinMainForm mainForm;
    readonly FormLINLine formLinLine;
    readonly FormDiagnosticsLine formDiagnosticsLine;
    /// <summary>
    /// Selects which entry of mainForm.ldfDataController this card works on.
    /// </summary>
    readonly int index;

    public FormFrames(LinMainForm mainForm, Logger logger, Trace trace, FramesOptions framesOptions, FormLINLine formLinLine, FormDiagnosticsLine formDiagnosticsLine, int index) : base(logger, trace, framesOptions.CardName, framesOptions)
    {
      this.mainForm = mainForm;
      this.formLinLine = formLinLine;
      this.formDiagnosticsLine = formDiagnosticsLine;
      this.index = index;

      InitializeComponent();

      Text = framesOptions.CardName;
      TabText = framesOptions.CardName;
      initilizeHeader();
    }

    /// <summary>
    /// Builds only the designer controls: no columns are added and mainForm stays null, so
    /// LDFDataController cannot be reached from an instance made this way.
    /// </summary>
    public FormFrames()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Looked up on each access rather than stored, so it follows whatever controller mainForm
    /// holds at this index.
    /// </summary>
    public LDFDataController LDFDataController
    {
      get { return mainForm.ldfDataController[index]; }
    }

    #region methods

    /// <summary>
    /// AddLINData refuses a second frame with an existing name, so names are unique in
    /// currentValues and name lookups find at most one frame.
    /// </summary>
    List<LINFrame> currentValues = new List<LINFrame>();
    List<LINNode> currentNodes = new List<LINNode>();
    public event EventHandler FrameChangedByUser;

    /// <summary>
    /// The list is replaced before frames are re-added, so a duplicate name in pCurrentValues
    /// throws partway, with earlier frames already added. With reDraw false the grid keeps its old
    /// rows and only the list is rebuilt.
    /// </summary>
    public void SetFrames(List<LINFrame> pCurrentValues, Boolean reDraw = true)
    {
      currentValues = new List<LINFrame>();
      if (reDraw)
      {
        framesDataGridView.Rows.Clear();
      }

      foreach (var frame in pCurrentValues)
      {
        AddLINData(frame, reDraw);
      }
    }

    public void SetNodes(List<LINNode> nodes)
    {
      currentNodes = nodes;
    }

    public void AddLINData(LINFrame currentValue, Boolean reDraw = true)
    {
      if (currentValues.Any(linData => linData.Name == currentValue.Name))
        throw new Exception("Value is already in list");
      currentValues.Add(currentValue);

      // Instances of a LINFrame subclass stay in the list but get no grid row, because the exact
      // type test excludes them.
      if (currentValue.GetType() != typeof(LINFrame)) return;

      if (!reDraw) return;
      // The row gets its values before it is added: under Mono, Rows.Add(values) raises the
      // selection events, which read the name and sender cells, before it sets them.
      var newRow = new DataGridViewRow();
      newRow.CreateCells(framesDataGridView, currentValue.ToListBoxItem());
      framesDataGridView.Rows.Add(newRow);
      framesDataGridView.Rows[framesDataGridView.Rows.Count - 1].ReadOnly = false;
    }

    /// <summary>
    /// Copies the value onto the stored frame with the same name and rewrites the Current (6) and
    /// Status (7) cells from ToListBoxItem. It stops after the first match. It throws if no frame
    /// has that name, and getRowOfFrame throws if the frame has no grid row.
    /// </summary>
    public void UpdateCurrentValue(LINFrame currentLinData, Boolean reDraw = true)
    {
      foreach (LINFrame linData in currentValues.Where(linData => linData.Name == currentLinData.Name))
      {
        linData.CurrentValue = currentLinData.CurrentValue;
        string[] arr = currentLinData.ToListBoxItem();
        DataGridViewRow row = getRowOfFrame(currentLinData.Name);
        row.Cells[6].Value = arr[6];
        row.Cells[7].Value = arr[7];
        return;
      }
      throw new Exception("Can't update current value. Name was not found.");
    }

    /// <summary>
    /// Only exact LINFrame instances are searched; the first one with the ID wins, and an unknown
    /// ID gives an empty string.
    /// </summary>
    public string GetFrameName(byte id)
    {
      foreach (LINFrame linData in currentValues.Where(currentValue => currentValue.GetType() == typeof(LINFrame)).Where(linFrame => linFrame.ID == id))
      {
        return linData.Name;
      }
      return string.Empty;
    }

    /// <summary>
    /// Every row is reset to white before matching, so only rows matching the latest name stay
    /// highlighted. MarkNodes does the same on the Sender column (2).
    /// </summary>
    public void MarkFrames(string name)
    {
      foreach (DataGridViewRow row in framesDataGridView.Rows)
      {
        row.DefaultCellStyle.BackColor = Color.White;
        if ((string)row.Cells[0].Value == name)
        {
          row.DefaultCellStyle.BackColor = HighlightController.MarkColor;
        }
      }
    }

    public void MarkNodes(string name)
    {
      foreach (DataGridViewRow row in framesDataGridView.Rows)
      {
        row.DefaultCellStyle.BackColor = Color.White;
        if ((string)row.Cells[2].Value == name)
        {
          row.DefaultCellStyle.BackColor = HighlightController.MarkColor;
        }
      }
    }

    /// <summary>
    /// With exactly one row selected, its frame is handed to the dialog for editing; otherwise the
    /// dialog starts with no frame. After OK, addFrame decides by name whether to add or modify.
    /// </summary>
    void defineToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        if (currentNodes == null) currentNodes = new List<LINNode>();
        LINFrame frame = null;
        var selected = framesDataGridView.SelectedRows;
        if (selected.Count==1)
        {
          var frameName = (string)selected[0].Cells[0].Value;
          frame = currentValues.FirstOrDefault(f => f.Name == frameName);
        }
        FormAddFrame formAddFrame = new FormAddFrame(currentNodes, getNames(), getFrameIDs(),frame)
        {
          StartPosition = FormStartPosition.CenterParent
        };
        formAddFrame.ShowDialog(this);

        if (!formAddFrame.WasOKClicked) return;
        addFrame(formAddFrame.FrameName, formAddFrame.ID, formAddFrame.Node, formAddFrame.Data);

      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    /// <summary>
    /// A name not in the list creates a new frame. Any line version other than "1.3" counts as LIN
    /// 2.1, so "2.0" gives isLIN21 true. An existing name is modified in place: an ID held by a
    /// differently named frame throws before anything changes, and InitValue and CurrentValue both
    /// receive the same data array.
    /// </summary>
    void addFrame(string frameName, byte id, LINNode node, byte[] data)
    {
      var linFrame = currentValues.FirstOrDefault(f => f.Name == frameName);
      if (linFrame == null)
      {   // new frame
        bool isLIN21 = formLinLine.GetLINVersion() != "1.3";
        linFrame = new LINFrame(frameName, id, node, data, false, isLIN21, false, false, false);
        LDFDataController.AddFrame(linFrame);
        currentValues.Add(linFrame);
      }
      else
      { // modify frame
        var sameIDFrame = currentValues.FirstOrDefault(f => f.ID == id && f.Name != frameName);
        if (sameIDFrame != null)
          throw new Exception("ID already in use");

        linFrame.ID = id;
        linFrame.Sender = node;
        linFrame.InitValue = data;
        linFrame.CurrentValue = data;
      }

      // Frames without a sender skip the controller's simulation setup.
      if (linFrame.Sender != null)
      {
        LDFDataController.SetSimulationMode(linFrame.Sender);
      }

      // SetFrames assigns a new list before looping, so it walks the old list object passed here
      // and re-adds the same frames, redrawing the grid.
      SetFrames(currentValues);
    }

    void resetToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        var selected = framesDataGridView.SelectedCells;
        if (selected.Count == 0)
        {
          throw new Exception("No frame selected");
        }

        // Only the row of the first selected cell is reset. Init (5) is copied into Current (6)
        // and the edit handler runs as if the user typed it, so the frame, simulated slaves and
        // FrameChangedByUser all follow. If Init already equals Current, nothing changes.
        var index = selected[0].RowIndex;
        framesDataGridView.Rows[index].Cells[6].Value = framesDataGridView.Rows[index].Cells[5].Value;
        framesDataGridView_CellEndEdit(this, new DataGridViewCellEventArgs(selected[0].ColumnIndex, index));
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    /// <summary>
    /// Resets each row the same way as the single reset. The edit handler catches its own
    /// exceptions, so a failing row does not stop the rest.
    /// </summary>
    void resetAllFrames()
    {
      foreach (DataGridViewRow row in framesDataGridView.Rows)
      {
        row.Cells[6].Value = row.Cells[5].Value;
        framesDataGridView_CellEndEdit(this, new DataGridViewCellEventArgs(row.Cells[0].ColumnIndex, row.Index));
      }
    }

    /// <summary>
    /// The order matters: 0 Name, 2 Sender, 5 Init, 6 Current and 7 Status are used by index
    /// elsewhere. Current is the only editable column.
    /// </summary>
    void initilizeHeader()
    {
      framesDataGridView.Columns.Add("Name", "Name");
      framesDataGridView.Columns.Add("ID", "ID");
      framesDataGridView.Columns.Add("Sender", "Sender");
      framesDataGridView.Columns.Add("Checksum", "Checksum");
      framesDataGridView.Columns.Add("Size", "Size");
      framesDataGridView.Columns.Add("Init", "Init");
      framesDataGridView.Columns.Add("Current", "Current");
      framesDataGridView.Columns.Add("Status", "Status");
      framesDataGridView.Columns[0].ReadOnly = true;
      framesDataGridView.Columns[1].ReadOnly = true;
      framesDataGridView.Columns[2].ReadOnly = true;
      framesDataGridView.Columns[3].ReadOnly = true;
      framesDataGridView.Columns[4].ReadOnly = true;
      framesDataGridView.Columns[5].ReadOnly = true;
      framesDataGridView.Columns[6].ReadOnly = false;
      framesDataGridView.Columns[7].ReadOnly = true;
    }

    /// <summary>
    /// Every frame with the ID gets the data, or, when noAns is set, a zero-filled array of its
    /// Size. For example, Size 4 gives {0,0,0,0}.
    /// </summary>
    public void UpdateCurrentValue(byte id, byte[] data, bool noAns)
    {
      foreach (LINFrame linData in currentValues)
      {
        LINFrame currentLinData = linData;
        if (currentLinData.ID == id)
        {
          currentLinData.NoAns = noAns;
          linData.CurrentValue = !noAns ? data : new byte[linData.Size];
        }
        // This runs for every frame, not just matching ones: all rows are refreshed, and each
        // frame whose sender simulates is handed to SetSimulatedSlave. A frame without a grid row
        // makes this throw.
        UpdateCurrentValue(currentLinData);
        if (currentLinData.Sender!=null && currentLinData.Sender.Simulate)
        {
          formLinLine.SetSimulatedSlave(currentLinData);
        }
      }
    }

    /// <summary>
    /// Returns the grid control itself, not a copy.
    /// </summary>
    public DataGridView GetListView()
    {
      return framesDataGridView;
    }

    void sendLorrevexButton_Click(object sender, EventArgs e)
    {
      try
      {
        var selected = framesDataGridView.SelectedCells;
        if (selected.Count == 0)
        {
          throw new Exception("No frame selected!");
        }

        // Uses the row of the first selected cell; MultiSelect is off, so at most one row is
        // selected.
        var index = selected[0].RowIndex;
        string frameName = (string)framesDataGridView.Rows[index].Cells[0].Value;
        sendFrame(frameName);
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    /// <summary>
    /// Scans column 0 row by row and throws rather than returning null, so callers need no null
    /// check.
    /// </summary>
    DataGridViewRow getRowOfFrame(string frameName)
    {
      for (int i = 0, n = framesDataGridView.Rows.Count; i < n; i++)
      {
        if ((string)framesDataGridView.Rows[i].Cells[0].Value == frameName)
        {
          return framesDataGridView.Rows[i];
        }
      }
      throw new Exception("Frame "+frameName+" could not be found");
    }

    /// <summary>
    /// Unknown names throw. The string comes from ToSendString with an empty argument and is
    /// written through the LIN line form at TraceLevel.Normal.
    /// </summary>
    void sendFrame(string frameName)
    {
      var linFrame = currentValues.FirstOrDefault(frame => frame.Name == frameName);
      if (linFrame == null)
      {
        throw new Exception("Frame not found");
      }
      string data = linFrame.ToSendString(string.Empty);
      formLinLine.PortWrite(TraceLevel.Normal, "Send frame", data, "Send frame " + linFrame.Name, 0);
    }

    /// <summary>
    /// Only the controller is told. This method removes nothing from currentValues or the grid
    /// itself.
    /// </summary>
    void deleteFrame(string frameName)
    {
      var linFrame = currentValues.FirstOrDefault(frame => frame.Name == frameName);
      if (linFrame == null)
      {
        throw new Exception("Frame not found");
      }
      LDFDataController.DeleteFrame(linFrame);
    }

    void deleteToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        var selected = framesDataGridView.SelectedCells;
        if (selected.Count == 0)
        {
          throw new Exception("No frame selected!");
        }
        // Answering anything but Yes leaves the frame in place.
        DialogResult result = MessageBox.Show("Are you sure you want to delete the selected frame?", "Delete frame", MessageBoxButtons.YesNo);
        if (result != DialogResult.Yes)
        {
          return;
        }
        var index = selected[0].RowIndex;
        string frameName = (string)framesDataGridView.Rows[index].Cells[0].Value;
        deleteFrame(frameName);
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void resetAllToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        resetAllFrames();
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    /// <summary>
    /// Reads the name and the Current cell of the edited row, whichever column was edited. An empty
    /// cell becomes "00", one zero byte. Rows whose name has no frame are ignored. When the parsed
    /// bytes equal the current ones, it returns without updating slaves or raising
    /// FrameChangedByUser. For example, a cleared cell on a frame holding {0x00} changes nothing.
    /// </summary>
    void framesDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
      try
      {
        var index = e.RowIndex;
        var frameName = (string)framesDataGridView.Rows[index].Cells[0].Value;
        string data = (string)framesDataGridView.Rows[index].Cells[6].Value;
        if (String.IsNullOrEmpty(data))
          data = "00";
        var frame = currentValues.FirstOrDefault(f => f.Name == frameName);
        if (frame == null)
          return;
        var newData = NumTools.HexStringToByteArray(data);
        var currentData = frame.CurrentValue;
        if (newData.SequenceEqual(currentData))
        {
          return;
        }
        frame.CurrentValue = newData;
        // The ID-based update also puts the new data into a simulated slave's response.
        UpdateCurrentValue(frame.ID, newData, false);
        if (FrameChangedByUser != null)
          FrameChangedByUser(this, new EventArgs());

      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    /// <summary>
    /// Passed to FormAddFrame together with the names below.
    /// </summary>
    List<Byte> getFrameIDs()
    {
      return currentValues.Select(frame => frame.ID).ToList();
    }

    List<String> getNames()
    {
      return currentValues.Select(frame => frame.Name).ToList();
    }

    /// <summary>
    /// Define takes value[0] as name, value[1] as a hex ID ("1A" gives 26), and value[2] as a
    /// sender name looked up in currentNodes. Everything from value[3] on is joined with single
    /// spaces into one hex string, so {"F","1A","M","01","02"} gives "01 02". A query returns 1
    /// without defining anything.
    /// </summary>
    public override int SetStream(string name, string[] value, bool query, bool store)
    {
      int returnValue = 0;
      var isInVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
      if (isInVirtualInterface)
      {
        var virtualInterfaceName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
        switch (virtualInterfaceName)
        {
          case VirtualInterfaceNames.SetFrame:
            break;
          case VirtualInterfaceNames.GetFrame:
            break;
          case VirtualInterfaceNames.SendFrame:
            break;
          case VirtualInterfaceNames.GetFrameNames:
            break;
          case VirtualInterfaceNames.Define:
            returnValue++;
            if (!query)
            {
              if (value.Length < 4) throw new Exception("Four values expected: Name, ID, Sender, Data");
              string val = "";
              for (int i = 3; i < value.Length; i++)
              {
                val += value[i];
                if (i != value.Length - 1) val += " ";
              }
              var linFrameName = value[0];
              var id = (byte)Convert.ToInt32(value[1], 16);
              var masterNode = currentNodes.FirstOrDefault(node => node.Name == value[2]);
              if (masterNode == null) throw new Exception("Node " + value[2] + " not found");
              var data = NumTools.HexStringToByteArray(val);
              addFrame(linFrameName, id, masterNode, data);
            }
            break;
          default:
            break;
        }
      }
      return returnValue;
    }

    /// <summary>
    /// GetAttribute splits the name into the command and an attribute, and the attribute is the
    /// frame name here. GetFrame returns the current bytes as uppercase two-digit hex with no
    /// separators, so {0x01,0xAB} gives "01AB". FrameStatus gives "NOANS" or "OK". Unknown frames
    /// throw.
    /// </summary>
    public override int GetValue(string name, out string value, bool query, bool stored)
    {
      var returnValue = 0;
      value = "";
      string attribut = Card.GetAttribute(ref name);
      var isInVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
      if (!isInVirtualInterface)
      {
        return returnValue;
      }
      var virtualInterface = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
      switch (virtualInterface)
      {
        case VirtualInterfaceNames.SetFrame:
          break;
        case VirtualInterfaceNames.GetFrame:
          returnValue++;
          if (!query)
          {
            var frame = currentValues.FirstOrDefault(f => f.Name == attribut);
            if (frame == null)
            {
              throw new Exception("Frame not found");
            }
            value = frame.CurrentValue.Aggregate(string.Empty, (current, b) => current + b.ToString("X2"));
          }
          break;
        case VirtualInterfaceNames.SendFrame:
          break;
        case VirtualInterfaceNames.GetFrameNames:
          break;
        case VirtualInterfaceNames.FrameStatus:
          returnValue++;
          if (!query)
          {
            var frame = currentValues.FirstOrDefault(f => f.Name == attribut);
            if (frame == null)
            {
              throw new Exception("Frame not found");
            }
            value = frame.NoAns ? "NOANS" : "OK";
          }
          break;
      }
      return returnValue;
    }

    /// <summary>
    /// GetFrameNames lists every frame in currentValues, including subclass frames that have no
    /// grid row.
    /// </summary>
    public override int GetStream(string name, out string[] value, bool query, bool stored)
    {
      var returnValue = 0;
      value = new string[0];
      var isInVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
      if (isInVirtualInterface)
      {
        var virtualInterfaceName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
        switch (virtualInterfaceName)
        {
          case VirtualInterfaceNames.SetFrame:
            break;
          case VirtualInterfaceNames.GetFrame:
            break;
          case VirtualInterfaceNames.SendFrame:
            break;
          case VirtualInterfaceNames.GetFrameNames:
            returnValue++;
            if (!query)
            {
              value = (from currentValue in currentValues select currentValue.Name).ToArray();
            }
            break;
          default:
            break;
        }
      }
      return returnValue;
    }

    /// <summary>
    /// SetFrame takes the frame name from the attribute and hex data from value. It goes through
    /// the ID-based update, so frames sharing that ID change too, but FrameChangedByUser is not
    /// raised. The other commands take the frame name from value. ResetFrame goes through the edit
    /// handler, so it can raise FrameChangedByUser.
    /// </summary>
    public override int SetValue(string name, string value, bool query, bool store)
    {
      var returnValue = 0;
      string attribut = Card.GetAttribute(ref name);
      var isInVirtualInterface = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
      if (!isInVirtualInterface)
      {
        return returnValue;
      }
      var virtualInterface = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);
      switch (virtualInterface)
      {
        case VirtualInterfaceNames.SetFrame:
          returnValue++;
          if (!query)
          {
            var frame = currentValues.FirstOrDefault(f => f.Name == attribut);
            if (frame == null)
            {
              throw new Exception("Frame not found");
            }
            var data = NumTools.HexStringToByteArray(value);
            UpdateCurrentValue(frame.ID, data, false);
          }
          break;
        case VirtualInterfaceNames.GetFrame:
          break;
        case VirtualInterfaceNames.SendFrame:
          returnValue++;
          if (!query)
          {
            sendFrame(value);
          }
          break;
        case VirtualInterfaceNames.GetFrameNames:
          break;
        case VirtualInterfaceNames.ResetFrame:
          returnValue++;
          if (!query)
          {
            DataGridViewRow row = getRowOfFrame(value);
            row.Cells[6].Value = row.Cells[5].Value;
            framesDataGridView_CellEndEdit(this, new DataGridViewCellEventArgs(row.Cells[0].ColumnIndex, row.Index));
          }
          break;
        case VirtualInterfaceNames.ResetAllFrames:
          returnValue++;
          if (!query)
          {
            resetAllFrames();
          }
          break;
        case VirtualInterfaceNames.DeleteFrame:
          returnValue++;
          if (!query)
          {
            deleteFrame(value);
          }
          break;
        default:
          break;
      }
      return returnValue;
    }

    /// <summary>
    /// Registers every enum name with the Card base.
    /// </summary>
    public override void RegisterVirtualInterface()
    {
      RegisterVirtualInterfaceName(typeof(VirtualInterfaceNames));
    }

    #endregion

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    DataGridView framesDataGridView;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem sendToolStripMenuItem;
    private ToolStripMenuItem resetToolStripMenuItem;
    private ToolStripMenuItem defineToolStripMenuItem;
    private ToolStripMenuItem deleteToolStripMenuItem;
    private ToolStripMenuItem resetAllToolStripMenuItem;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.framesDataGridView = new System.Windows.Forms.DataGridView();
      this.menuStrip1 = new System.Windows.Forms.MenuStrip();
      this.sendToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.defineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.resetAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      ((System.ComponentModel.ISupportInitialize)(this.framesDataGridView)).BeginInit();
      this.menuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // framesDataGridView
      // 
      this.framesDataGridView.AllowUserToAddRows = false;
      this.framesDataGridView.AllowUserToDeleteRows = false;
      this.framesDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.framesDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.framesDataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
      this.framesDataGridView.Location = new System.Drawing.Point(0, 36);
      this.framesDataGridView.MultiSelect = false;
      this.framesDataGridView.Name = "framesDataGridView";
      this.framesDataGridView.Size = new System.Drawing.Size(542, 231);
      this.framesDataGridView.TabIndex = 0;
      this.framesDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.framesDataGridView_CellEndEdit);
      // 
      // menuStrip1
      // 
      this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendToolStripMenuItem,
            this.defineToolStripMenuItem,
            this.resetToolStripMenuItem,
            this.resetAllToolStripMenuItem,
            this.deleteToolStripMenuItem});
      this.menuStrip1.Location = new System.Drawing.Point(0, 0);
      this.menuStrip1.Name = "menuStrip1";
      this.menuStrip1.Size = new System.Drawing.Size(542, 24);
      this.menuStrip1.TabIndex = 2;
      this.menuStrip1.Text = "menuStrip1";
      // 
      // sendToolStripMenuItem
      // 
      this.sendToolStripMenuItem.Name = "sendToolStripMenuItem";
      this.sendToolStripMenuItem.Size = new System.Drawing.Size(45, 20);
      this.sendToolStripMenuItem.Text = "Send";
      this.sendToolStripMenuItem.Click += new System.EventHandler(this.sendLorrevexButton_Click);
      // 
      // resetToolStripMenuItem
      // 
      this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
      this.resetToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
      this.resetToolStripMenuItem.Text = "Reset";
      this.resetToolStripMenuItem.Click += new System.EventHandler(this.resetToolStripMenuItem_Click);
      // 
      // defineToolStripMenuItem
      // 
      this.defineToolStripMenuItem.Name = "defineToolStripMenuItem";
      this.defineToolStripMenuItem.Size = new System.Drawing.Size(53, 20);
      this.defineToolStripMenuItem.Text = "Define";
      this.defineToolStripMenuItem.Click += new System.EventHandler(this.defineToolStripMenuItem_Click);
      // 
      // deleteToolStripMenuItem
      // 
      this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
      this.deleteToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
      this.deleteToolStripMenuItem.Text = "Delete";
      this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
      // 
      // resetAllToolStripMenuItem
      // 
      this.resetAllToolStripMenuItem.Name = "resetAllToolStripMenuItem";
      this.resetAllToolStripMenuItem.Size = new System.Drawing.Size(64, 20);
      this.resetAllToolStripMenuItem.Text = "Reset All";
      this.resetAllToolStripMenuItem.Click += new System.EventHandler(this.resetAllToolStripMenuItem_Click);
      // 
      // FormFrames
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(542, 267);
      this.Controls.Add(this.framesDataGridView);
      this.Controls.Add(this.menuStrip1);
      this.MainMenuStrip = this.menuStrip1;
      this.Name = "FormFrames";
      this.TabText = "Frames";
      this.Text = "Frames";
      ((System.ComponentModel.ISupportInitialize)(this.framesDataGridView)).EndInit();
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
