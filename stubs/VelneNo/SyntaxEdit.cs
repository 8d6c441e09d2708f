// Plain stand-in for the outside VelneNo syntax-editor library: the editor control.
namespace VelneNo.Editor
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;

  /// <summary>
  /// Plain-text editor control: lines, caret Position and line styles (styled lines are
  /// highlighted)
  /// </summary>
  public class SyntaxEdit : RichTextBox
  {
    public SyntaxEdit()
    {
      Lines = new EditLines(this);
      Source = new TextSource(this);
      AcceptsTab = true;
      WordWrap = false;
      DetectUrls = false;
      Font = new Font(FontFamily.GenericMonospace, 9F);
    }

    /// <summary>
    /// Lines of Text, each can be read and replaced
    /// </summary>
    public new EditLines Lines { get; private set; }

    public TextSource Source { get; private set; }

    /// <summary>
    /// Caret position: X = column, Y = line, both counted from 0
    /// </summary>
    public Point Position
    {
      get
      {
        int line = GetLineFromCharIndex(SelectionStart);
        return new Point(SelectionStart - GetFirstCharIndexFromLine(line), line);
      }
      set
      {
        int line = Math.Max(0, Math.Min(value.Y, Lines.Count - 1));
        int start = Math.Max(0, GetFirstCharIndexFromLine(line));
        int length = (line < Lines.Count) ? Lines[line].Length : 0;
        Select(start + Math.Max(0, Math.Min(value.X, length)), 0);
        ScrollToCaret();
      }
    }

    internal string[] TextLines
    {
      get { return base.Lines; }
      set { base.Lines = value; }
    }

    /// <summary>
    /// Loads a plain text file
    /// </summary>
    public new void LoadFile(string fileName)
    {
      Text = File.ReadAllText(fileName);
      Modified = false;
    }

    /// <summary>
    /// Saves the text to a plain text file
    /// </summary>
    public new void SaveFile(string fileName)
    {
      File.WriteAllText(fileName, string.Join(Environment.NewLine, TextLines));
      Modified = false;
    }

    internal void HighlightLine(int line, bool on)
    {
      if (line < 0 || line >= Lines.Count)
        return;
      int selectionStart = SelectionStart, selectionLength = SelectionLength;
      Select(GetFirstCharIndexFromLine(line), Lines[line].Length);
      SelectionBackColor = on ? Color.LightCoral : BackColor;
      Select(selectionStart, selectionLength);
    }
  }

  public class EditLines
  {
    private readonly SyntaxEdit owner;

    internal EditLines(SyntaxEdit owner)
    {
      this.owner = owner;
    }

    public int Count
    {
      get { return owner.TextLines.Length; }
    }

    public string this[int index]
    {
      get { return owner.TextLines[index]; }
      set
      {
        string[] lines = owner.TextLines;
        lines[index] = value;
        owner.TextLines = lines;
      }
    }
  }

  /// <summary>
  /// The text an editor shows, with its line styles
  /// </summary>
  public class TextSource
  {
    internal TextSource(SyntaxEdit owner)
    {
      LineStyles = new LineStyles(owner);
    }

    public LineStyles LineStyles { get; private set; }
  }

  /// <summary>
  /// Style numbers of single lines; a line with a style is highlighted
  /// </summary>
  public class LineStyles
  {
    private readonly Dictionary<int, int> styles = new Dictionary<int, int>();
    private readonly SyntaxEdit owner;

    internal LineStyles(SyntaxEdit owner)
    {
      this.owner = owner;
    }

    /// <summary>
    /// Style of line, -1 if it has none
    /// </summary>
    public int GetLineStyle(int line)
    {
      int style;
      return styles.TryGetValue(line, out style) ? style : -1;
    }

    public void SetLineStyle(int line, int style)
    {
      styles[line] = style;
      owner.HighlightLine(line, true);
    }

    public void RemoveLineStyle(int line)
    {
      if (styles.Remove(line))
        owner.HighlightLine(line, false);
    }
  }
}
