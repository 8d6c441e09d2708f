// Plain stand-in for the outside VelneNo syntax-editor library: the parser base class.
namespace VelneNo.Syntax.Lexer
{
  /// <summary>
  /// Lexes one token at the parser's currentPos in its source line, moves currentPos past it and
  /// returns the token value
  /// </summary>
  public delegate int LexerProc();
}

namespace VelneNo.Syntax
{
  using System.Collections.Generic;
  using System.Drawing;

  using VelneNo.Syntax.Lexer;

  public interface ISyntaxParser
  {
    StringList Strings { get; set; }
    SyntaxTree SyntaxTree { get; }
    void ReparseText();
  }

  /// <summary>
  /// Base of the parsers: a line lexer driven by lexer states, a token stream over Strings and
  /// the syntax tree built from it. The base has no grammar of its own.
  /// </summary>
  public class SyntaxParser : ISyntaxParser
  {
    /// <summary>
    /// A lexer state: the procedure that lexes tokens while the lexer is in this state
    /// </summary>
    public class LexerState
    {
      public LexerState(LexerProc proc)
      {
        Proc = proc;
      }

      public LexerProc Proc { get; private set; }
    }

    private readonly Dictionary<int, LexerState> lexerStates = new Dictionary<int, LexerState>();
    private int line;
    private int tokenEnd;

    /// <summary>
    /// Line being lexed
    /// </summary>
    protected string source = string.Empty;
    /// <summary>
    /// Lexer position in source
    /// </summary>
    protected int currentPos;
    /// <summary>
    /// End of the token before the current one
    /// </summary>
    protected Point prevPosition;

    public SyntaxParser()
    {
      Strings = new StringList();
      SyntaxTree = new SyntaxTree();
      InitLexer();
      ResetOptions();
    }

    public StringList Strings { get; set; }
    public SyntaxTree SyntaxTree { get; private set; }
    public SyntaxOptions Options { get; set; }
    /// <summary>
    /// Lexer state at the start of the text
    /// </summary>
    public int DefaultState { get; set; }
    public int State { get; set; }
    /// <summary>
    /// Current token; 0 at the end of the text
    /// </summary>
    public int Token { get; private set; }
    public Point TokenPosition { get; private set; }
    public bool Eof { get; private set; }

    protected string TokenText
    {
      get { return Strings[TokenPosition.Y].Substring(TokenPosition.X, tokenEnd - TokenPosition.X); }
    }

    /// <summary>
    /// Resets parsing options. Called in constructor
    /// </summary>
    public virtual void ResetOptions()
    {
      Options = SyntaxOptions.None;
    }

    /// <summary>
    /// Registers the lexer states (AddLexerState). Called in constructor
    /// </summary>
    protected virtual void InitLexer()
    {
    }

    protected void AddLexerState(int state, LexerProc proc)
    {
      lexerStates[state] = new LexerState(proc);
    }

    protected virtual LexerState GetLexerState(int state)
    {
      LexerState result;
      lexerStates.TryGetValue(state, out result);
      return result;
    }

    /// <summary>
    /// Lexes one token of source from pos, after white space. On return pos and currentPos are
    /// the token end, tokenPos its start, style its value and state the lexer state after it.
    /// </summary>
    protected virtual void ParseToken(LexerProc proc, ref int pos, ref int token, ref int currentPos,
      ref int tokenPos, ref int style, ref int state)
    {
      State = state;
      while (pos < source.Length && char.IsWhiteSpace(source[pos]))
        pos++;
      tokenPos = pos;
      this.currentPos = pos;
      token = (pos < source.Length) ? proc() : 0;
      // A lexer that neither moves nor changes the state still takes one character.
      if (pos < source.Length && this.currentPos == pos && State == state)
        this.currentPos++;
      currentPos = this.currentPos;
      pos = currentPos;
      style = token;
      state = State;
    }

    /// <summary>
    /// Lexes the next token of line s from pos: returns the lexer state after it, sets pos to
    /// its start, len to its length (0 at the end of s) and token to its value. line is not
    /// needed by these lexers.
    /// </summary>
    public virtual int ParseText(int state, int line, string s, ref int pos, ref int len, ref int token)
    {
      source = s;
      State = state;
      int end = 0, tokenPos = 0, style = 0;
      ParseToken((GetLexerState(state) ?? GetLexerState(DefaultState)).Proc, ref pos, ref token, ref end,
        ref tokenPos, ref style, ref state);
      pos = tokenPos;
      len = end - tokenPos;
      return state;
    }

