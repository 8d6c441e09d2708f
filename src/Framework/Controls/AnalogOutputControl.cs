namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Sets an analog output value: a numeric up-down with three decimals whose value goes to the
    /// virtual interface like that of LORREVEXNumericUpDown.
    /// </summary>
    public class AnalogOutputControl : LORREVEXNumericUpDown
    {
        public AnalogOutputControl()
        {
            DecimalPlaces = 3;
            Increment = 0.1m;
        }
    }
}
