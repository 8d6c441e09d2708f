/*
 * Exposes the running tool's paths, version and settings by reading them live from the Program and
 * MainForm passed in. It also provides the shared static token helpers: TranslatePathTemplate
 * replaces a token such as %TMD%\ with a directory, and ReversePathTemplate turns a path back into
 * token form. TestManagerGlobalInfo uses the same two helpers.
 */
using System;
using System.IO;
using LORREVEX.Framework.Forms;
using System.Text;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Interface
{
    public class ToolMonitorGlobalInfo
    {
        private readonly Program program;
        private readonly MainForm mainForm;
        
        /// <summary>
        /// Relative data path, where the setups are saved.
        /// </summary>
        public string DataPath
        {
            get { return this.program.DataPath; }
        }

        /// <summary>
        /// Relative path, where the options are saved.
        /// </summary>
        public string Instance 
        {
            get { return this.program.Instance; }
        }

        /// <summary>
        /// Name of the current setup file. (With extension and relative directory path)
        /// </summary>
        public string CurrentSetup
        {
            get { return this.mainForm.CurrentPreset; }
        }

        public int Version
        {
            get { return this.mainForm.GetVersion(); }
        }

        public string VersionString
        {
            get { return this.mainForm.GetVersionString(); }
        }

        public string CurrentSetupPath
        {
            get 
            {
                // With no preset loaded (an empty name), the setup directory falls back to
                // DataPath.
                if (this.mainForm.CurrentPreset != String.Empty)
                {
                    return PathGetDirectoryName(this.mainForm.CurrentPreset);
                }
                else return this.DataPath;
            }
        }
        
        public string Name
        {
            get { return this.mainForm.AssemblyTitle; }
        }

        public string Exe
        {
            get { return this.program.MainFormType.Assembly.Location; }
        }

        public string ExePath
        {
            get { return PathGetDirectoryName(this.program.MainFormType.Assembly.Location); }
        }
        
        public string ApplicationTitle
        {
            get { return this.mainForm.Options.GeneralOptions.ApplicationTitle; }
        }

        public bool HardwareGenerallyDisabled
        {
            get { return !this.program.HardwareActive; }
        }

        public string HostSystem
        {
            get { return this.program.HostSystem; }
        }

        public bool IsEmbbededTool
        {
            get { return !this.program.CanClose; }
        }
        
        #region Path Helper

        /// <summary>
        /// Each call uppercases the running path, so only the setup directory, inserted last, keeps
        /// its case.
        /// </summary>
        public string TranslatePathTemplate(string path)
        {
            path = TranslatePathTemplate(path, "%TME%\\", this.ExePath);
            path = TranslatePathTemplate(path, "%TMD%\\", this.DataPath);
            path = TranslatePathTemplate(path, "%TMS%\\", this.CurrentSetupPath);
            return path;
        }

        /// <summary>
        /// Tries the setup, data and executable directories in that order, and the first allowed
        /// match wins. When CurrentSetupPath falls back to DataPath, TMS is chosen over TMD.
        /// Unmatched input comes back uppercased only.
        /// </summary>
        public string ReversePathTemplate(string path, AllowedToolMonitorPaths allowedToolMonitorPaths, bool relativePathAllowed)
        {
            string result = path.ToUpper();
            string resultPath;

            if ((allowedToolMonitorPaths & AllowedToolMonitorPaths.TMS) > 0 && ReversePathTemplate(path, this.CurrentSetupPath, "%TMS%\\", out resultPath, relativePathAllowed))
            {
                result = resultPath;
            }
            else if ((allowedToolMonitorPaths & AllowedToolMonitorPaths.TMD) > 0 && ReversePathTemplate(path, this.DataPath, "%TMD%\\", out resultPath, relativePathAllowed))
            {
                result = resultPath;
            }
            else if ((allowedToolMonitorPaths & AllowedToolMonitorPaths.TME) > 0 && ReversePathTemplate(path, this.ExePath, "%TME%\\", out resultPath, relativePathAllowed))
            {
                result = resultPath;
            }
            return result;
        }

        /// <summary>
        /// Example: path %tmd%\a.ini, token %TMD%\ and directory C:\Data give %TMD%\A.INI, then
        /// C:\Data\A.INI. templateName is not uppercased, so it must already be uppercase to match.
        /// </summary>
        public static string TranslatePathTemplate(string path, string templateName, string templatePath)
        {
            path = path.ToUpper();
            if (!templatePath.EndsWith("\\"))
            {
                templatePath += "\\";
            }
            return path.Replace(templateName, templatePath);
        }

        public static bool ReversePathTemplate(string path, string templatePath, string templateName, out string resultPath, bool relativePathAllowed)
        {
            // GetFullPath resolves a relative path against the current directory, and everything
            // is uppercased so that matching ignores case.
            path = Path.GetFullPath(path).ToUpper();
            templatePath = templatePath.ToUpper();
            templateName = templateName.ToUpper();
            
            if (!templatePath.EndsWith("\\"))
            {
                templatePath += "\\";
            }
            // A plain substring test, so every occurrence of the directory in the path is
            // replaced. Example: C:\DATA\SUB\X.INI with C:\Data and %TMD%\ gives %TMD%\SUB\X.INI.
            if (path.Contains(templatePath))
            {
                resultPath = path.Replace(templatePath, templateName);
                return true;
            }
            else if(relativePathAllowed)
            {
                // Otherwise PathHelper.PathRelativePathTo fills a 1024-character buffer with a
                // path from the directory to the file, and the token is prefixed to it.
                StringBuilder resultPathBuffer = new StringBuilder(1024);
                if (PathHelper.PathRelativePathTo(resultPathBuffer, templatePath, FileAttributes.Directory, path, 0))
                {
                    resultPath = templateName + resultPathBuffer.ToString();
                    return true;
                }
            }
            // On failure, resultPath is empty rather than null.
            resultPath = "";
            return false;
        }

        #endregion

        #region Init

        public ToolMonitorGlobalInfo(Program program, MainForm mainForm)
        {
            this.program = program;
            this.mainForm = mainForm;
        }

        #endregion

        /// <summary>
        /// Empty input returns empty without calling Path.GetDirectoryName, which rejects an empty
        /// string.
        /// </summary>
        private static string PathGetDirectoryName(string path)
        {
            if (path != String.Empty)
            {
                return Path.GetDirectoryName(path);
            }
            else return String.Empty;
        }

    }
}
