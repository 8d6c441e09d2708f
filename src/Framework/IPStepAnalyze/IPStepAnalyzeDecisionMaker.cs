using System;
using System.Collections.Generic;
using System.Text;

using System.Xml.Serialization;

namespace LORREVEX.Framework.IPStepAnalyze
{
    public class MethodeDefinition : Block
    {
        /// <summary>
        /// The name is cut from the header's code at the first '(' and then at the first ':', so it
        /// keeps all header text before either mark. For a header whose code is "Foo(a: X): Y", the
        /// '(' split gives "Foo" and the ':' split leaves it unchanged.
        /// </summary>
        public string GetName()
        {
            return GetHeaderNodes().GetCode().Split('(')[0].Split(':')[0];
        }
        /// <summary>
        /// Collects the leading child nodes in order and stops at the first Declaration or Block,
        /// so nothing after the header is included. The result is empty when the first child is
        /// already a Declaration or Block.
        /// </summary>
        public Nodes GetHeaderNodes()
        {
            Nodes retVal = new Nodes();
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                if (ipStepNode is Declaration || ipStepNode is Block)
                    break;
                // header
                retVal.Add(ipStepNode);
            }
            return retVal;
        }
        public Block GetBlock()
        {
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                // The Declaration check skips declaration sections that also match Block, so the
                // first plain Block is treated as the body.
                if (ipStepNode is Block && !(ipStepNode is Declaration))
                {
                    return (Block)ipStepNode;
                }
            }
            // A new empty Block is returned when none is found, so callers never get null.
            return new Block();
        }
        /// <summary>
        /// Only the first VariableDeclaration child is returned, and an empty one is returned when
        /// there is none.
        /// </summary>
        public VariableDeclaration GetVaraibles()
        {
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                if (ipStepNode is VariableDeclaration)
                {
                    return (VariableDeclaration)ipStepNode;
                }
            }
            return new VariableDeclaration();
        }
        /// <summary>
        /// Only the first ConstDeclaration child is returned, and an empty one is returned when
        /// there is none.
        /// </summary>
        public ConstDeclaration GetConst()
        {
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                if (ipStepNode is ConstDeclaration)
                {
                    return (ConstDeclaration)ipStepNode;
                }
            }
            return new ConstDeclaration();
        }
    }
    public class NewLineComment : Comment
    {
    }
    public class Nodes: List<IpStepNode>, IXmlSerializable
    {
        /// <summary>
        /// This is the identity formatter that the shorter GetCode overloads pass as the default
        /// delegate.
        /// </summary>
        public static string FormatCode(IpStepNode node, string code)
        {
            return code;
        }
        public string GetCode()
        {
            return GetCode(false, false, FormatCode);
        }
        public string GetCode(bool ignoreComments)
        {
            return GetCode(ignoreComments, false, FormatCode);
        }
        /// <summary>
        /// Builds the source text of all nodes in list order. Each node's ToCode receives the same
        /// flags and delegate, so nested nodes follow the same settings.
        /// </summary>
        public string GetCode(bool ignoreComments, bool ignoreMethodeParameter, FormatCodeDelegate formatCode)
        {
            StringBuilder retVal = new StringBuilder();
            foreach (IpStepNode node in this)
            {
                // Comment nodes are dropped only when ignoreComments is true; every other node is
                // always emitted.
                if (!ignoreComments || !(node is Comment))
                {
                    // A single space is inserted only when the text built so far does not already
                    // end in one. Joining "a", "b " and "c" gives "a b c" rather than "a b  c".
                    if (retVal.Length > 0)
                    {
                        if (retVal[retVal.Length - 1] != ' ')
                        {
                            retVal.Append(' ');
                        }
                    }
                    retVal.Append(node.ToCode(ignoreComments, ignoreMethodeParameter, formatCode));
                }
            }
            return retVal.ToString();
        }

        #region IXmlSerializable implementation
        /// <summary>
        /// Consumes the list's own start element, then reads one child node per element until the
        /// reader is no longer on an element. The matching end element of the list is left for the
        /// caller.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            while (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // The element name selects which node subtype to build, and an unrecognised name
                // throws.
                System.Reflection.ConstructorInfo constructorInfo = IpStepNode.GetSubTypeConstructorInfo(reader.Name);
                if (constructorInfo == null)
                {
                    throw new Exception("Invalid type");
                }
                // Each subtype is built through its parameterless constructor before its content
                // is read.
                IpStepNode ipNode = (IpStepNode)constructorInfo.Invoke(new object[] { });
                // An empty element has no content or end tag, so it is skipped as a whole.
                // Otherwise the node reads its own content and this method then consumes the end
                // tag.
                if (reader.IsEmptyElement)
                {
                    // no content
                    reader.Skip();
                }
                else
                {
                    ipNode.ReadXml(reader);
                    reader.ReadEndElement();
                }
                this.Add(ipNode);
            }
        }
        /// <summary>
        /// Returns an empty schema object rather than null.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return new System.Xml.Schema.XmlSchema();
        }
        public void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        #endregion
    }
    public class Parameter : Block
    {
    }
    public class ParameterDeclaration : Declaration
    {
    }
    public class Procedure : Methode
    {
    }
    public class ProcedureDefinition : MethodeDefinition
    {
    }
    public class Repeat : Block
    {
        /// <summary>
        /// Returns the children of the first Until node, or an empty list when there is none.
        /// </summary>
        public Nodes GetConditionNodes()
        {
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                if (ipStepNode is Until)
                    return ipStepNode.GetNodes();
            }
            return new Nodes();
        }
        /// <summary>
        /// Returns the nodes that come before the first Until node; if there is no Until, all
        /// children are returned.
        /// </summary>
        public Nodes GetBlockNodes()
        {
            Nodes retVal = new Nodes();
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                // until found
                if (ipStepNode is Until)
                    break;
                retVal.Add(ipStepNode);
            }
            return retVal;
        }
    }
    /// <summary>
    /// Acts as the top of the tree, from which the IpStep and the Library nodes are looked up among
    /// its direct children only.
    /// </summary>
    public class RootNode : IpStepNode
    {
        public IpStep GetIpStep()
        {
            foreach (IpStepNode node in GetNodes())
            {
                if (node is IpStep)
                {
                    return (IpStep)node;
                }
            }
            // A new empty IpStep is returned when none is found, so callers never get null.
            return new IpStep();
        }
        /// <summary>
        /// Returns every Library child in its original order, not only the first one.
        /// </summary>
        public Nodes GetLibraries()
        {
            Nodes retVal = new Nodes();
            foreach (IpStepNode node in GetNodes())
            {
                if (node is Library)
                {
                    retVal.Add(node);
                }
            }
            return retVal;
        }
    }
    public class SpecialBlockComment : IpStepNode
    {
    }
    public class SpecialBlockCommentDescription : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentFunction : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentInput : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentLibrary : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentLine : IpStepNode
    {
    }
    public class SpecialBlockCommentOutput : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentParameter : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentParameterItem : IpStepNode
    {
    }
    public class SpecialBlockCommentParameterLine : IpStepNode
    {
    }
    public class SpecialBlockCommentProcedure : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentProject : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentResult : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentRevision : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentStep : SpecialBlockPart
    {
    }
    public class SpecialBlockCommentUnknownPart : SpecialBlockPart
    {
    }
    /// <summary>
    /// These empty subclasses add no members and differ only by type, which the getters in this
    /// file test with is.
    /// </summary>
    public class SpecialBlockPart : IpStepNode
    {
    }
    public class SpecialComment : Comment
    {
    }
    public class SpecialEndOfLineComment : SpecialComment
    {
    }
    public class SpecialNewLineComment : SpecialComment
    {
    }
    public class StaticDeclaration : Declaration
    {
    }
    public class StepBlock : Block
    {
    }
    public class Then : IpStepNode
    {
    }
    public class To : IpStepNode
    {
    }
    public class Until : IpStepNode
    {
    }
    public class Uses : Block
    {
    }
    public class VariableDeclaration : Declaration
    {
    }
    public class While : Code
    {
        /// <summary>
        /// Collects the nodes before the first WhileDo as the loop condition. If there is no
        /// WhileDo, every child counts as the condition.
        /// </summary>
        public Nodes GetConditionNodes()
        {
            Nodes retVal = new Nodes();
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                if (ipStepNode is WhileDo)
                    break;
                retVal.Add(ipStepNode);
            }

            return retVal;
        }
        public WhileDo GetDo()
        {
            foreach (IpStepNode ipStepNode in GetNodes())
            {
                if (ipStepNode is WhileDo)
                {
                    return (WhileDo)ipStepNode;
                }
            }
            // A new empty WhileDo is returned when none is found, so callers never get null.
            return new WhileDo();
        }
    }
    public class WhileDo : IpStepNode
    {
    }
}
