/*
 * Describes the type a test manager has loaded: codes, order range, adapter and test plan
 * dimensions, plus named user fields. The internal constructor sets everything once and builds the
 * user field collection from two parallel arrays.
 */
using System;
using System.Collections.Generic;

namespace LORREVEX.Framework.Interface
{
    public class TestManagerTypeInfo
    {

        #region Variables

        private readonly TestManagerUserFieldCollection userFields;
        private readonly string typeCode;
        private readonly string typeFamily;
        private readonly string typeInfo;
        private readonly int ecStart;
        private readonly int ecStop;
        private readonly int adapter;
        private readonly int contactColumns;
        private readonly int testRows;

        #endregion

        #region Properties

        public TestManagerUserFieldCollection UserFields
        {
            get { return this.userFields; }
        }

        public string TypeCode
        {
            get { return this.typeCode; }
        }

        public string TypeFamily { get { return this.typeFamily; } }

        /// <summary>
        /// Extended type information.
        /// </summary>
        public string TypeInfo { get { return this.typeInfo; } }

        /// <summary>
        /// Start of custom order.
        /// </summary>
        public int EcStart { get { return this.ecStart; } }

        /// <summary>
        /// End of custom order.
        /// </summary>
        public int EcStop { get { return this.ecStop; } }

        /// <summary>
        /// Number of adapters
        /// </summary>
        public int Adapter { get { return this.adapter; } }

        /// <summary>
        /// Max Contact Position in test plan
        /// </summary>
        public int ContactColumns { get { return this.contactColumns; } }

        /// <summary>
        /// Max Test Position in test plan
        /// </summary>
        public int TestRows { get { return this.testRows; } }
        
        #endregion

        #region Init

        /// <summary>
        /// adapterKtkPos and adapterTstPos become ContactColumns and TestRows. Names and values are
        /// paired by index, so userFieldValues needs at least as many entries as userFieldNames or
        /// an IndexOutOfRangeException is thrown; extra values are ignored. Example: names {A, B}
        /// with values {1, 2, 3} give fields A=1 and B=2.
        /// </summary>
        internal TestManagerTypeInfo(string typeCode, string typeFamily, string typInfo, int ecStart, int ecStop, int adapter, int adapterKtkPos, int adapterTstPos, string[] userFieldNames, string[] userFieldValues)
        {
            this.typeCode = typeCode;
            this.typeFamily = typeFamily;
            this.typeInfo = typInfo;
            this.ecStart = ecStart;
            this.ecStop = ecStop;
            this.adapter = adapter;
            this.contactColumns = adapterKtkPos;
            this.testRows = adapterTstPos;
            List<TestManagerUserField> userFieldList = new List<TestManagerUserField>();
            // A null name array throws here. An empty one yields an empty collection, whose
            // indexers then throw on every read.
            for (int i = 0; i < userFieldNames.Length; i++)
            {
                userFieldList.Add(new TestManagerUserField(userFieldNames[i], userFieldValues[i]));
            }
            // A repeated name makes this constructor throw, because the collection adds each field
            // to a dictionary.
            this.userFields = new TestManagerUserFieldCollection(userFieldList);
        }

        #endregion
        
    }
}
