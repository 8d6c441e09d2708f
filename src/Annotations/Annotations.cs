using System;

namespace LORREVEX.Annotations
{
  /// <summary>
  /// IS_TRUE is 0, so an unset value of this type means "is true".
  /// </summary>
  public enum AssertionConditionType
  {
    IS_TRUE = 0, // Conditional expression is true
    IS_FALSE = 1, // Conditional expression is false
    IS_NULL = 2, // Conditional reference is null
    IS_NOT_NULL = 3 // Conditional reference is not null
  }

  /// <summary>Specifies types of implicit use of program entities (such as classes and class members).</summary>
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>Only entity marked with attribute considered used.</summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    /// <summary>Indicates implicit usage through access to the entity (e.g. read-only field is used).</summary>
    Access = 1,
    /// <summary>Indicates implicit usage through assignment (e.g. auto-property has no accessors, but it has a public setter, wgicj is used somwhere in the code).</summary>
    Assign = 2,
    /// <summary>Indicates that class instantiation will directly call constructor with certain signature.</summary>
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>Indicates that each instantiation will call any of class constructors (even implicit).</summary>
    InstantiatedNoFixedConstructorSignature = 8
  }

  /// <summary>Specifies kind of collection access indicated by the attribute target.</summary>
  [Flags]
  public enum CollectionAccessType
  {
    /// <summary>No data accessed.</summary>
    None = 0,
    /// <summary>Indicates a single item is read from collection.</summary>
    Read = 1,
    /// <summary>Indicates collection content is modified.</summary>
    ModifyExistingContent = 2,
    /// <summary>Indicates a new collection is created, content of existing collection is not changed.</summary>
    UpdatedContent = 6
  }

  /// <summary>Specifies what is considered used when implicit usage of type is detected (e.g. attribute on a type).</summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Default refers to Itself, which is declared below it; enum members may reference later ones,
    /// so Default is 1. WithMembers is Itself | Members (1 | 2 = 3).
    /// </summary>
    Default = Itself,
    /// <summary>Type (class/struct/enum/interface) is used.</summary>
    Itself = 1,
    /// <summary>Members are also considered used.</summary>
    Members = 2,
    /// <summary>Entire type including all its members are considered used.</summary>
    WithMembers = 3
  }
}
