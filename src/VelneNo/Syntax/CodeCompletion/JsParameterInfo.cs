namespace VelneNo.Syntax.CodeCompletion
{
  using System.Collections.Generic;

  using VelneNo.Syntax;
  using VelneNo.Syntax.Parsers;

  public class JsParameterInfo : ParameterInfo
  {
    #region Methods (1) 

    //Public Methods (1) 

    /// <summary>
    /// Create parameter info member
    /// </summary>
    /// <returns>List view item with parameter info</returns>
    /// <remarks>If returns null - default listmember is created by caller</remarks>
    public override IListMember CreateListMember()
    {
      // Always supplies a JsListMember, so the caller never falls back to its default list member
      // for this parameter info.
      return new JsListMember(this, false);
    }
    #endregion Methods 
  }
}
