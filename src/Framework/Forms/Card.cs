using System;
using System.Collections.Generic;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A dock window with settings (CardParameter) and its own virtual interface names. The main
    /// form routes "CardName.Name" or plain names to the cards, first with query = true to count
    /// the owners, then once with query = false to the single owner.
    /// </summary>
    public class Card : DockForm
    {
        private readonly List<VirtualInterfaceRegisteredName> registeredNames = new List<VirtualInterfaceRegisteredName>();

        public Card()
        {
        }

        public Card(Logger.Logger logger, Trace trace, string instanceName, CardParameter cardParameter)
        {
            Logger = logger;
            Trace = trace;
            InstanceName = instanceName;
            CardParameter = cardParameter;
            Text = instanceName;
            TabText = instanceName;
        }

        public Logger.Logger Logger { get; }

        public Trace Trace { get; }

        public string InstanceName { get; }

        public CardParameter CardParameter { get; }

        /// <summary>
        /// Cards of one type exist once per line, so the default name tells them apart.
        /// </summary>
        public override string GetPersistString()
        {
            return CardParameter == null ? base.GetPersistString() : GetType() + "," + CardParameter.DefaultName;
        }

        public virtual int GetValue(string name, out double value, bool query, bool stored)
        {
            value = 0;
            return 0;
        }

        public virtual int GetValue(string name, out string value, bool query, bool stored)
        {
            value = string.Empty;
            return 0;
        }

        public virtual int GetStream(string name, out double[] value, bool query, bool stored)
        {
            value = new double[0];
            return 0;
        }

        public virtual int GetStream(string name, out string[] value, bool query, bool stored)
        {
            value = new string[0];
            return 0;
        }

        public virtual int SetEvent(string name, bool query, bool store)
        {
            return 0;
        }

        public virtual int SetValue(string name, string value, bool query, bool store)
        {
            return 0;
        }

        public virtual int SetStream(string name, double[] value, bool query, bool store)
        {
            return 0;
        }

        public virtual int SetStream(string name, string[] value, bool query, bool store)
        {
            return 0;
        }

        /// <summary>
        /// Derived cards register their names here; the list is rebuilt on every call.
        /// </summary>
        public virtual void RegisterVirtualInterface()
        {
            registeredNames.Clear();
        }

        protected void RegisterVirtualInterfaceName(string name)
        {
            registeredNames.Add(new VirtualInterfaceRegisteredName(name, 0, true, false, false));
        }

        protected void RegisterVirtualInterfaceName(string name, int level, bool canFollowed)
        {
            registeredNames.Add(new VirtualInterfaceRegisteredName(name, level, canFollowed, false, false));
        }

        /// <summary>
        /// Registers every name of an enum.
        /// </summary>
        protected void RegisterVirtualInterfaceName(Type type)
        {
            foreach (string name in Enum.GetNames(type))
            {
                registeredNames.Add(new VirtualInterfaceRegisteredName(name, 0, true, true, false));
            }
        }

        /// <summary>
        /// Every accepted name built from the registered parts (level 0 followed by level 1 ...)
        /// with the kinds of access the card answers for it.
        /// </summary>
        public List<ValidVirtualInterfaceName> GetValidVirtualInterfaceNames()
        {
            List<ValidVirtualInterfaceName> validNames = new List<ValidVirtualInterfaceName>();
            foreach (VirtualInterfaceRegisteredName registeredName in registeredNames)
            {
                if (registeredName.Level == 0 && !registeredName.SpecialName)
                {
                    AddValidNames(registeredName.Name, new List<VirtualInterfaceRegisteredName> {registeredName}, validNames);
                }
            }
            foreach (VirtualInterfaceRegisteredName registeredName in registeredNames)
            {
                if (registeredName.SpecialName && AddValidName(registeredName.Name, validNames))
                {
                    registeredName.Used = true;
                }
            }
            foreach (VirtualInterfaceRegisteredName registeredName in registeredNames)
            {
                if (!registeredName.Used)
                    throw new Exception("Register name not used: " + InstanceName + "/" + registeredName.Name);
            }
            return validNames;
        }

        private void AddValidNames(string name, List<VirtualInterfaceRegisteredName> parts, List<ValidVirtualInterfaceName> validNames)
        {
            if (AddValidName(name, validNames))
            {
                parts.ForEach(part => part.Used = true);
            }

            VirtualInterfaceRegisteredName last = parts[parts.Count - 1];
            if (!last.CanFollowed || parts.Count > 3 || GetVirtualInterfaceType(name + "._") != VirtualInterfaceType.None)
            {
                return;
            }
            foreach (VirtualInterfaceRegisteredName next in registeredNames)
            {
                if (next.Level == parts.Count && !next.SpecialName)
                {
                    AddValidNames(name + "." + next.Name, new List<VirtualInterfaceRegisteredName>(parts) {next}, validNames);
                }
            }
        }

        private bool AddValidName(string name, List<ValidVirtualInterfaceName> validNames)
        {
            VirtualInterfaceType type = GetVirtualInterfaceType(name);
            if (type == VirtualInterfaceType.None)
            {
                return false;
            }
            validNames.Add(new ValidVirtualInterfaceName(CardParameter != null ? CardParameter.CardName : InstanceName, name, type));
            return true;
        }

        /// <summary>
        /// Asks every access method in query mode whether it answers the name.
        /// </summary>
        private VirtualInterfaceType GetVirtualInterfaceType(string name)
        {
            VirtualInterfaceType type = VirtualInterfaceType.None;
            try
            {
                if (SetEvent(name, true, true) > 0)
                    type |= VirtualInterfaceType.SetEvent;
                if (SetValue(name, string.Empty, true, true) > 0)
                    type |= VirtualInterfaceType.SetValue;
                if (SetStream(name, new double[0], true, true) > 0)
                    type |= VirtualInterfaceType.SetStream;
                if (SetStream(name, new string[0], true, true) > 0)
                    type |= VirtualInterfaceType.SetStringStream;
                if (GetValue(name, out string _, true, true) > 0)
                    type |= VirtualInterfaceType.GetString;
                if (GetValue(name, out double _, true, true) > 0)
                    type |= VirtualInterfaceType.GetValue;
                if (GetStream(name, out double[] _, true, true) > 0)
                    type |= VirtualInterfaceType.GetStream;
                if (GetStream(name, out string[] _, true, true) > 0)
                    type |= VirtualInterfaceType.GetStringStream;
            }
            catch
            {
                type = VirtualInterfaceType.None;
            }
            return type;
        }
    }
}
