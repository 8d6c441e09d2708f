// Plain stand-in for the outside VelneNo syntax-editor library: the html and JavaScript parsers.
namespace VelneNo.Syntax.Parsers
{
  using System;
  using System.Drawing;

  using VelneNo.Syntax;
  using VelneNo.Syntax.CodeCompletion;

  /// <summary>
  /// Parses html into a tree of tags (node type 1) with their attributes.
  /// Lexer states: 0 text, 1 inside a tag, 2 comment. Tokens: 1 text, 2 name, 3 '&lt;',
  /// 4 '&gt;', 5 '&lt;/', 6 '/&gt;', 7 '=', 8 quoted value, 9 comment.
  /// </summary>
  public class HtmlParser : SyntaxParser
  {
    private static readonly string[] emptyTags = { "area", "base", "br", "col", "hr", "img", "input", "link", "meta", "param" };

    protected override void InitLexer()
    {
      AddLexerState(0, LexTag);
      AddLexerState(1, LexTag);
      AddLexerState(2, LexComment);
    }

    /// <summary>
    /// Lexes text and tags
    /// </summary>
    /// <returns>Found token value</returns>
    protected virtual int LexTag()
    {
      char ch = source[currentPos];
      if (State == 0)
      {
        if (ch != '<')
        {
          while (currentPos < source.Length && source[currentPos] != '<')
            currentPos++;
          return 1;
        }
        if (string.CompareOrdinal(source, currentPos, "<!--", 0, 4) == 0)
        {
          currentPos += 4;
          State = 2;
          return LexComment();
        }
        bool close = currentPos + 1 < source.Length && source[currentPos + 1] == '/';
        currentPos += close ? 2 : 1;
        State = 1;
        return close ? 5 : 3;
      }
      if (ch == '>' || (ch == '/' && currentPos + 1 < source.Length && source[currentPos + 1] == '>'))
      {
        currentPos += (ch == '>') ? 1 : 2;
        State = 0;
        return (ch == '>') ? 4 : 6;
      }
      if (ch == '=')
      {
        currentPos++;
        return 7;
      }
      if (ch == '"' || ch == '\'')
      {
        int end = source.IndexOf(ch, currentPos + 1);
        currentPos = (end < 0) ? source.Length : end + 1;
        return 8;
      }
      do
        currentPos++;
      while (currentPos < source.Length && !char.IsWhiteSpace(source[currentPos]) && "<>/=\"'".IndexOf(source[currentPos]) < 0);
      return 2;
    }

    protected virtual int LexComment()
    {
      int end = source.IndexOf("-->", currentPos, StringComparison.Ordinal);
      if (end < 0)
        currentPos = source.Length;
      else
      {
        currentPos = end + 3;
        State = 0;
      }
      return 9;
    }

    /// <summary>
    /// Parses the tag at the current '&lt;' token into node: name, attributes and body
    /// </summary>
    protected virtual void ParseTag(ISyntaxNode node)
    {
      MoveNext();
      if (Token == 2)
      {
        node.Name = TokenText;
        MoveNext();
      }
      while (!Eof && Token != 4 && Token != 6)
      {
        if (Token != 2)
        {
          MoveNext();
          continue;
        }
        Point pos = TokenPosition;
        string name = TokenText;
        string value = null;
        MoveNext();
        if (Token == 7)
        {
          MoveNext();
          if (Token == 2 || Token == 8)
          {
            value = TokenText.Trim('"', '\'');
            MoveNext();
          }
        }
        node.AddAttribute(new SyntaxAttribute(pos, name, value));
      }
      bool body = Token == 4 && !node.Name.StartsWith("!") && Array.IndexOf(emptyTags, node.Name.ToLowerInvariant()) < 0;
      MoveNext();
      node.Range.EndPoint = prevPosition;
      if (body)
      {
        ISyntaxNode parent = SyntaxTree.Current;
        SyntaxTree.Current = node;
        ParseBody();
        SyntaxTree.Current = parent;
      }
    }

    /// <summary>
    /// Parses the content of SyntaxTree.Current up to and with its closing tag. A closing tag
    /// of another name ends the node unclosed and is left to its parent.
    /// </summary>
    protected override bool ParseBody()
    {
      ISyntaxNode node = SyntaxTree.Current;
      while (!Eof)
      {
        if (Token == 3)
        {
          ISyntaxNode child = new SyntaxNode(TokenPosition, string.Empty, 1, SyntaxNodeOptions.Outlining);
          AddNode(child);
          ParseTag(child);
        }
        else if (Token == 5)
        {
          Point pos = TokenPosition;
          MoveNext();
          string name = (Token == 2) ? TokenText : string.Empty;
          if (node != SyntaxTree.Root && string.Compare(name, node.Name, true) != 0)
          {
            Reset(pos.Y, pos.X, 0);
            MoveNext();
            break;
          }
          while (!Eof && Token != 4)
            MoveNext();
          MoveNext();
          if (node != SyntaxTree.Root)
          {
            node.Range.EndPoint = prevPosition;
            return true;
          }
        }
        else
          MoveNext();
      }
      if (node != SyntaxTree.Root)
      {
        node.Range.EndPoint = prevPosition;
        if ((Options & SyntaxOptions.SyntaxErrors) != 0)
          node.AddError(new SyntaxError(node.Position, node.Name, "</" + node.Name + "> expected"));
      }
      return true;
    }

    public override CodeCompletionType GetCompletionType(char ch)
    {
      return (ch == '<') ? CodeCompletionType.ListMembers : base.GetCompletionType(ch);
    }
  }

