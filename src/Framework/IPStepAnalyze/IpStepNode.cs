using System;
using System.Reflection;
using System.Xml;

namespace LORREVEX.Framework.IPStepAnalyze
{
    /// <summary>
    /// A node of the IP step parse tree, read from XML: the element name is the node type, text
    /// content is the node's own code and child elements are its nodes, e.g.
    /// &lt;Code&gt;&lt;Identifier&gt;x&lt;/Identifier&gt;...&lt;/Code&gt;.
    /// </summary>
    public class IpStepNode
    {
        private readonly Nodes nodes = new Nodes();

        /// <summary>
        /// The node's own code text; empty for a node made only of child nodes.
        /// </summary>
        public string Text { get; set; } = string.Empty;

        public Nodes GetNodes()
        {
            return nodes;
        }

        /// <summary>
        /// The parameterless constructor of the node type with this name in this namespace, or
        /// null when there is no such node type.
        /// </summary>
        public static ConstructorInfo GetSubTypeConstructorInfo(string name)
        {
            Type type = typeof(IpStepNode).Assembly.GetType(typeof(IpStepNode).Namespace + "." + name);
            if (type == null || !typeof(IpStepNode).IsAssignableFrom(type))
                return null;
            return type.GetConstructor(Type.EmptyTypes);
        }

        /// <summary>
        /// Reads the node from its start element up to (not including) its end tag. The reader
        /// must ignore whitespace between elements.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Nodes.ReadXml consumes the start tag and the child elements.
            nodes.ReadXml(reader);
            if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                Text = reader.ReadContentAsString();
        }

        /// <summary>
        /// The node's code followed by the code of its nodes, passed through formatCode.
        /// </summary>
        public virtual string ToCode(bool ignoreComments, bool ignoreMethodeParameter, FormatCodeDelegate formatCode)
        {
            return formatCode(this, JoinCode(Text, nodes.GetCode(ignoreComments, ignoreMethodeParameter, formatCode)));
        }

        protected static string JoinCode(string first, string second)
        {
            if (first.Length == 0 || second.Length == 0 || first.EndsWith(" "))
                return first + second;
            return first + " " + second;
        }
    }

    public class Block : IpStepNode
    {
    }

    public class Declaration : Block
    {
    }

    public class ConstDeclaration : Declaration
    {
    }

    public class Comment : IpStepNode
    {
    }

    public class Code : IpStepNode
    {
    }

    /// <summary>
    /// A method; with ignoreMethodeParameter its Parameter nodes are left out of the code.
    /// </summary>
    public class Methode : Block
    {
        public override string ToCode(bool ignoreComments, bool ignoreMethodeParameter, FormatCodeDelegate formatCode)
        {
            if (!ignoreMethodeParameter)
                return base.ToCode(ignoreComments, ignoreMethodeParameter, formatCode);
            Nodes withoutParameters = new Nodes();
            withoutParameters.AddRange(GetNodes().FindAll(node => !(node is Parameter)));
            return formatCode(this, JoinCode(Text, withoutParameters.GetCode(ignoreComments, ignoreMethodeParameter, formatCode)));
        }
    }

    public class IpStep : Block
    {
    }

    public class Library : Block
    {
    }
}
