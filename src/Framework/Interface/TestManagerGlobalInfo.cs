/*
 * Holds the directory paths and mode settings reported by one test manager. It converts between
 * real paths and short tokens such as %TYP%\ that stand for those directories.
 * TranslatePathTemplate expands tokens into directories, and ReversePathTemplate turns a directory
 * back into its token. Both pass the string work to the static helpers in ToolMonitorGlobalInfo.
 * Every field is set once in the constructor.
 */
using System.IO;

namespace LORREVEX.Framework.Interface
{
    public class TestManagerGlobalInfo
    {
        #region Variables

        private readonly string pathExe;
        private readonly string pathAktTypData;
        private readonly string pathLogFiles;
        private readonly string pathTypDataRoot;
        private readonly string pathSystem;
        private readonly string pathIpSteps;
        private readonly string pathLanguage;
        private readonly string languageName;
        private readonly int testMode;
        private readonly string testModeName;
        private readonly int passwordLevel;
        private readonly string passwordLevelName;

        #endregion

        #region Properties

        public string PathExe { get { return this.pathExe; } }

        public string PathAktTypData { get { return this.pathAktTypData; } }

        public string PathLogFiles { get { return this.pathLogFiles; } }

        public string PathTypDataRoot { get { return this.pathTypDataRoot; } }

        public string PathSystem { get { return this.pathSystem; } }

        public string PathIpSteps { get { return this.pathIpSteps; } }

        public string PathLanguage { get { return this.pathLanguage; } }

        public string LanguageName { get { return this.languageName; } }

        public int TestMode { get { return this.testMode; } }

        public string TestModeName { get { return this.testModeName; } }

        public int PasswordLevel { get { return this.passwordLevel; } }

        public string PasswordLevelName { get { return this.passwordLevelName; } }

        #endregion

        #region Path Helper

        /// <summary>
        /// Expands the seven tokens in turn, and each helper call first uppercases the whole
        /// running path. The result is therefore uppercase, except for the language directory
        /// inserted last, which keeps its case. Example: with PathLogFiles D:\Logs, %log%\run.txt
        /// becomes D:\Logs\RUN.TXT at the LOG step and D:\LOGS\RUN.TXT after the next step. A token
        /// only matches together with its trailing backslash.
        /// </summary>
        public string TranslatePathTemplate(string path)
        {
            path = ToolMonitorGlobalInfo.TranslatePathTemplate(path, "%TYP%\\", this.PathAktTypData);
            path = ToolMonitorGlobalInfo.TranslatePathTemplate(path, "%LOG%\\", this.PathLogFiles);
            path = ToolMonitorGlobalInfo.TranslatePathTemplate(path, "%TDR%\\", this.PathTypDataRoot);
            path = ToolMonitorGlobalInfo.TranslatePathTemplate(path, "%PRG%\\", this.PathExe);
            path = ToolMonitorGlobalInfo.TranslatePathTemplate(path, "%SYS%\\", this.PathSystem);
            path = ToolMonitorGlobalInfo.TranslatePathTemplate(path, "%IPS%\\", this.PathIpSteps);
            path = ToolMonitorGlobalInfo.TranslatePathTemplate(path, "%LNG%\\", this.PathLanguage);
            return path;
        }

        public string ReversePathTemplate(string path, AllowedTestManagerPaths allowedTestManagerPaths, bool relativePathAllowed)
        {
            // Fallback when no allowed directory matches: the input uppercased, but not resolved
            // to a full path as it is in the matched case.
            string result = path.ToUpper();
            string resultPath;

            // Directories are tried in a fixed order: LNG, LOG, SYS, TYP, TDR, IPS, then PRG. The
            // first allowed one that the path contains wins, so when one directory lies inside
            // another, the earlier one in this order supplies the token. A directory counts as
            // allowed when its bit is set in allowedTestManagerPaths.
            if ((allowedTestManagerPaths & AllowedTestManagerPaths.LNG) > 0
                && ToolMonitorGlobalInfo.ReversePathTemplate(path, this.PathLanguage, "%LNG%\\", out resultPath, false))
            {
                result = resultPath;
            }
            else if ((allowedTestManagerPaths & AllowedTestManagerPaths.LOG) > 0
                && ToolMonitorGlobalInfo.ReversePathTemplate(path, this.PathLogFiles, "%LOG%\\", out resultPath, false))
            {
                result = resultPath;
            }
            else if ((allowedTestManagerPaths & AllowedTestManagerPaths.SYS) > 0
                && ToolMonitorGlobalInfo.ReversePathTemplate(path, this.PathSystem, "%SYS%\\", out resultPath, false))
            {
                result = resultPath;
            }
            else if ((allowedTestManagerPaths & AllowedTestManagerPaths.TYP) > 0
                && ToolMonitorGlobalInfo.ReversePathTemplate(path, this.PathAktTypData, "%TYP%\\", out resultPath, false))
            {
                result = resultPath;
            }
            else if ((allowedTestManagerPaths & AllowedTestManagerPaths.TDR) > 0
                && ToolMonitorGlobalInfo.ReversePathTemplate(path, this.PathTypDataRoot, "%TDR%\\", out resultPath, false))
            {
                result = resultPath;
            }
            else if ((allowedTestManagerPaths & AllowedTestManagerPaths.IPS) > 0
                && ToolMonitorGlobalInfo.ReversePathTemplate(path, this.PathIpSteps, "%IPS%\\", out resultPath, false))
            {
                result = resultPath;
            }
            else if ((allowedTestManagerPaths & AllowedTestManagerPaths.PRG) > 0
                && ToolMonitorGlobalInfo.ReversePathTemplate(path, this.PathExe, "%PRG%\\", out resultPath, relativePathAllowed))
            {
                result = resultPath;
            }
            return result;
        }

        #endregion

        #region Init

        /// <summary>
        /// Nothing is checked here; a null path makes a later translate or reverse call fail once
        /// it reaches that directory.
        /// </summary>
        public TestManagerGlobalInfo(string pathExe, string pathAktTypData, string pathLogFiles, string pathTypDataRoot,
                                     string pathSystem, string pathIpSteps, string pathLanguage, string languageName,
                                     int testMode, string testModeName, int passwordLevel, string passwordLevelName)
        {
            this.pathExe = pathExe;
            this.pathAktTypData = pathAktTypData;
            this.pathLogFiles = pathLogFiles;
            this.pathTypDataRoot = pathTypDataRoot;
            this.pathSystem = pathSystem;
            this.pathIpSteps = pathIpSteps;
            this.pathLanguage = pathLanguage;
            this.languageName = languageName;
            this.testMode = testMode;
            this.testModeName = testModeName;
            this.passwordLevel = passwordLevel;
            this.passwordLevelName = passwordLevelName;
        }
        #endregion

    }
}
