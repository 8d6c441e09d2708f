// Plain stand-in for the outside VelneNo syntax-editor library: code completion types.
namespace VelneNo.Syntax
{
  using System;
  using System.Collections.Generic;

  public enum CodeCompletionType
  {
    None,
    ListMembers,
    ParameterInfo
  }

  /// <summary>
  /// Asks a parser for code completion; the parser puts the found members into Members
  /// </summary>
  public class CodeCompletionArgs : EventArgs
  {
    public CodeCompletionType CompletionType { get; set; }
    public ParameterInfo Members { get; set; }
  }

  /// <summary>
  /// One entry of a completion list
  /// </summary>
  public interface IListMember
  {
    string Name { get; set; }
    /// <summary>
    /// Text shown in the list
    /// </summary>
    string Text { get; }
  }

  public class ListMember : IListMember
  {
    public ListMember(ParameterInfo owner)
    {
      Owner = owner;
    }

    public ParameterInfo Owner { get; private set; }
    public string Name { get; set; }
    public virtual string Text { get { return Name; } }
  }

  /// <summary>
  /// List of members offered by code completion
  /// </summary>
  public class ParameterInfo : List<IListMember>
  {
    /// <summary>
    /// Create parameter info member; null makes AddMember create a ListMember
    /// </summary>
    public virtual IListMember CreateListMember()
    {
      return null;
    }

    public IListMember AddMember(string name)
    {
      IListMember member = CreateListMember() ?? new ListMember(this);
      member.Name = name;
      Add(member);
      return member;
    }
  }
}
