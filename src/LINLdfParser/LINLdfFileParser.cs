/*
 * Scans the text once, character by character, collecting the current statement in a StringBuilder
 * and keeping a stack of the enclosing blocks. A ';' or '}' flushes the buffered text through
 * AddStatement, and a '{' turns it into a new block node. Whitespace and comments only set a flag,
 * which becomes a single space when the next token is appended. A running line count is used only
 * in the messages of the exceptions thrown for malformed input.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LINLdfParser
{
    /// <summary>
    /// One statement of an LDF file: Value is the text before ';' or '{', Nodes the statements
    /// inside the braces that follow it.
    /// </summary>
    public class LINLdfFileParserNode
    {
        public LINLdfFileParserNode(string value)
        {
            Value = value;
            Nodes = new List<LINLdfFileParserNode>();
        }

        public string Value { get; }

        public List<LINLdfFileParserNode> Nodes { get; }
    }

    /// <summary>
    /// Splits the text of an LDF file into a tree of statements. Comments ("//", "/* */") are
    /// dropped, quoted strings are kept as written, runs of white space become one space, and the
    /// spaces around ':', ',' and '=' are removed, so "LIN_speed = 19.2 kbps;" arrives as
    /// "LIN_speed=19.2 kbps" and "Master: M, 5 ms, 0.1 ms;" as "Master:M,5 ms,0.1 ms".
    /// </summary>
    public static class LINLdfFileParser
    {
        public static LINLdfFileParserNode Parse(string content)
        {
            // The root has an empty Value and holds the top-level statements.
            LINLdfFileParserNode root = new LINLdfFileParserNode(string.Empty);
            // Push on '{' and pop on '}'; any entries left at the end mean an unclosed block.
            Stack<LINLdfFileParserNode> parents = new Stack<LINLdfFileParserNode>();
            LINLdfFileParserNode current = root;
            StringBuilder statement = new StringBuilder();
            // The flag is consumed only when a token is appended, so leading and trailing
            // whitespace never reaches a statement.
            bool pendingSpace = false;
            int line = 1;

            for (int i = 0; i < content.Length; i++)
            {
                char c = content[i];
                // '\0' past the end keeps a final '/' from matching either comment start.
                char next = i + 1 < content.Length ? content[i + 1] : '\0';

                if (c == '\n')
                    line++;

                if (c == '/' && next == '/')
                {
                    while (i < content.Length && content[i] != '\n')
                        i++;
                    // The skip loop stops on the '\n' and the for increment steps past it, so the
                    // newline check above never sees it and the line is counted here.
                    line++;
                    pendingSpace = true;
                }
                else if (c == '/' && next == '*')
                {
                    int end = content.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0)
                        throw new Exception("Unterminated comment in line " + line);
                    line += CountLines(content, i, end);
                    i = end + 1;
                    pendingSpace = true;
                }
                else if (char.IsWhiteSpace(c))
                {
                    pendingSpace = true;
                }
                else if (c == ';')
                {
                    // An empty buffer adds nothing, so ";;" creates no empty statements.
                    AddStatement(current, statement);
                    pendingSpace = false;
                }
                else if (c == '{')
                {
                    // The buffered text becomes the block header; a bare '{' yields a block with
                    // an empty Value.
                    LINLdfFileParserNode block = new LINLdfFileParserNode(statement.ToString());
                    statement.Clear();
                    current.Nodes.Add(block);
                    parents.Push(current);
                    current = block;
                    pendingSpace = false;
                }
                else if (c == '}')
                {
                    if (parents.Count == 0)
                        throw new Exception("Unexpected '}' in line " + line);
                    // Text before '}' without a ';' still becomes a statement, so "a { b }" gives
                    // block "a" with child "b".
                    AddStatement(current, statement);
                    current = parents.Pop();
                    pendingSpace = false;
                }
                else
                {
                    string token = c.ToString();
                    if (c == '"')
                    {
                        // There is no escape handling: the next quote ends the string. The whole
                        // literal, including its quotes, spaces, braces and semicolons, is
                        // appended as one token.
                        int end = content.IndexOf('"', i + 1);
                        if (end < 0)
                            throw new Exception("Unterminated string in line " + line);
                        token = content.Substring(i, end - i + 1);
                        line += CountLines(content, i, end);
                        i = end;
                    }

                    // A space is inserted only between two tokens that are not separators, so "a
                    // b" becomes "a b" while "a , b" becomes "a,b".
                    if (pendingSpace && statement.Length > 0 && !IsSeparator(statement[statement.Length - 1]) && !IsSeparator(c))
                        statement.Append(' ');
                    statement.Append(token);
                    pendingSpace = false;
                }
            }

            if (parents.Count > 0)
                throw new Exception("Missing '}' at the end of block: " + current.Value);

            // Trailing text without a final ';' becomes the last statement of the root.
            AddStatement(current, statement);
            return root;
        }

        private static void AddStatement(LINLdfFileParserNode parent, StringBuilder statement)
        {
            if (statement.Length > 0)
                parent.Nodes.Add(new LINLdfFileParserNode(statement.ToString()));
            statement.Clear();
        }

        /// <summary>
        /// Counts the '\n' characters in the half-open range [start, end).
        /// </summary>
        private static int CountLines(string content, int start, int end)
        {
            int count = 0;
            for (int i = start; i < end; i++)
                if (content[i] == '\n')
                    count++;
            return count;
        }

        private static bool IsSeparator(char c)
        {
            return c == ':' || c == ',' || c == '=';
        }
    }
}
