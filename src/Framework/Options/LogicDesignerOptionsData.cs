/*
 * Extends OptionsBase with one LogicDesignerBaseOptions, created in the constructor so the
 * property starts non-null.
 */
namespace LORREVEX.Framework.Options
{
    public class LogicDesignerOptionsData : OptionsBase
    {
        public LogicDesignerOptionsData()
        {
            LogicDesignerBaseOptions = new LogicDesignerBaseOptions();
        }

        #region Properties
        public LogicDesignerBaseOptions LogicDesignerBaseOptions { get; set; }
        #endregion
    }
}
