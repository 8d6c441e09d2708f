/*
 * Holds one named user field with its raw string value and offers a numeric reading of it.
 */
using System;
using System.Globalization;

namespace LORREVEX.Framework.Interface
{
    public class TestManagerUserField
    {

        #region Properties

        public double ValueAsDouble
        {
            get
            {
                string transformedValue;
                if (this.Value.Contains(","))
                {
                    if (this.Value.Contains("."))
                    {
                        throw new Exception("Invalid input format: " + this.Value);
                    }
                    transformedValue = this.Value.Replace(',', '.');
                }
                else
                {
                    transformedValue = this.value;
                }
                return Convert.ToDouble(transformedValue, NumberFormatInfo.InvariantInfo);
            }
        }

        private readonly string value;
        public string Value
        {
            get { return this.value; }
        }

        private readonly string name;
        public string Name
        {
            get { return this.name; }
        }

        #endregion

        #region Init

        internal TestManagerUserField(string name, string value)
        {
            this.value = value;
            this.name = name;
        }
        #endregion
        
    }
}
