namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// One stored message of a line (LineOptions.Messages).
    /// </summary>
    public class SerailLineMessage
    {
    }

    /// <summary>
    /// One entry of a card's message table (LinesOptions.MessageTableConfigEntries).
    /// </summary>
    public class MessageTableConfigEntry
    {
    }

    /// <summary>
    /// SerIO modules attached to a line (LineOptions.SerIOLinesOptions).
    /// </summary>
    public class SerIOLinesOptions
    {
    }

    /// <summary>
    /// Screening boxes attached to a line (LineOptions.ScreeningBoxLinesOptions).
    /// </summary>
    public class ScreeningBoxLinesOptions
    {
    }
}
