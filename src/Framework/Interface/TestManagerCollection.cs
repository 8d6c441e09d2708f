using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace LORREVEX.Framework.Interface
{
    /// <summary>
    /// This class is an collection of registered TestManagerInfo objects.
    /// </summary>
    public class TestManagerCollection : IEnumerable<TestManagerInfo>
    {
        
        #region Variables

        /// <summary>
        /// Every public member locks on this dictionary, and Lock/Unlock use the same object, so a
        /// caller holding Lock blocks all other access.
        /// </summary>
        private readonly Dictionary<string, TestManagerInfo> items;

        #endregion

        #region Get

        /// <summary>
        /// Count of test managers.
        /// </summary>
        public int Count
        {
            get
            {
                lock (this.items)
                {
                    return this.items.Count;
                }
            }
        }

        /// <summary>
        /// Read a test manager information by remote ident (e.g: _ident_ general property in test manager).
        /// </summary>
        public TestManagerInfo this[string remoteIdent]
        {
            get
            {
                lock (this.items)
                {
                    // An empty registry throws a plain Exception instead of KeyNotFoundException;
                    // a missing ident in a non-empty one still throws KeyNotFoundException.
                    if (this.items.Count == 0)
                    {
                        throw new Exception("No test manager registered.");
                    }
                    return this.items[remoteIdent];
                }
            }
        }

        /// <summary>
        /// Read a test manager information by index.
        /// </summary>
        public TestManagerInfo this[int index]
        {
            get
            {
                lock (this.items)
                {
                    if (this.items.Count == 0)
                    {
                        throw new Exception("No test manager registered.");
                    }

                    // Index order follows dictionary enumeration order, which can change after
                    // removals, so an index is only meaningful within one locked session.
                    List<TestManagerInfo> itemList = new List<TestManagerInfo>();
                    foreach (KeyValuePair<string, TestManagerInfo> pair in this.items)
                    {
                        itemList.Add(pair.Value);
                    }
                    return itemList[index];
                }
            }
        }

        #endregion

        /// <summary>
        /// Check if remoteIdent exists in collection
        /// </summary>
        /// <returns></returns>
        public Boolean Contains(string remoteIdent)
        {
            lock (this.items)
            {
                return this.items.ContainsKey(remoteIdent);
            }
        }

        ///<summary>
        /// Lock collection for other user (Monitor enter) access.
        ///</summary>
        public void Lock()
        {
            // Must be paired with Unlock on the same thread, ideally in a finally, or every other
            // thread stays blocked.
            Monitor.Enter(this.items);
        }

        ///<summary>
        /// Unlock collection for other user (Monitor exit) access.
        ///</summary>
        public void Unlock()
        {
            Monitor.Exit(this.items);
        }

        #region Init

        internal TestManagerCollection()
        {
            this.items = new Dictionary<string, TestManagerInfo>();
        }

        #endregion

        #region Set/Remove

        /// <summary>
        /// Set the test manager info by remote ident (e.g: _ident_ general property in test manager).
        /// </summary>
        internal void Set(TestManagerInfo testManager)
        {
            lock (this.items)
            {
                // Checking runs before removal so a conflicting ident from another process throws
                // while the existing entry is still intact.
                this.CheckForDuplicateUsedRemoteIdent(testManager);
                // Re-registering the same ident, or a new ident from the same process, replaces
                // the old entry, so each ProcessIdent holds at most one entry.
                this.RemoveOldTestManagers(testManager);
                this.items.Add(testManager.RemoteIdent, testManager);
            }
        }

        /// <summary>
        /// Remove all TestManagerInfo objects which have the same ProcessIdent.
        /// </summary>
        /// <param name="testManager"></param>
        private void RemoveOldTestManagers(TestManagerInfo testManager)
        {
            // Removing the entry under the new ident first lets the final Add never hit a
            // duplicate key.
            this.items.Remove(testManager.RemoteIdent);
            TestManagerInfo duplicateTestManager;
            // The dictionary cannot be modified while it is enumerated, so each pass finds one
            // match, leaves the loop, removes it, and rescans until no match is left.
            do
            {
                duplicateTestManager = null;
                foreach (KeyValuePair<string, TestManagerInfo> pair in this.items)
                {
                    if (pair.Value.ProcessIdent == testManager.ProcessIdent)
                    {
                        duplicateTestManager = pair.Value;
                        break;
                    }
                }
                if(duplicateTestManager != null)
                {
                    this.items.Remove(duplicateTestManager.RemoteIdent);   
                }
            }
            while (duplicateTestManager != null);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Look for the same remote ident strings in collection
        /// </summary>
        /// <param name="testManager"></param>
        private void CheckForDuplicateUsedRemoteIdent(TestManagerInfo testManager)
        {
            TestManagerInfo nameDuplicate;
            if (this.items.TryGetValue(testManager.RemoteIdent, out nameDuplicate))
            {
                // The same ident from the same process counts as a re-registration, not a
                // conflict.
                if (testManager.ProcessIdent != nameDuplicate.ProcessIdent)
                {
                    throw new Exception("Remote test manager ident duplicate used: " + testManager.RemoteIdent);
                }
            }
        }

        #endregion

        #region IEnumerable<TestManagerInfo> Members

        public IEnumerator<TestManagerInfo> GetEnumerator()
        {
            // The lock is held until enumeration finishes or the enumerator is disposed, so a
            // foreach body that waits on another thread using this collection can deadlock.
            lock (this.items)
            {
                foreach (KeyValuePair<string, TestManagerInfo> pair in this.items)
                {
                    yield return pair.Value;
                }
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        internal void Remove(string remoteIdent)
        {
            lock(this.items)
            {
                this.items.Remove(remoteIdent);
            }
        }
    }
}
