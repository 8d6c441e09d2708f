/*
 * Exposes the shell path function that writes the relative path from one file or directory to
 * another into a buffer.
 */
using System.Runtime.InteropServices;
using System;
using System.Text;
using System.IO;

namespace LORREVEX.Framework.Tools
{
    class PathHelper
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        public static extern bool PathRelativePathTo([Out] StringBuilder pszPath, [In] String pszFrom, [In] FileAttributes dwAttrFrom, [In] String pszTo, [In] FileAttributes dwAttrTo);
    }
}
