namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Common base of the input/output card settings.
    /// </summary>
    public class InOutCardOptions : CardParameter
    {
    }

    /// <summary>
    /// Digital input/output settings of an I2C line.
    /// </summary>
    public class I2CDigitalIOOptions : InOutCardOptions
    {
    }

    /// <summary>
    /// I2C settings of a screening box.
    /// </summary>
    public class I2CBaseOptions : CardParameter
    {
    }
}
