/*
 * Describes one argument of a dynamically compiled method. Its name and type form the generated
 * signature, and its value is passed at invocation. SetValue lets DynamicCode store the result of
 * a ref parameter after the call.
 */
using System;

namespace LORREVEX.Framework.Tools
{
    public class DynamicParameter
    {
        /// <summary>
        /// The type is taken from the runtime type of value, so value must not be null; pass a Type
        /// explicitly for null values.
        /// </summary>
        public DynamicParameter(string name, object value)
            : this(name, value.GetType(), value)
        {
        }

        public DynamicParameter(string name, object value, bool byRef)
            : this(name, value.GetType(), value, byRef)
        {
        }

        public DynamicParameter(string name, Type type)
            : this(name, type, null)
        {
        }

        public DynamicParameter(string name, Type type, object value)
            : this(name, type, value, false)
        {
        }

        public DynamicParameter(string name, Type type, object value, bool byRef)
        {
            Type = type;
            Name = name;
            Value = value;
            ByRef = byRef;
        }
        public bool ByRef
        {
            get;
            private set;
        }
        public string Name
        {
            get;
            private set;
        }
        public Type Type
        {
            get;
            private set;
        }
        public object Value
        {
            get;
            private set;
        }
        public void SetValue(object value)
        {
            Value = value;
        }
    }
}
