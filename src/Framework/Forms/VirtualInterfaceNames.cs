using System;
using System.Threading;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A name that the virtual interface accepts, with the card that owns it (empty for the main
    /// form) and the kinds of access it supports.
    /// </summary>
    public class ValidVirtualInterfaceName
    {
        public ValidVirtualInterfaceName(string card, string name, VirtualInterfaceType interfaceType)
        {
            Card = card;
            Name = name;
            InterfaceType = interfaceType;
        }

        public string Card { get; }

        public string Name { get; }

        public VirtualInterfaceType InterfaceType { get; }
    }

    /// <summary>
    /// One registered part of a dotted virtual interface name. Level 0 parts start a name, level
    /// 1..3 parts may follow a part with CanFollowed set; special names stand alone.
    /// </summary>
    public class VirtualInterfaceRegisteredName
    {
        public VirtualInterfaceRegisteredName(string name, int level, bool canFollowed, bool extended, bool specialName)
        {
            Name = name;
            Level = level;
            CanFollowed = canFollowed;
            Extended = extended;
            SpecialName = specialName;
        }

        public string Name { get; }

        public int Level { get; }

        public bool CanFollowed { get; }

        public bool Extended { get; }

        public bool SpecialName { get; }

        /// <summary>
        /// Set when the part was part of at least one accepted name.
        /// </summary>
        public bool Used { get; set; }
    }

    /// <summary>
    /// A call queued for the UI thread by a remoting thread; Event is set once it has run.
    /// </summary>
    public class RemotingInvokeListEntry
    {
        public RemotingInvokeListEntry(Delegate methode)
        {
            Delegate = methode;
            Event = new ManualResetEvent(false);
        }

        public Delegate Delegate { get; }

        public object Result { get; set; }

        public Exception Exception { get; set; }

        public ManualResetEvent Event { get; }
    }

    /// <summary>
    /// Thrown when a virtual interface name is defined nowhere.
    /// </summary>
    [Serializable]
    public class NameNotDefinedException : Exception
    {
        public NameNotDefinedException(string message) : base(message)
        {
        }

        // Lets the exception cross a remoting channel to the caller.
        protected NameNotDefinedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
