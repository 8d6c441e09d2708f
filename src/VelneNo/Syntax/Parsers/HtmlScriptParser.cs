namespace VelneNo.Syntax.Parsers
{
  using System;
  using System.ComponentModel;
  using System.Drawing;

  using VelneNo.Syntax;
  using VelneNo.Syntax.Lexer;

  /// <summary>
  /// Parses html with embedded JavaScript
  /// </summary>
  /// <seealso cref="HtmlLexer"/>
  [Serializable]
  [ToolboxItem(true), DesignerCategory("Code"), ToolboxBitmap(typeof(HtmlScriptParser), "Images.HtmlScriptParser.bmp")]
  public class HtmlScriptParser : HtmlParser
  {
    /// <summary>
    /// Class of JavaScript parser working within html
    /// </summary>
    protected class HtmlJavaScriptParser : JavaScriptParser
    {
      private HtmlScriptParser owner;
      private string endScriptTag = "/script>";

      /// <summary>
      /// Create objects required by the parser
      /// </summary>
      public HtmlJavaScriptParser(HtmlScriptParser owner)
        : base()
      {
        this.owner = owner;
        Strings = new StringList();
        DefaultState = javaScriptOffset;
      }

      /// <summary>
      /// Inits lexer special states
      /// </summary>
      protected override void InitLexer()
      {
        // Moves the script states to 10, 11 and 12 so they stay at or above javaScriptOffset and
        // never overlap html states.
        stateNormal = javaScriptOffset;
        stateDefine = javaScriptOffset + 1;
        stateComment = javaScriptOffset + 2;
        base.InitLexer();
      }

      /// <summary>
      /// Gets lexer state
      /// </summary>
      /// <param name="state">Lexer state</param>
      /// <returns>Lexer state info</returns>
      public LexerState GetState(int state)
      {
        return GetLexerState(state);
      }

      /// <summary>
      /// Detects the closing script tag
      /// </summary>
      /// <returns>Found lexical token (const value)</returns>
      protected override int LexSymbol()
      {
        char pch = source[currentPos];

        // Matches '<' followed by "/script>" in any letter case. The length check requires at
        // least one character after '<'.
        if (pch == '<' && currentPos < source.Length - 1 &&
          string.Compare(source, currentPos + 1, endScriptTag, 0, endScriptTag.Length, true) == 0)
        {
          // Both parsers drop back to state 0, so the closing tag is lexed as html. The returned
          // javaScriptOffset token marks the end of the script text.
          State = 0;
          owner.State = 0;
          return javaScriptOffset;
        }
        return base.LexSymbol();
      }

      /// <summary>
      /// Parses string and returns token
      /// </summary>
      /// <param name="source">Source string</param>
      /// <param name="proc">Lexer procedure</param>
      /// <param name="pos">Position of string character</param>
      /// <param name="token">Found token</param>
      /// <param name="currentPos">Current position</param>
      /// <param name="tokenPos">Token position</param>
      /// <param name="style">Token style</param>
      /// <param name="state">Lexer state</param>
      public void DoParseToken(string source, LexerProc proc, ref int pos, ref int token, ref int currentPos,
        ref int tokenPos, ref int style, ref int state)
      {
        // The script lexer reads its own source field, so it must point at the page text before
        // each token.
        this.source = source;
        ParseToken(proc, ref pos, ref token, ref currentPos, ref tokenPos,
          ref style, ref state);
      }

      /// <summary>
      /// Reparses syntax in script block
      /// </summary>
      /// <param name="position">Node position</param>
      /// <param name="text">Block text</param>
      /// <param name="node">Node found in file source</param>
      /// <param name="completionType">Type of code completion</param>
      /// <returns>true if node has been parsed</returns>
      public override bool ReparseBlock(ref Point position, string text, out ISyntaxNode node,
        CodeCompletionType completionType)
      {
        // Reparsing is delegated to the owner, which knows where the script block sits in the
        // page.
        return owner.ReparseBlock(ref position, text, out node, completionType);
      }
    }
    /// <summary>
    /// Lexer states from this value upward belong to the script parser and states below it to html.
    /// GetLexerState, ParseText and ParseToken all route on this split.
    /// </summary>
    protected const int javaScriptOffset = 10;

    private bool inScript;

    private string scriptTag = "script";
    /// <summary>
    /// JavaScript parser for htmlscript
    /// </summary>
    protected HtmlJavaScriptParser javaScriptParser;

    /// <summary>
    /// Initializes a new instance of the HtmlScriptParser class
    /// </summary>
    public HtmlScriptParser()
      : base()
    {
      javaScriptParser = new HtmlJavaScriptParser(this);
    }

    /// <summary>
    /// Lexicaly parses html tag
    /// </summary>
    /// <returns>Found token value</returns>
    protected override int LexTag()
    {
      int res = base.LexTag();
      switch (res)
      {
        case 3:
          // inScript stays set across tokens until token 4 switches to script lexing or token 6
          // clears it.
          inScript = string.Compare(source, currentPos, scriptTag, 0, scriptTag.Length, true) == 0;
          break;

        case 4:
          if (inScript)
            State = javaScriptOffset;

          inScript = false;
          break;

        case 6:
          inScript = false;
          break;
      }
      return res;
    }

    /// <summary>
    /// Shift poisition
    /// </summary>
    /// <param name="destPos">Dest position to shift</param>
    /// <param name="srcPos">Position to shift for</param>
    /// <returns>Shifted position</returns>
    protected Point ShiftPoint(Point destPos, Point srcPos)
    {
      // Only points on the block's first line (Y == 0) gain the start column, because later block
      // lines already begin at column 0 of the page. With srcPos (8,3), (2,0) becomes (10,3) and
      // (2,1) becomes (2,4).
      return new Point(destPos.X + ((destPos.Y == 0) ? srcPos.X : 0),
        destPos.Y + srcPos.Y);
    }

    /// <summary>
    /// Adds node while ShiftingPoint
    /// </summary>
    /// <param name="parent">Parent node</param>
    /// <param name="node">Source node to shift for</param>
    /// <param name="pos">Position to shift for</param>
    protected virtual void AddJsNode(ISyntaxNode parent, ISyntaxNode node, Point pos)
    {
      // Builds a fresh node in page coordinates. Attributes, errors and children are shifted the
      // same way, recursively.
      ISyntaxNode n = new SyntaxNode(ShiftPoint(node.Position, pos), node.Name, node.NodeType, node.Options);
      n.Range.EndPoint = ShiftPoint(node.Range.EndPoint, pos);
      parent.AddChild(n);
      if (node.HasAttributes)
      {
        foreach (ISyntaxAttribute val in node.AttributeList)
          n.AddAttribute(new SyntaxAttribute(ShiftPoint(val.Position, pos), val.Name, val.Value));
      }
      if (node.HasErrors)
      {
        foreach (ISyntaxError err in node.ErrorList)
          n.AddError(new SyntaxError(ShiftPoint(err.Position, pos), err.Name, err.Description));
      }
      if (node.HasChildren)
      {
        foreach (ISyntaxNode child in node.ChildList)
          AddJsNode(n, child, pos);
      }
    }

    /// <summary>
    /// Parses the code body (script)
    /// </summary>
    /// <returns>Positive if it has been parsed</returns>
    protected override bool ParseBody()
    {
      ISyntaxNode nd = SyntaxTree.Current;
      if (string.Compare(nd.Name, scriptTag, true) == 0)
      {
        // The script text starts at this token, and all nodes from the script parser are shifted
        // by this point.
        Point startPos = TokenPosition;
        if (State >= javaScriptOffset)
        {
          // Skips every script-state token, leaving prevPosition at the end of the script text.
          while (!Eof && State >= javaScriptOffset)
            MoveNext();
        }
        ISyntaxParser xtp = javaScriptParser;
        xtp.Strings.Clear();
        // The last line is cut at prevPosition.X before the first line is cut at startPos.X, so on
        // a one-line block the end column still counts from the line start. For "
        // <script>a=1</script>" with start X=10 and end X=13, this yields "a=1".
        for (int i = startPos.Y; i <= prevPosition.Y; i++)
        {
          string s = Strings[i];
          if (i == prevPosition.Y)
            s = s.Substring(0, prevPosition.X);
          if (i == startPos.Y)
            s = s.Substring(startPos.X);
          xtp.Strings.Add(s);
        }

        // creating parent node
        ISyntaxNode pnd = new SyntaxNode(startPos, string.Empty, 8);
        pnd.AddAttribute(new SyntaxAttribute(startPos, SyntaxConsts.BlockScope, null));
        AddNode(pnd);

        xtp.ReparseText();
        if (xtp.SyntaxTree.Root.HasChildren)
        {
          foreach (ISyntaxNode child in xtp.SyntaxTree.Root.ChildList)
            AddJsNode(pnd, child, startPos);
        }

        // The ranges below end at prevPosition as it stands after this step.
        MoveNext();

        // update ranges
        pnd.Range.EndPoint = prevPosition;
        nd.Range.EndPoint = prevPosition;

        // parse empty tag if found
        if (Token == 5)
          return base.ParseBody();
        return true;
      }
      return base.ParseBody();
    }

    /// <summary>
    /// Parses string and returns token
    /// </summary>
    /// <param name="proc">Lexer procedure</param>
    /// <param name="pos">Position of string character</param>
    /// <param name="token">Found token</param>
    /// <param name="currentPos">Current position</param>
    /// <param name="tokenPos">Token position</param>
    /// <param name="style">Token style</param>
    /// <param name="state">Lexer state</param>
    protected override void ParseToken(LexerProc proc, ref int pos, ref int token, ref int currentPos,
      ref int tokenPos, ref int style, ref int state)
    {
      // While in a script state, the token is lexed by the script parser against the page source.
      if (State >= javaScriptOffset)
      {
        javaScriptParser.DoParseToken(source, proc, ref pos,
          ref token, ref currentPos, ref tokenPos,
          ref style, ref state);
        return;
      }

      base.ParseToken(proc, ref pos, ref token, ref currentPos,
        ref tokenPos, ref style, ref state);
    }

    /// <summary>
    /// Gets lexer state
    /// </summary>
    /// <param name="state">Lexer state</param>
    /// <returns>Lexer state info</returns>
    protected override SyntaxParser.LexerState GetLexerState(int state)
    {
      if (state < javaScriptOffset)
        return base.GetLexerState(state);
      return javaScriptParser.GetState(state);
    }

    /// <summary>
    /// Detects if current node is script body
    /// </summary>
    /// <param name="node">Node to detect from</param>
    /// <returns>true if it's script body</returns>
    protected virtual bool IsScriptNode(ISyntaxNode node)
    {
      if (node.NodeType == 8 && node.Parent != null)
        return string.Compare(node.Parent.Name, scriptTag, true) == 0;
      return false;
    }

    /// <summary>
    /// Retrieves node of javascript
    /// </summary>
    /// <param name="position">Position point</param>
    /// <returns>Found node</returns>
    protected ISyntaxNode GetScriptNode(Point position)
    {
      // Walks up to the first script body and returns its script-tag parent. Returns null when the
      // position is outside any script.
      ISyntaxNode nd = GetNodeAt(position);
      while (nd != null)
      {
        if (IsScriptNode(nd))
        {
          nd = nd.Parent;
          break;
        }
        nd = nd.Parent;
      }
      return nd;
    }

    /// <summary>
    /// Resets parsing options.
    /// </summary>
    /// <remarks>Called in constructor</remarks>
    public override void ResetOptions()
    {
      Options = SyntaxOptions.Outline | SyntaxOptions.SmartIndent |
        SyntaxOptions.CodeCompletion | SyntaxOptions.SyntaxErrors;
    }

    /// <summary>
    /// Parses string from internal parser needs
    /// </summary>
    /// <param name="state">Lexer state</param>
    /// <param name="line">Source string</param>
    /// <param name="s">Line</param>
    /// <param name="pos">Position of string character</param>
    /// <param name="len">String length</param>
    /// <param name="token">Found token</param>
    /// <returns>Lexer state</returns>
    public override int ParseText(int state, int line, string s, ref int pos, ref int len, ref int token)
    {
      if (state < javaScriptOffset)
        return base.ParseText(state, line, s, ref pos, ref len, ref token);
      return javaScriptParser.ParseText(state, line, s, ref pos, ref len, ref token);
    }

    /// <summary>
    /// Reparses syntax in script block
    /// </summary>
    /// <param name="position">Position of block to reparse</param>
    /// <returns>true if reparsed successfully</returns>
    public override bool ReparseBlock(Point position)
    {
      ISyntaxNode nd = GetScriptNode(position);
      if (nd != null)
      {
        // Restarts the lexer at the script tag and clears its old children before the tag is
        // parsed again.
        Reset(nd.Position.Y, nd.Position.X, 0);
        nd.Clear();

        MoveNext();
        ParseTag(nd);
      }
      return (nd != null);
    }

    /// <summary>
    /// Triggers code completion
    /// </summary>
    /// <param name="text">Text to find completion for</param>
    /// <param name="textData">Text to find completion for</param>
    /// <param name="position">Position of parser</param>
    /// <param name="useThread">true if execution should be useThread</param>
    /// <param name="e">Completion arguements. If null then produces listmembers and parameterinfos.</param>
    public override void CodeCompletion(string text, short[] textData, Point position,
      bool useThread, CodeCompletionArgs e)
    {
      // Inside a script, completion is handled by the script parser with the same page position.
      ISyntaxNode nd = GetScriptNode(position);
      if (nd != null)
      {
        javaScriptParser.CodeCompletion(text, textData, position,
          useThread, e);
        return;
      }

      base.CodeCompletion(text, textData, position, useThread, e);
    }

    /// <summary>
    /// Detects type of codecompletion
    /// </summary>
    /// <param name="ch">Char to detect completion</param>
    /// <returns>Type of code completion</returns>
    public override CodeCompletionType GetCompletionType(char ch)
    {
      switch (ch)
      {
        // '(' and '.' trigger completion here; every other character falls back to the html rules.
        case '(': return CodeCompletionType.ParameterInfo;
        case '.': return CodeCompletionType.ListMembers;
        default: return base.GetCompletionType(ch);
      }
    }
  }
}
