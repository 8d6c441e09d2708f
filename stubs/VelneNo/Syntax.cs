// Plain stand-in for the outside VelneNo syntax-editor library: the syntax tree and its parts.
namespace VelneNo.Syntax
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;

  /// <summary>
  /// What a parser offers to the editor
  /// </summary>
  [Flags]
  public enum SyntaxOptions
  {
    None = 0,
    Outline = 1,
    SmartIndent = 2,
    CodeCompletion = 4,
    SyntaxErrors = 8
  }

  /// <summary>
  /// Options of one syntax node
  /// </summary>
  [Flags]
  public enum SyntaxNodeOptions
  {
    None = 0,
    Outlining = 1
  }

  public static class SyntaxConsts
  {
    /// <summary>
    /// Attribute name marking a node as a block with its own scope
    /// </summary>
    public const string BlockScope = "BlockScope";
  }

  /// <summary>
  /// Lines of the text a parser works on
  /// </summary>
  public class StringList : List<string>
  {
    public string Text
    {
      get { return string.Join(Environment.NewLine, this); }
      set
      {
        Clear();
        AddRange(value.Replace("\r\n", "\n").Split('\n'));
      }
    }
  }

  /// <summary>
  /// Text range from StartPoint to EndPoint (X = column, Y = line)
  /// </summary>
  public class Range
  {
    public Range(Point startPoint, Point endPoint)
    {
      StartPoint = startPoint;
      EndPoint = endPoint;
    }

    public Point StartPoint { get; set; }
    public Point EndPoint { get; set; }

    public bool Contains(Point p)
    {
      return (p.Y > StartPoint.Y || (p.Y == StartPoint.Y && p.X >= StartPoint.X)) &&
        (p.Y < EndPoint.Y || (p.Y == EndPoint.Y && p.X <= EndPoint.X));
    }
  }

  public interface ISyntaxAttribute
  {
    Point Position { get; }
    string Name { get; }
    string Value { get; }
  }

  public class SyntaxAttribute : ISyntaxAttribute
  {
    public SyntaxAttribute(Point position, string name, string value)
    {
      Position = position;
      Name = name;
      Value = value;
    }

    public Point Position { get; private set; }
    public string Name { get; private set; }
    public string Value { get; private set; }
  }

  public interface ISyntaxError
  {
    Point Position { get; }
    string Name { get; }
    string Description { get; }
  }

  public class SyntaxError : ISyntaxError
  {
    public SyntaxError(Point position, string name, string description)
    {
      Position = position;
      Name = name;
      Description = description;
    }

    public Point Position { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
  }

  public interface ISyntaxNode
  {
    Point Position { get; }
    string Name { get; set; }
    int NodeType { get; }
    SyntaxNodeOptions Options { get; }
    Range Range { get; }
    ISyntaxNode Parent { get; set; }
    bool HasChildren { get; }
    IList<ISyntaxNode> ChildList { get; }
    bool HasAttributes { get; }
    IList<ISyntaxAttribute> AttributeList { get; }
    bool HasErrors { get; }
    IList<ISyntaxError> ErrorList { get; }
    void AddChild(ISyntaxNode node);
    void AddAttribute(ISyntaxAttribute attribute);
    void AddError(ISyntaxError error);
    /// <summary>
    /// Removes children, attributes and errors
    /// </summary>
    void Clear();
  }

  public class SyntaxNode : ISyntaxNode
  {
    private readonly List<ISyntaxNode> children = new List<ISyntaxNode>();
    private readonly List<ISyntaxAttribute> attributes = new List<ISyntaxAttribute>();
    private readonly List<ISyntaxError> errors = new List<ISyntaxError>();

    public SyntaxNode(Point position, string name, int nodeType)
      : this(position, name, nodeType, SyntaxNodeOptions.None)
    {
    }

    public SyntaxNode(Point position, string name, int nodeType, SyntaxNodeOptions options)
    {
      Position = position;
      Name = name;
      NodeType = nodeType;
      Options = options;
      Range = new Range(position, position);
    }

    public Point Position { get; private set; }
    public string Name { get; set; }
    public int NodeType { get; private set; }
    public SyntaxNodeOptions Options { get; private set; }
    public Range Range { get; private set; }
    public ISyntaxNode Parent { get; set; }
    public bool HasChildren { get { return children.Count > 0; } }
    public IList<ISyntaxNode> ChildList { get { return children; } }
    public bool HasAttributes { get { return attributes.Count > 0; } }
    public IList<ISyntaxAttribute> AttributeList { get { return attributes; } }
    public bool HasErrors { get { return errors.Count > 0; } }
    public IList<ISyntaxError> ErrorList { get { return errors; } }

    public void AddChild(ISyntaxNode node)
    {
      node.Parent = this;
      children.Add(node);
    }

    public void AddAttribute(ISyntaxAttribute attribute)
    {
      attributes.Add(attribute);
    }

    public void AddError(ISyntaxError error)
    {
      errors.Add(error);
    }

    public void Clear()
    {
      children.Clear();
      attributes.Clear();
      errors.Clear();
    }
  }

  /// <summary>
  /// Result of parsing: Root holds the top level nodes, Current is the node being filled
  /// </summary>
  public class SyntaxTree
  {
    public SyntaxTree()
    {
      Clear();
    }

    public ISyntaxNode Root { get; private set; }
    public ISyntaxNode Current { get; set; }

    public void Clear()
    {
      Root = new SyntaxNode(Point.Empty, string.Empty, 0);
      Root.Range.EndPoint = new Point(int.MaxValue, int.MaxValue);
      Current = Root;
    }
  }
}
