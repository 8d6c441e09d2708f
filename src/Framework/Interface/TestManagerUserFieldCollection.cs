/*
 * Wraps a dictionary of user fields keyed by field name. Only the internal constructor fills it,
 * and it is read through name and index lookups, Count, Contains and enumeration. No member here
 * adds or removes items after construction.
 */
using System.Collections;
using System.Collections.Generic;

namespace LORREVEX.Framework.Interface
{
    /// <summary>
    /// This class is an collection of registered TestManagerUserField objects.
    /// </summary>
    public class TestManagerUserFieldCollection : IEnumerable<TestManagerUserField>
    {

        #region Variables

        private readonly Dictionary<string, TestManagerUserField> items;

        #endregion

        #region Get

        /// <summary>
        /// Read a test manager user field information by name (e.g: TextCodeSelEnableTester_x).
        /// </summary>
        public TestManagerUserField this[string name]
        {
            get
            {
                // An empty collection throws this generic exception for any name; a missing name
                // in a non-empty collection throws the dictionary's KeyNotFoundException instead.
                if (this.items.Count == 0)
                {
                    throw new System.Exception("No user fields registered.");
                }
                return this.items[name];
            }
        }
        /// <summary>
        /// Read a test manager user field information by index.
        /// </summary>
        public TestManagerUserField this[int index]
        {
            get
            {
                lock (this.items)
                {
                    if (this.items.Count == 0)
                    {
                        throw new System.Exception("No user fields registered.");
                    }

                    // Index order is the dictionary's enumeration order. The values are copied
                    // into a new list on every call, and an index outside 0..Count-1 throws
                    // ArgumentOutOfRangeException.
                    List<TestManagerUserField> itemList = new List<TestManagerUserField>();
                    foreach (KeyValuePair<string, TestManagerUserField> pair in this.items)
                    {
                        itemList.Add(pair.Value);
                    }
                    return itemList[index];
                }
            }
        }

        /// <summary>
        /// Count of test manager user fields.
        /// </summary>
        public int Count 
        { 
            get 
            { 
                return this.items.Count; 
            } 
        }

        /// <summary>
        /// Check if remoteIdent exists in collection
        /// </summary>
        /// <returns></returns>
        public bool Contains(string remoteIdent)
        {
            // The argument is matched against field names. Unlike the string indexer, an empty
            // collection gives false rather than an exception.
            return this.items.ContainsKey(remoteIdent);
        }

        #endregion

        #region Init

        internal TestManagerUserFieldCollection(IEnumerable<TestManagerUserField> testManagerUserFields)
        {
            this.items = new Dictionary<string, TestManagerUserField>();
            foreach (TestManagerUserField testManagerUserField in testManagerUserFields)
            {
                // Add rejects a second field with the same name by throwing ArgumentException, so
                // names in the source must be distinct.
                this.items.Add(testManagerUserField.Name, testManagerUserField);
            }
        }

        #endregion

        #region IEnumerable<TestManagerUserField> Members

        public IEnumerator<TestManagerUserField> GetEnumerator()
        {
            // A lazy iterator that reads the dictionary as the caller advances, in the same order
            // the int indexer uses.
            foreach (KeyValuePair<string, TestManagerUserField> pair in this.items)
            {
                yield return pair.Value;
            }
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
