using System.Runtime.CompilerServices;

namespace LORREVEX.Framework.Tools
{
    public static class MemberInfoGetting
    {
        /// <summary>
        /// The name of the calling member (filled in by the compiler).
        /// </summary>
        public static string GetThisMemberName([CallerMemberName] string memberName = "")
        {
            return memberName;
        }
    }
}
