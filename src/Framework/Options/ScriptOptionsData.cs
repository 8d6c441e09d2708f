/*
 * Extends OptionsBase with one ScriptEngineOptions, created in the constructor so the property
 * starts non-null.
 */
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Options
{
    public class ScriptOptionsData : OptionsBase
    {
        public ScriptOptionsData()
        {
            ScriptEngineOptions = new ScriptEngineOptions();
        }
        
        #region Properties
        public ScriptEngineOptions ScriptEngineOptions { get; set; }
        #endregion

    }
}
