/*
 * Bundles what is known about one connected test manager: a numeric process ident, a string remote
 * ident, and its global and type information, all fixed at construction. TestManagerCollection
 * keys entries by RemoteIdent and uses ProcessIdent to drop older entries from the same process.
 */
namespace LORREVEX.Framework.Interface
{
    public class TestManagerInfo
    {

        #region Variables

        private readonly ushort processIdent;
        private readonly TestManagerGlobalInfo globalInfo;
        private readonly TestManagerTypeInfo typeInfo;
        private readonly string remoteIdent;

        #endregion

        #region Properties

        public ushort ProcessIdent
        {
            get { return this.processIdent; }
        }

        public string RemoteIdent
        {
            get { return this.remoteIdent; }
        }

        public TestManagerGlobalInfo GlobalInfo
        {
            get { return this.globalInfo; }
        }

        public TestManagerTypeInfo TypeInfo
        {
            get { return this.typeInfo; }
        }

        #endregion

        #region Init

        /// <summary>
        /// Parameters arrive in a different order from the fields, and none is null-checked.
        /// </summary>
        internal TestManagerInfo(TestManagerTypeInfo testManagerTypeInfo, TestManagerGlobalInfo globalInfo, ushort processIdent,
                              string remoteIdent)
        {
            this.processIdent = processIdent;
            this.remoteIdent = remoteIdent;
            this.globalInfo = globalInfo;
            this.typeInfo = testManagerTypeInfo;
        }

        #endregion

    }

}