    /// <summary>
    /// Sets the token stream to line, column pos, lexer state
    /// </summary>
    public void Reset(int line, int pos, int state)
    {
      this.line = line;
      tokenEnd = pos;
      State = state;
      Eof = false;
      Token = 0;
      TokenPosition = new Point(pos, line);
      prevPosition = TokenPosition;
    }

    /// <summary>
    /// Moves to the next token of Strings
    /// </summary>
    public void MoveNext()
    {
      prevPosition = new Point(tokenEnd, line);
      while (line < Strings.Count)
      {
        source = Strings[line];
        int pos = tokenEnd, token = 0, end = 0, tokenPos = 0, style = 0, state = State;
        ParseToken((GetLexerState(state) ?? GetLexerState(DefaultState)).Proc, ref pos, ref token, ref end,
          ref tokenPos, ref style, ref state);
        State = state;
        if (tokenPos < source.Length)
        {
          Token = token;
          TokenPosition = new Point(tokenPos, line);
          tokenEnd = end;
          return;
        }
        line++;
        tokenEnd = 0;
      }
      Token = 0;
      Eof = true;
    }

    /// <summary>
    /// Parses all of Strings into SyntaxTree
    /// </summary>
    public virtual void ReparseText()
    {
      SyntaxTree.Clear();
      Reset(0, 0, DefaultState);
      MoveNext();
      while (!Eof)
        ParseBody();
    }

    /// <summary>
    /// Parses the tokens that belong to SyntaxTree.Current
    /// </summary>
    /// <returns>Positive if it has been parsed</returns>
    protected virtual bool ParseBody()
    {
      while (!Eof)
        MoveNext();
      return true;
    }

    /// <summary>
    /// Adds node to SyntaxTree.Current
    /// </summary>
    protected void AddNode(ISyntaxNode node)
    {
      SyntaxTree.Current.AddChild(node);
    }

    /// <summary>
    /// Innermost node whose range holds position
    /// </summary>
    public ISyntaxNode GetNodeAt(Point position)
    {
      ISyntaxNode node = SyntaxTree.Root;
      for (bool found = true; found;)
      {
        found = false;
        foreach (ISyntaxNode child in node.ChildList)
        {
          if (child.Range.Contains(position))
          {
            node = child;
            found = true;
            break;
          }
        }
      }
      return node;
    }

    /// <summary>
    /// Parses again the block at position; false if the parser has no blocks to reparse
    /// </summary>
    public virtual bool ReparseBlock(Point position)
    {
      return false;
    }

    /// <summary>
    /// Parses the block at position again (else all of Strings) and finds the node there. text
    /// is not needed: the parser reads Strings.
    /// </summary>
    public virtual bool ReparseBlock(ref Point position, string text, out ISyntaxNode node,
      CodeCompletionType completionType)
    {
      if (!ReparseBlock(position))
        ReparseText();
      node = GetNodeAt(position);
      return node != null;
    }

    /// <summary>
    /// Fills e.Members with the names declared around position that start with text (for
    /// ParameterInfo: that equal text). Runs in the caller's thread; textData is not needed.
    /// </summary>
    public virtual void CodeCompletion(string text, short[] textData, Point position,
      bool useThread, CodeCompletionArgs e)
    {
      ISyntaxNode node;
      if (e == null || !ReparseBlock(ref position, text, out node, e.CompletionType))
        return;
      text = text ?? string.Empty;
      e.Members = (e.CompletionType == CodeCompletionType.ParameterInfo) ? CreateParameterInfo() : new ParameterInfo();
      for (; node != null; node = node.Parent)
      {
        foreach (ISyntaxNode child in node.ChildList)
        {
          bool match = (e.CompletionType == CodeCompletionType.ParameterInfo) ? child.Name == text : child.Name.StartsWith(text);
          if (match && child.Name != string.Empty && !e.Members.Exists(m => m.Name == child.Name))
            e.Members.AddMember(child.Name);
        }
      }
    }

    /// <summary>
    /// List for parameter info completion
    /// </summary>
    protected virtual ParameterInfo CreateParameterInfo()
    {
      return new ParameterInfo();
    }

    /// <summary>
    /// Type of code completion that typing ch starts
    /// </summary>
    public virtual CodeCompletionType GetCompletionType(char ch)
    {
      return CodeCompletionType.None;
    }
  }
}