  /// <summary>
  /// Parses JavaScript into functions (node type 1, named or not), other blocks (2) and
  /// declared variables (3). Tokens: 1 identifier, 2 keyword, 3 number, 4 string, 5 comment,
  /// 6 symbol, 7 name declared by function/var/let/const.
  /// </summary>
  public class JavaScriptParser : SyntaxParser
  {
    private static readonly string[] keywords =
    {
      "break", "case", "catch", "const", "continue", "default", "delete", "do", "else", "false",
      "finally", "for", "function", "if", "in", "instanceof", "let", "new", "null", "return",
      "switch", "this", "throw", "true", "try", "typeof", "var", "void", "while", "with"
    };

    /// <summary>
    /// Lexer state of code
    /// </summary>
    protected int stateNormal = 0;
    /// <summary>
    /// Lexer state after a declaring keyword: the next identifier is the declared name
    /// </summary>
    protected int stateDefine = 1;
    /// <summary>
    /// Lexer state inside a /* */ comment
    /// </summary>
    protected int stateComment = 2;

    public JavaScriptParser()
    {
      DefaultState = stateNormal;
    }

    protected override void InitLexer()
    {
      AddLexerState(stateNormal, LexSymbol);
      AddLexerState(stateDefine, LexSymbol);
      AddLexerState(stateComment, LexComment);
    }

    public override void ResetOptions()
    {
      Options = SyntaxOptions.Outline | SyntaxOptions.CodeCompletion | SyntaxOptions.SyntaxErrors;
    }

    /// <summary>
    /// Lexes one token of code
    /// </summary>
    /// <returns>Found token value</returns>
    protected virtual int LexSymbol()
    {
      char ch = source[currentPos];
      char next = (currentPos + 1 < source.Length) ? source[currentPos + 1] : '\0';
      int start = currentPos;
      bool define = State == stateDefine;
      State = stateNormal;
      if (ch == '/' && next == '/')
      {
        currentPos = source.Length;
        return 5;
      }
      if (ch == '/' && next == '*')
      {
        currentPos += 2;
        State = stateComment;
        return LexComment();
      }
      if (ch == '"' || ch == '\'')
      {
        do
          currentPos += (source[currentPos] == '\\') ? 2 : 1;
        while (currentPos < source.Length && source[currentPos] != ch);
        currentPos = Math.Min(currentPos + 1, source.Length);
        return 4;
      }
      if (char.IsDigit(ch))
      {
        while (currentPos < source.Length && (char.IsLetterOrDigit(source[currentPos]) || source[currentPos] == '.'))
          currentPos++;
        return 3;
      }
      if (char.IsLetter(ch) || ch == '_' || ch == '$')
      {
        while (currentPos < source.Length && (char.IsLetterOrDigit(source[currentPos]) || source[currentPos] == '_' || source[currentPos] == '$'))
          currentPos++;
        string word = source.Substring(start, currentPos - start);
        if (Array.IndexOf(keywords, word) < 0)
          return define ? 7 : 1;
        if (word == "function" || word == "var" || word == "let" || word == "const")
          State = stateDefine;
        return 2;
      }
      currentPos++;
      return 6;
    }

    protected virtual int LexComment()
    {
      int end = source.IndexOf("*/", currentPos, StringComparison.Ordinal);
      if (end < 0)
        currentPos = source.Length;
      else
      {
        currentPos = end + 2;
        State = stateNormal;
      }
      return 5;
    }

    /// <summary>
    /// Parses the code of SyntaxTree.Current up to and with its closing '}'
    /// </summary>
    protected override bool ParseBody()
    {
      ISyntaxNode node = SyntaxTree.Current;
      ISyntaxNode function = null;
      while (!Eof)
      {
        if (Token == 2 && TokenText == "function")
        {
          function = new SyntaxNode(TokenPosition, string.Empty, 1, SyntaxNodeOptions.Outlining);
          AddNode(function);
          MoveNext();
          if (Token == 7)
          {
            function.Name = TokenText;
            MoveNext();
          }
        }
        else if (Token == 7)
        {
          AddNode(new SyntaxNode(TokenPosition, TokenText, 3));
          MoveNext();
        }
        else if (Token == 6 && TokenText == "{")
        {
          ISyntaxNode block = function ?? new SyntaxNode(TokenPosition, string.Empty, 2, SyntaxNodeOptions.Outlining);
          if (function == null)
            AddNode(block);
          function = null;
          SyntaxTree.Current = block;
          MoveNext();
          ParseBody();
          SyntaxTree.Current = node;
        }
        else if (Token == 6 && TokenText == "}" && node != SyntaxTree.Root)
        {
          MoveNext();
          node.Range.EndPoint = prevPosition;
          return true;
        }
        else
          MoveNext();
      }
      if (node != SyntaxTree.Root)
      {
        node.Range.EndPoint = prevPosition;
        if ((Options & SyntaxOptions.SyntaxErrors) != 0)
          node.AddError(new SyntaxError(node.Position, node.Name, "'}' expected"));
      }
      return true;
    }

    /// <summary>
    /// Parameter info of JavaScript functions
    /// </summary>
    protected override ParameterInfo CreateParameterInfo()
    {
      return new JsParameterInfo();
    }
  }

  /// <summary>
  /// List member of JavaScript code completion; shown as name() unless it is a property
  /// </summary>
  public class JsListMember : ListMember
  {
    private readonly bool isProperty;

    public JsListMember(ParameterInfo owner, bool isProperty)
      : base(owner)
    {
      this.isProperty = isProperty;
    }

    public override string Text
    {
      get { return isProperty ? Name : Name + "()"; }
    }
  }
}
