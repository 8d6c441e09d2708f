using System.Collections.Generic;
using System.Linq;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// The global variables scripts and remote callers share: named values of type double, string,
    /// double[] or string[]. Setting a name again replaces its value and type. Arrays are copied in
    /// and out. All members may be called from any thread; GlobalVariableChanged is raised on the
    /// calling thread.
    /// </summary>
    public class GlobalVariableList
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        public event GlobalVariableChangedEventHandler GlobalVariableChanged;

        /// <summary>
        /// The names of all variables, sorted.
        /// </summary>
        public string[] Names
        {
            get
            {
                lock (variables)
                {
                    return variables.Keys.OrderBy(name => name).ToArray();
                }
            }
        }

        public void SetGlobalVariable(string name, double value)
        {
            Set(name, value);
        }

        public void SetGlobalVariable(string name, string value)
        {
            Set(name, value);
        }

        public void SetGlobalVariable(string name, double[] value)
        {
            Set(name, value.Clone());
        }

        public void SetGlobalVariable(string name, string[] value)
        {
            Set(name, value.Clone());
        }

        public bool GetGlobalVariable(string name, out double value)
        {
            bool found = Get(name, out object stored) && stored is double;
            value = found ? (double)stored : 0;
            return found;
        }

        public bool GetGlobalVariable(string name, out string value)
        {
            bool found = Get(name, out object stored) && stored is string;
            value = found ? (string)stored : string.Empty;
            return found;
        }

        public bool GetGlobalVariable(string name, out double[] value)
        {
            bool found = Get(name, out object stored) && stored is double[];
            value = found ? (double[])((double[])stored).Clone() : new double[0];
            return found;
        }

        public bool GetGlobalVariable(string name, out string[] value)
        {
            bool found = Get(name, out object stored) && stored is string[];
            value = found ? (string[])((string[])stored).Clone() : new string[0];
            return found;
        }

        /// <summary>
        /// The value of any type (arrays copied); null when the variable does not exist.
        /// </summary>
        public bool GetGlobalVariable(string name, out object value)
        {
            bool found = Get(name, out value);
            if (value is System.Array array)
            {
                value = array.Clone();
            }
            return found;
        }

        public GlobalVariableType GetGlobalVariableType(string name)
        {
            Get(name, out object value);
            return TypeOf(value);
        }

        public bool ExistsGlobalVariable(string name)
        {
            lock (variables)
            {
                return variables.ContainsKey(name);
            }
        }

        public void DeleteGlobalVariable(string name)
        {
            object value;
            lock (variables)
            {
                if (!variables.TryGetValue(name, out value))
                {
                    return;
                }
                variables.Remove(name);
            }
            GlobalVariableChanged?.Invoke(this, new GlobalVariableChangedEventArgs(name, TypeOf(value), true));
        }

        private void Set(string name, object value)
        {
            lock (variables)
            {
                variables[name] = value;
            }
            GlobalVariableChanged?.Invoke(this, new GlobalVariableChangedEventArgs(name, TypeOf(value), false));
        }

        private bool Get(string name, out object value)
        {
            lock (variables)
            {
                return variables.TryGetValue(name, out value);
            }
        }

        private static GlobalVariableType TypeOf(object value)
        {
            if (value is double)
            {
                return GlobalVariableType.Real;
            }
            if (value is string)
            {
                return GlobalVariableType.String;
            }
            if (value is double[])
            {
                return GlobalVariableType.Vector;
            }
            return value is string[] ? GlobalVariableType.StringVector : GlobalVariableType.Unknown;
        }
    }
}
